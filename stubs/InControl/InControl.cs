// Stand-in for InControl, the game's input library: an action set and its actions, each held or not.
namespace InControl;

public abstract class PlayerActionSet
{
}

public class PlayerAction
{
    public bool IsPressed { get; set; }
}
