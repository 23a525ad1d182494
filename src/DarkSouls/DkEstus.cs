/*
 * Lets the local holder heal by standing still while below a health threshold, with a limited
 * number of swigs. Update checks CanSip each frame and adds up the still time. When that time
 * reaches the configured need, it spends a charge and sends the heal through RPCA_DkEstus, locally
 * and to the other clients when networked. ResetAll sets charges to -1 so the next Update refills
 * them from MaxCharges. ShowMeter draws the progress above the head, and OnDisable and OnDestroy
 * hide or destroy its two sprites.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.DarkSouls
{
    // Estus Flask — stand still at low health for a moment and you drink. Charges are
    // counted here and refilled after ResetAll; extra copies add charges up to a cap.
    // Drinking heals through the normal heal path.
    public class DkEstus : Technique
    {
        /// <summary>
        /// -1 means not yet counted: Update fills it from MaxCharges on its next run, so the number
        /// of copies is read at that moment.
        /// </summary>
        private int charges = -1;
        /// <summary>
        /// Seconds that CanSip has held without a break; any failed check sets it back to zero.
        /// </summary>
        private float still;
        private SpriteRenderer flask;
        private SpriteRenderer fill;
        /// <summary>
        /// Marks every DkEstus found for a refill instead of writing a count, because the count
        /// depends on copies held when the refill happens.
        /// </summary>
        internal static void ResetAll()
        {
            foreach (var t in Object.FindObjectsOfType<DkEstus>())
            {
                t.charges = -1;
                t.still = 0f;
            }
        }
        /// <summary>
        /// Base charges plus the per-copy amount for each copy past the first, capped at the
        /// maximum, which is never below 1. For example, base 2, per copy 1, three copies and a cap
        /// of 4 give min(2 + 1·2, 4) = 4; one copy gives just the base.
        /// </summary>
        private int MaxCharges()
        {
            int copies = Cards.Copies.Of<DkEstus>(player);
            return Mathf.Min(Mathf.Max(0, DkConfig.EstusCharges.Value)
                + Mathf.Max(0, DkConfig.EstusChargesPerCopy.Value) * Mathf.Max(0, copies - 1),
                Mathf.Max(1, DkConfig.EstusMaxCharges.Value));
        }
        private void Update()
        {
            // One flask per player: extra copies only add swigs through MaxCharges.
            if (GetComponent<DkEstus>() != this) return;
            // Only the owner's client decides when to drink; other clients hide the meter and get
            // the heal through the RPC.
            if (!IsLocal) { ShowMeter(0f); return; }
            if (charges < 0) charges = MaxCharges(); // refill after a reset
            if (!CanSip()) { still = 0f; ShowMeter(0f); return; }
            still += TimeHandler.deltaTime;
            // The floor of 0.05 keeps the division below safe. With need 1.5, a still time of 0.75
            // shows the meter at half.
            float need = Mathf.Max(0.05f, DkConfig.EstusStill.Value);
            ShowMeter(Mathf.Clamp01(still / need));
            if (still < need) return;
            still = 0f;
            // The charge is spent before the heal is sent, so the log below reports the swigs
            // left.
            charges--;
            // A fraction of max health, so EstusHeal 0.4 on 100 max health heals 40.
            float heal = Mathf.Max(0f, DkConfig.EstusHeal.Value) * data.maxHealth;
            // Applied here directly and to the other clients by RPC, so each client runs the heal
            // once.
            RPCA_DkEstus(player.playerID, heal);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(DkEstus), nameof(RPCA_DkEstus), player.playerID, heal);
            DkLog.Once("estus", $"Estus Flask drunk for the first time ({charges} swigs left this point).");
        }
        private bool CanSip()
        {
            if (charges <= 0 || !Alive || data.input == null || data.maxHealth <= 0f) return false;
            // With EstusBelow 0.5 and 100 max health, health must be under 50 to drink.
            if (data.health >= data.maxHealth * Mathf.Clamp01(DkConfig.EstusBelow.Value)) return false;
            var input = data.input;
            if (!data.isGrounded || data.isStunned || input.stunnedInput) return false;
            // Horizontal input beyond 0.1, jump or shoot each count as moving and break the
            // stillness.
            if (Mathf.Abs(input.direction.x) > 0.1f || input.jumpIsPressed || input.shootIsPressed) return false;
            return true;
        }
        [UnboundRPC]
        public static void RPCA_DkEstus(int playerID, float heal)
        {
            Player p = Players.ById(playerID);
            if (!DkUtil.Alive(p)) return;
            // Runs on every client that gets the RPC; a failing heal is logged so the sound and
            // effects still play.
            try { if (p.data.healthHandler != null && heal > 0f) p.data.healthHandler.Heal(heal); }
            catch (System.Exception e) { DkLog.Warn("estusheal", "Estus heal: " + e.Message); }
            Sfx.Play("dk_estus", 0.85f, Random.Range(0.97f, 1.04f));
            // The sound plays even for hidden bodies; the visual burst is skipped.
            if (!BodyVisibility.Visible(p)) return;
            Vector2 mouth = p.transform.position;
            float r = Players.Radius(p);
            Fx.Flash(mouth, r * 5f, DkColors.A(DkColors.Estus, 0.75f), 0.3f);
            Fx.Ring(mouth, r * 0.8f, r * 4.5f, DkColors.A(DkColors.Flame, 0.8f), 0.4f);
            DkFx.Embers(mouth + Vector2.down * r * 0.8f, 18, r * 1.2f, DkColors.Estus, 1.1f, 0.18f);
            var flaskSprite = DkFx.FlaskSprite;
            if (flaskSprite != null) Fx.Drift(flaskSprite, mouth + Vector2.up * (r + 0.7f), Vector2.up * 2.5f, 0.75f, Color.white, 0.7f, 0f, 22);
        }
        // The drinking meter floats over the player's head — a flask that fills with flame.
        private void ShowMeter(float k)
        {
            // Values up to 0.02 hide both sprites rather than showing an empty flask.
            if (k <= 0.02f || !BodyVisibility.Visible(player))
            {
                if (flask != null) flask.enabled = false;
                if (fill != null) fill.enabled = false;
                return;
            }
            if (flask == null)
            {
                // Built on first use; the dot sprite stands in when no flask sprite is loaded.
                flask = DkFx.Make("EstusMeter", DkFx.FlaskSprite ?? Visuals.DotSprite, Color.white, 23);
                fill = DkFx.Make("EstusFill", Visuals.GlowSprite, DkColors.Estus, 24);
            }
            flask.enabled = fill.enabled = true;
            float r = Players.Radius(player);
            Vector2 at = (Vector2)transform.position + Vector2.up * (r + 0.8f);
            flask.transform.position = at;
            flask.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
            flask.color = new Color(1f, 1f, 1f, 0.5f + 0.5f * k);
            fill.transform.position = at + Vector2.down * 0.12f;
            // The fill grows from 0.25 toward 0.8 with k and wobbles by 8%, so a full meter swings
            // between about 0.76 and 0.84.
            float s = 0.25f + 0.55f * k * (1f + 0.08f * Mathf.Sin(Time.time * 20f));
            fill.transform.localScale = new Vector3(s, s, 1f);
            fill.color = DkColors.A(DkColors.Estus, 0.4f + 0.5f * k);
        }
        /// <summary>
        /// Clearing the still time means drinking starts over after re-enabling.
        /// </summary>
        private void OnDisable() { still = 0f; if (flask != null) flask.enabled = false; if (fill != null) fill.enabled = false; }
        private void OnDestroy() { if (flask != null) Object.Destroy(flask.gameObject); if (fill != null) Object.Destroy(fill.gameObject); }
    }
}
