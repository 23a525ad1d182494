// Stand-in for UnboundLib's game-mode hooks: mods add a hook under a key; the host (the game
// mode) triggers every hook of a key in turn.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnboundLib.GameModes
{
    public interface IGameModeHandler { }

    public static class GameModeHooks
    {
        public const string HookBattleStart = "BattleStart";
        public const string HookPointEnd = "PointEnd";
    }

    public static class GameModeManager
    {
        private static readonly Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>> Hooks = new Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>>();

        public static void AddHook(string key, Func<IGameModeHandler, IEnumerator> action)
        {
            if (!Hooks.TryGetValue(key, out var list)) Hooks[key] = list = new List<Func<IGameModeHandler, IEnumerator>>();
            list.Add(action);
        }

        public static IEnumerator TriggerHook(string key)
        {
            if (!Hooks.TryGetValue(key, out var list)) yield break;
            foreach (var hook in list.ToArray())
            {
                IEnumerator run = hook(null);
                while (run != null && run.MoveNext()) yield return run.Current;
            }
        }
    }
}
