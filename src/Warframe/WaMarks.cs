/*
 * Tracks Bladestorm marks with one record per target player, keyed by playerID and holding owner,
 * count and expiry. OwnerAdd and OwnerClear compute the new record locally, apply it through
 * WaMarkSet, and in networked games send the same arguments to the other clients so every client
 * stores the same record. Count and AnyCount read an expired record as zero but never delete it.
 * WaMarkSet adds a WaMarkFx to the target, which reads AnyCount every frame to draw sigils and
 * removes itself once the count reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Warframe
{
    // Bladestorm marks: per target count, owner and expiry, synced to all clients.
    public static class WaMarks
    {
        /// <summary>
        /// A target holds only one record, so marks from a second owner replace the first owner's
        /// record instead of adding to it.
        /// </summary>
        private sealed class Mark
        {
            public int Owner;
            public int Count;
            /// <summary>
            /// Computed from each client's own Time.time, because the RPC sends a duration rather
            /// than an absolute time.
            /// </summary>
            public float Until;
        }

        private static readonly Dictionary<int, Mark> Marks = new Dictionary<int, Mark>();

        // Marks the target carries that `owner` applied (and which have not elapsed).
        internal static int Count(Player owner, Player target)
        {
            if (owner == null || target == null || !Marks.TryGetValue(target.playerID, out Mark m))
                return 0;
            // A record from another owner or one past its expiry gives 0, so OwnerAdd then starts
            // counting again from n.
            return m.Owner == owner.playerID && Time.time < m.Until ? m.Count : 0;
        }

        internal static void OwnerAdd(Player owner, Player target, int n = 1)
        {
            if (owner == null || target == null || n <= 0)
                return;
            // The cap is clamped to at least 1. With a cap of 3, two live marks and n = 2, the
            // result is Min(3, 4) = 3.
            int count = Mathf.Min(Mathf.Max(1, WaCfg.BsMaxMarks.Value), Count(owner, target) + n);
            // Every add resets the expiry to the full duration from now, and the duration is never
            // shorter than half a second.
            float sec = Mathf.Max(0.5f, WaCfg.BsMarkSeconds.Value);
            // Applied locally first, then sent to the other clients with the same count and
            // duration.
            WaMarkSet(target.playerID, owner.playerID, count, sec);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(WaMarks), nameof(WaMarkSet), target.playerID, owner.playerID, count, sec);
            WaLog.Once("mark", "Bladestorm mark applied for the first time.");
        }

        internal static void OwnerClear(Player owner, Player target)
        {
            if (owner == null || target == null)
                return;
            // A zero count makes WaMarkSet remove the target's whole record without checking its
            // owner.
            WaMarkSet(target.playerID, owner.playerID, 0, 0f);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(WaMarks), nameof(WaMarkSet), target.playerID, owner.playerID, 0, 0f);
        }

        /// <summary>
        /// Local only: no RPC is sent, so each client has to run this itself.
        /// </summary>
        internal static void ClearAll()
        {
            Marks.Clear();
        }

        [UnboundRPC]
        public static void WaMarkSet(int targetID, int ownerID, int count, float seconds)
        {
            // An ID with no matching player is ignored and nothing is stored.
            Player target = Players.ById(targetID);
            if (target == null)
                return;
            if (count <= 0)
            {
                Marks.Remove(targetID);
                return;
            }
            // Only a new record or a higher count plays the star and sound. Resending 2 over 2
            // refreshes silently, while 1 to 2 plays them; an expired record still counts as
            // existing here.
            bool countRose = !Marks.TryGetValue(targetID, out Mark existing) || existing.Count < count;
            Marks[targetID] = new Mark { Owner = ownerID, Count = count, Until = Time.time + seconds };
            // Everyone sees the tags; re-applied RPCs just refresh the count and expiry.
            (target.GetComponent<WaMarkFx>() ?? target.gameObject.AddComponent<WaMarkFx>()).Init(target);
            if (countRose && BodyVisibility.Visible(target))
            {
                Fx.Star(target.transform.position + Vector3.up * 1.1f, 1.0f, WaColors.Mark, 0.2f);
                // Pitch rises with the count: three marks give 0.9 + 0.3 = 1.2.
                Sfx.Play("wa_mark", 0.5f, 0.9f + 0.1f * count);
            }
        }

        // Marks the target carries from any owner (and which have not elapsed).
        internal static int AnyCount(Player t)
        {
            // Ignores the owner, so this is the count the sigil display shows.
            return t != null && Marks.TryGetValue(t.playerID, out Mark m) && Time.time < m.Until ? m.Count : 0;
        }
    }

    /// <summary>
    /// Draws one bobbing, spinning sigil per live mark above the player's head.
    /// </summary>
    public class WaMarkFx : MonoBehaviour
    {
        private readonly WaSprites sprites = new WaSprites();
        private readonly List<SpriteRenderer> sigils = new List<SpriteRenderer>();
        private Player player;

        internal void Init(Player p)
        {
            player = p;
        }

        private void LateUpdate()
        {
            int count = WaMarks.AnyCount(player);
            // Expiry alone removes the visuals here, even though the mark record stays in the
            // dictionary.
            if (player == null || count <= 0)
            {
                Destroy(this);
                return;
            }
            // Renderers are only ever added; when the count drops, the extra ones are hidden by
            // the loop below.
            while (sigils.Count < count)
                sigils.Add(sprites.Add("MarkSigil", WaFx.MarkSigil, WaColors.Mark, 26));
            bool show = BodyVisibility.Visible(player);
            float s = WaAim.Scale(player);
            Vector2 headTop = (Vector2)player.transform.position + Vector2.up * 1.95f * s;
            for (int i = 0; i < sigils.Count; i++)
            {
                SpriteRenderer sr = sigils[i];
                sr.enabled = show && i < count;
                if (!sr.enabled)
                    continue;
                // Centres the row on the head: with three marks, i = 0..2 gives offsets of -1, 0
                // and 1 times 0.42·s.
                float x = headTop.x + (i - (count - 1) * 0.5f) * 0.42f * s;
                sr.transform.position = new Vector3(x, headTop.y + 0.05f * Mathf.Sin(Time.time * 6f + i), 0f);
                sr.transform.rotation = Quaternion.Euler(0f, 0f, Time.time * 90f + i * 30f);
                float size = 0.36f * s * (1f + 0.12f * Mathf.Sin(Time.time * 9f + i));
                sr.transform.localScale = new Vector3(size, size, 1f);
            }
        }

        private void OnDisable()
        {
            // Hides the sprites while the component is disabled; OnDestroy below frees them.
            sprites.Show(false);
        }

        private void OnDestroy()
        {
            sprites.Destroy();
        }
    }
}
