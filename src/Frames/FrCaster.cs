/*
 * Turns the local player's shield and jump presses into casts on the FrAbility components on the
 * same object. Update handles shield presses: with shoot held it tries an Ult ability; a second
 * press inside the double-tap window tries a Double ability; anything else records the press time
 * and tries a Tap ability. LateUpdate handles jump presses the game's own jump did not use,
 * casting an AirJump ability while airborne with no jumps left. Ensure adds the component once per
 * player, and Awake adds the FrPips HUD beside it.
 */
using HarmonyLib;
using UnityEngine;
using ElnoTix.Util;

namespace ElnoTix.Sections.Frames
{
    /// <summary>
    /// Ability input. One per player.
    ///
    /// The frame is the character. It casts wherever it stands.
    /// </summary>
    public class FrCaster : MonoBehaviour
    {
        private Player player;
        private CharacterData data;
        private PlayerJump boundJump;
        /// <summary>
        /// Starts far in the past so the first press can never count as a double tap. After an Ult
        /// or Double cast it is set back to this value, so the next press starts a fresh sequence.
        /// </summary>
        private float lastTap = -10f;
        /// <summary>
        /// Frame on which the game last performed a jump, set by the JumpAction handler. LateUpdate
        /// compares it to the current frame.
        /// </summary>
        private int lastJumpFrame = -1;
        /// <summary>
        /// Shared buffer that Cast and Has refill through GetComponents on every call.
        /// </summary>
        private readonly System.Collections.Generic.List<FrAbility> abilities =
            new System.Collections.Generic.List<FrAbility>();

        internal static void Ensure(Player p)
        {
            if (p == null || p.GetComponent<FrCaster>() != null) return;
            p.gameObject.AddComponent<FrCaster>();
        }

        private void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            if (player != null && player.GetComponent<FrPips>() == null)
                player.gameObject.AddComponent<FrPips>();
        }

        private void Start() { BindJump(); }

        private void OnDestroy()
        {
            if (boundJump != null) boundJump.JumpAction -= OnJump;
        }

        private void BindJump()
        {
            PlayerJump j = data != null ? data.jump : null;
            // BindJump also runs on each jump press, so the handler follows data.jump if it
            // changes. Returning on the same instance keeps OnJump from being subscribed twice.
            if (j == boundJump) return;
            if (boundJump != null) boundJump.JumpAction -= OnJump;
            boundJump = j;
            if (boundJump != null) boundJump.JumpAction += OnJump;
        }

        private void OnJump() { lastJumpFrame = Time.frameCount; }

        private bool CanAct()
        {
            return data != null && !data.dead && data.isPlaying
                && !data.isStunned && !data.isSilenced
                && data.input != null && !data.input.stunnedInput;
        }

        /// <summary>
        /// Tries each ability in the slot in component order and stops at the first TryCast that
        /// returns true. An exception from one ability is logged and the next one is tried. Returns
        /// false if nothing cast.
        /// </summary>
        private bool Cast(FrSlot slot)
        {
            abilities.Clear();
            GetComponents(abilities);
            foreach (FrAbility a in abilities)
            {
                if (a == null || a.Slot != slot) continue;
                try { if (a.TryCast()) return true; }
                catch (System.Exception e) { FrLog.Warn(a.GetType().Name + " cast", e); }
            }
            return false;
        }

        private bool Has(FrSlot slot)
        {
            abilities.Clear();
            GetComponents(abilities);
            foreach (FrAbility a in abilities)
                if (a != null && a.Slot == slot) return true;
            return false;
        }

        private void Update()
        {
            if (data == null || !Players.IsLocal(data) || data.input == null) return;
            if (!data.input.shieldWasPressed) return;
            if (!CanAct()) return;

            float now = Time.time;

            if (data.input.shootIsPressed && Has(FrSlot.Ult) && Cast(FrSlot.Ult))
            {
                lastTap = -10f;
                return;
            }

            // The window has a floor of 0.1 s. Example: window 0.25, previous press at 10.0, this
            // press at 10.2: 0.2 <= 0.25, so a Double cast is tried.
            if (now - lastTap <= Mathf.Max(0.1f, FrCfg.DoubleTapWindow.Value)
                && Has(FrSlot.Double) && Cast(FrSlot.Double))
            {
                lastTap = -10f;
                return;
            }

            // Reached when there was no Double ability or its cast failed, so this press becomes
            // the new first tap.
            lastTap = now;
            Cast(FrSlot.Tap);
        }

        private void LateUpdate()
        {
            if (data == null || !Players.IsLocal(data) || data.input == null) return;
            if (!data.input.jumpWasPressed) return;
            BindJump();
            // If the game jumped on this frame, the press was an ordinary jump and must not also
            // cast an air jump.
            if (lastJumpFrame == Time.frameCount) return;
            if (!CanAct()) return;
            if (data.isGrounded || data.currentJumps > 0) return;
            // Presses within 0.1 s of a wall grab or a jump are ignored, so one press does not
            // give both a wall jump and an air jump.
            if (data.sinceWallGrab <= 0.1f || data.sinceJump < 0.1f) return;
            if (Has(FrSlot.AirJump)) Cast(FrSlot.AirJump);
        }
    }
}
