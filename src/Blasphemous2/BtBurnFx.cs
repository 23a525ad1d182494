/*
 * Shows a timed burning effect on a player. Show reuses or adds one component per player and can
 * only push its end time later. Update emits a rising flame sprite about every 0.06 seconds while
 * the body is visible, or an ember spark if the sprite is missing. The component removes itself
 * once time runs out, the player is gone or it is disabled.
 */
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous2
{
    public class BtBurnFx : MonoBehaviour
    {
        private Player player;
        private float until, next;

        internal static void Show(Player p, float seconds)
        {
            if (p == null) return;
            var fx = p.GetComponent<BtBurnFx>() ?? p.gameObject.AddComponent<BtBurnFx>();
            fx.player = p;
            // Max keeps a longer burn that is already running: calling Show(p, 2) while 5 seconds
            // remain leaves the end time unchanged.
            fx.until = Mathf.Max(fx.until, Time.time + seconds);
        }

        private void Update()
        {
            if (player == null || Time.time >= until) { Destroy(this); return; }
            if (Time.time < next || !ElnoTix.Core.BodyVisibility.Visible(player)) return;
            next = Time.time + 0.06f;

            float r = ElnoTix.Util.Players.Radius(player);
            var p = (Vector2)player.transform.position + new Vector2(Random.Range(-r, r) * 0.8f, -r * 0.3f);
            var flame = ElnoTix.Core.Fx.Sprite("bt_flame", 0.5f, 0.1f);
            if (flame != null)
                ElnoTix.Core.Fx.Drift(flame, p, new Vector2(Random.Range(-0.5f, 0.5f), Random.Range(2.5f, 4.5f)), Random.Range(0.45f, 0.8f),
                    Color.white, 0.35f, Random.Range(-60f, 60f), 18);
            else ElnoTix.Core.Fx.Spark(p, new Vector2(0f, Random.Range(3f, 5f)), 0.18f, BtColors.Ember, 0.35f, 18);
        }

        private void OnDisable() => Destroy(this);
    }
}
