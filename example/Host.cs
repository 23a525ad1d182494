using System;
using System.Collections;
using System.Collections.Generic;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnityEngine;

namespace ElnoTix.Example
{
    // The host's part: what the game and BepInEx do around the plug-in. It starts the engine
    // loop, loads the plug-in once, and sets up points on the arena.
    public static class Host
    {
        public static Player P1, P2;
        private static bool started;

        // Starts the engine, the game's managers and the plug-in, as BepInEx loads it.
        public static void Start()
        {
            if (started) return;
            started = true;
            EngineLoop.Reset(1, 0.02f);
            var game = new GameObject("Game");
            game.AddComponent<TimeHandler>();
            game.AddComponent<PlayerManager>();
            game.AddComponent<CardChoice>();
            game.AddComponent<MapManager>();
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            EngineLoop.Step();
        }

        public static CustomCard[] Cards()
        {
            var list = new List<CustomCard>();
            foreach (CardInfo c in CardChoice.instance.cards) list.Add(c.GetComponent<CustomCard>());
            return list.ToArray();
        }

        // A fresh point on the arena: the last point's players and bullets are gone, two new
        // players stand apart on the floor with the given health.
        public static void NewPoint(float health = 100f)
        {
            foreach (Player p in PlayerManager.instance.players) UnityEngine.Object.Destroy(p.gameObject);
            foreach (MoveTransform b in UnityEngine.Object.FindObjectsOfType<MoveTransform>()) UnityEngine.Object.Destroy(b.gameObject);
            PlayerManager.instance.players.Clear();
            EngineLoop.Step();
            MapManager.instance.LoadArena();
            P1 = PlayerManager.instance.CreatePlayer(new Vector2(-8f, -5.5f));
            P2 = PlayerManager.instance.CreatePlayer(new Vector2(8f, -5.5f));
            foreach (Player p in PlayerManager.instance.players) p.data.health = p.data.maxHealth = health;
            EngineLoop.Step();
        }

        public static CardInfo Card(string title)
        {
            foreach (CardInfo c in CardChoice.instance.cards)
                if (string.Equals(c.cardName, title, StringComparison.OrdinalIgnoreCase)) return c;
            throw new ArgumentException("No card titled '" + title + "'.");
        }

        // The player picks the cards, as the game applies a picked card.
        public static void Give(Player p, params string[] titles)
        {
            foreach (string t in titles) Card(t).GetComponent<ApplyCardStats>().Pick(p.playerID);
        }

        // The hand the game's card offer deals this player.
        public static List<CardInfo> Hand(Player p)
        {
            CardChoice.instance.StartPick(1, p.playerID);
            var hand = new List<CardInfo>();
            foreach (GameObject c in CardChoice.instance.spawnedCards) hand.Add(c.GetComponent<CardInfo>());
            return hand;
        }

        public static void BattleStart() { Trigger(GameModeHooks.HookBattleStart); }

        public static void PointEnd() { Trigger(GameModeHooks.HookPointEnd); }

        private static void Trigger(string hook)
        {
            IEnumerator run = GameModeManager.TriggerHook(hook);
            while (run.MoveNext()) { }
        }

        // Aims each player at the other, lifted against the drop of a bullet at the gun's speed.
        public static void AimAtEachOther()
        {
            Aim(P1, P2);
            Aim(P2, P1);
        }

        public static void Aim(Player from, Player at)
        {
            Vector2 d = at.transform.position - from.transform.position;
            Gun g = from.data.weaponHandler.gun;
            float speed = 40f * g.projectileSpeed;
            float drop = 0.5f * 10f * g.gravity * d.sqrMagnitude / (speed * speed);
            from.data.input.aimDirection = (d + Vector2.up * drop).normalized;
        }
    }
}
