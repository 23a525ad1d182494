/*
 * Draws the void trail behind a dashing body on each client that calls Follow. Each Follow makes
 * its own GameObject whose Update, every frame, draws a beam and wisps from the last position to
 * the owner's current one. It stops when the time is up or the owner is gone, then destroys
 * itself.
 */
using ElnoTix.Core;
using UnityEngine;

namespace ElnoTix.Sections.Tenno
{
    // The void trail a dash leaves behind its body, on every client.
    public class TnWake : MonoBehaviour
    {
        internal enum Style { Dash, Launch, Sling }

        private Player owner;
        private Color color;
        private Vector2 last;
        private float until;

        internal static void Follow(Player p, Vector2 from, float seconds, Style style)
        {
            var w = new GameObject("GV_TnWake").AddComponent<TnWake>();
            w.owner = p;
            // Launch is Deep, Sling is White, anything else is Void.
            w.color = style == Style.Launch ? TnColors.Deep : style == Style.Sling ? TnColors.White : TnColors.Void;
            w.last = from;
            w.until = Time.time + seconds;
        }

        private void Update()
        {
            // The null test also catches a destroyed owner, through Unity's overloaded ==.
            if (owner == null || Time.time >= until) { Destroy(gameObject); return; }
            Vector2 now = owner.transform.position;
            if ((now - last).sqrMagnitude > 0.0001f && BodyVisibility.Visible(owner))
            {
                Fx.Beam(last, now, 0.5f, TnColors.A(color, 0.7f), 0.25f);
                TnFx.Wisps(now, 1, 2f, TnColors.A(color, 0.6f), 0.3f);
            }
            // Updated even when hidden or still, so a stretch crossed while invisible is never
            // drawn later.
            last = now;
        }
    }
}
