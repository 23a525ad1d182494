// Stand-in for InControl, the game's input library: a bound action, held or not.
namespace InControl;

public class PlayerAction
{
    public bool IsPressed { get; set; }
}
