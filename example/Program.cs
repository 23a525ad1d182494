/*
 * Splits the command line at "--vs" into player 1's and player 2's card titles, starts the host
 * and prints how many cards each section built. It then sets up one 500-health point with the
 * players close together, gives the cards and prints the hand offered to player 1. Next it
 * subscribes console printers to damage, block, bounce, jump and per-frame health changes, and
 * runs the scripted input for eight seconds between the battle-start and point-end hooks. At the
 * end it reports each player's health and gun stats; an unknown title ends the run with exit code
 * 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ElnoTix.Example
{
    // Loads the plug-in, deals player 1 a hand, gives both players the named cards and plays one
    // scripted point, printing what happens.
    //   dotnet run --project example -- <card titles> [--vs <card titles>]
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Without "--vs" the index is -1, so every argument is player 1's and player 2 gets
            // none; "A B --vs C" gives vs = 2, mine = [A, B], theirs = [C].
            int vs = Array.IndexOf(args, "--vs");
            string[] mine = vs < 0 ? args : args.Take(vs).ToArray();
            string[] theirs = vs < 0 ? new string[0] : args.Skip(vs + 1).ToArray();

            Host.Start();
            Console.WriteLine("== Cards built");
            foreach (var g in Host.Cards().GroupBy(c => c.GetModName()))
                Console.WriteLine($"  {g.Key}: {g.Count()} cards");

            // A long point: both start with 500 health, so the whole script plays out.
            Host.NewPoint(500f);
            // Moved to 6 units apart instead of the 16 that NewPoint places them, so bullets cross
            // the gap quickly.
            Host.P1.transform.position = new Vector2(-3f, -5.5f);
            Host.P2.transform.position = new Vector2(3f, -5.5f);
            Player p1 = Host.P1, p2 = Host.P2;
            try
            {
                Host.Give(p1, mine);
                Host.Give(p2, theirs);
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                // Card throws ArgumentException for any title with no matching card, and the
                // message names that title.
                return 2;
            }
            Console.WriteLine("== Hand offered to Player 1 (holding " + Held(p1) + ")");
            foreach (CardInfo c in Host.Hand(p1))
                Console.WriteLine("  " + c.cardName + ": " + string.Join(", ", c.sourceCard.cardStats.Select(s => s.stat + " " + s.amount)));

            Console.WriteLine("== Point: Player 1 [" + Held(p1) + "] vs Player 2 [" + Held(p2) + "]");
            Watch(p1);
            Watch(p2);
            Host.BattleStart();
            // Taken after the battle-start hook, so the script's t counts from the start of the
            // fight.
            start = Time.time;
            EngineLoop.OnFrame += () => Script(p1, p2);
            EngineLoop.Run(8f);
            Host.PointEnd();

            Console.WriteLine("== After the point");
            foreach (Player p in new[] { p1, p2 }) Report(p);
            return 0;
        }

        private static string Held(Player p)
        {
            // Titles in the order the cards were picked.
            return p.data.currentCards.Count == 0 ? "no cards" : string.Join(", ", p.data.currentCards.Select(c => c.cardName));
        }

        // The fixed input of the point: both fire at each other, player 2 strafing; player 1 walks,
        // blocks now and then, double-taps a direction and block once each, jumps and jumps again
        // in mid-air (holding jump), holds fire with block once, stands still a while, empties the
        // magazine and presses down-forward once.
        private static void Script(Player p1, Player p2)
        {
            // The script's timeline; At and the range checks below compare against this, not raw
            // Time.time.
            float t = Time.time - start;
            Host.AimAtEachOther();
            GeneralInput a = p1.data.input, b = p2.data.input;
            b.shootIsPressed = true;
            a.shootIsPressed = t < 4.5f || t >= 6f;
            // Each At is true on a single step, so the "was pressed" flags last one frame; 3f and
            // 3.16f are two separate taps.
            a.shieldWasPressed = At(t, 1f) || At(t, 3f) || At(t, 3.16f) || At(t, 4f);
            a.jumpWasPressed = At(t, 2f) || At(t, 2.3f);
            // Jump stays held from 2 s until 2.8 s, across both jump presses at 2 s and 2.3 s.
            a.jumpIsPressed = t >= 2f && t < 2.8f;
            a.direction = t < 1f ? Vector3.right * 0.5f
                : At(t, 1.6f) || At(t, 1.64f) ? Vector3.left
                : At(t, 6.5f) ? new Vector3(1f, -1f, 0f) : Vector3.zero;
            // Player 2 strafes at half speed, switching direction each second: right for t in
            // [0,1), left for [1,2), and so on.
            b.direction = t % 2f < 1f ? Vector3.right * 0.5f : Vector3.left * 0.5f;
        }

        private static float start;

        /// <summary>
        /// Both times are rounded to fiftieths of a second: 1.6 maps to 80 and 1.64 to 82, so the
        /// two left presses land two steps apart.
        /// </summary>
        private static bool At(float t, float when) { return Mathf.RoundToInt(t * 50f) == Mathf.RoundToInt(when * 50f); }

        private static void Watch(Player p)
        {
            // Last frame's health, kept per player by the closures below.
            float last = p.data.health;
            p.data.stats.WasDealtDamageAction += (damage, self) =>
                Console.WriteLine($"  t={Time.time:0.00} {Name(p)} took {damage.magnitude:0.#} from {Name(p.data.lastSourceOfDamage)}, health {p.data.health:0.#}");
            p.data.block.BlockAction += trigger => Console.WriteLine($"  t={Time.time:0.00} {Name(p)} blocks");
            p.data.block.BlockProjectileAction += (bullet, fwd, at) => Console.WriteLine($"  t={Time.time:0.00} {Name(p)} blocked a bullet");
            // Every fired bullet gets its own bounce printer, subscribed as it is shot.
            p.data.weaponHandler.gun.ShootPojectileAction += bullet => bullet.GetComponent<RayHitReflect>().reflectAction +=
                hit => Console.WriteLine($"  t={Time.time:0.00} a bullet of {Name(p)} bounces at ({hit.point.x:0.#}, {hit.point.y:0.#})");
            p.data.jump.JumpAction += () => Console.WriteLine($"  t={Time.time:0.00} {Name(p)} jumps");
            EngineLoop.OnFrame += () =>
            {
                if (p.data.health > last + 0.01f) Console.WriteLine($"  t={Time.time:0.00} {Name(p)} healed {p.data.health - last:0.#}, health {p.data.health:0.#}");
                // After a death last is set to 0, so this prints once per death.
                if (p.data.dead && last > 0f) Console.WriteLine($"  t={Time.time:0.00} {Name(p)} died");
                last = p.data.dead ? 0f : p.data.health;
            };
        }

        private static void Report(Player p)
        {
            Gun g = p.data.weaponHandler.gun;
            GunAmmo ammo = g.GetComponentInChildren<GunAmmo>();
            // The reload shown is the ammo's base reload time times the gun's reload multiplier.
            Console.WriteLine($"  {Name(p)}: health {p.data.health:0.#}/{p.data.maxHealth:0.#}{(p.data.dead ? " (dead)" : "")}; gun damage x{g.damage:0.##}, "
                + $"cooldown {g.usedCooldown:0.###}s, bullet speed x{g.projectileSpeed:0.##}, bounces {g.reflects}, magazine {ammo.maxAmmo}, "
                + $"reload {ammo.reloadTime * g.reloadTime:0.##}s, knockback x{g.knockback:0.##}");
        }

        /// <summary>
        /// playerID counts from 0, so id 0 prints as "Player 1"; a null source prints "nobody".
        /// </summary>
        private static string Name(Player p) { return p == null ? "nobody" : "Player " + (p.playerID + 1); }
    }
}
