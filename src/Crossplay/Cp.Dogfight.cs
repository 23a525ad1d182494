/*
 * Shows an escort plane above a player while they fly and fires tracer bolts from it. The owning
 * client checks its flight state every frame. When that state changes, it applies the change
 * locally through CpRpcPlane and sends the same call to other clients, so planeOn agrees on every
 * copy. Taking off also starts a strafing run once the strafeReady cooldown has passed, and shots
 * fired in flight add tracers. FireTracer fires bolts on the owner side and sends only the muzzle
 * flash to others. DrawPlane runs on every client and eases lazily created plane and propeller
 * sprites toward an orbit slot.
 */
using System;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Crossplay
{
    /// <summary>Archwing Dogfight: while the owner is flying, an escort plane circles above them. Taking flight opens with a strafing run when it is off cooldown, and each shot fired in flight adds tracers. The plane's state is mirrored to every client so any player sees it.</summary>
    public class CpDogfightEffect : CpShotTechnique
    {
        /// <summary>
        /// Read by every client to decide whether to draw. It changes only through CpRpcPlane,
        /// while ownerFlying is the owner's last seen flight state and is used to detect takeoff
        /// and landing.
        /// </summary>
        private bool planeOn;
        private bool ownerFlying;
        /// <summary>
        /// Time.time after which a takeoff may strafe again. Zero means a strafe is ready.
        /// </summary>
        private float strafeReady;
        /// <summary>
        /// Smoothed roll angle in degrees, carried from one DrawPlane frame to the next.
        /// </summary>
        private float bank;
        private SpriteRenderer plane;
        private SpriteRenderer prop;
        /// <summary>
        /// planeVel must persist between frames because SmoothDamp reads and updates it each call.
        /// </summary>
        private Vector2 planePos;
        private Vector2 planeVel;

        /// <summary>
        /// Hides nothing directly. Once planeOn is false, the next DrawPlane hides the sprites.
        /// </summary>
        internal static void ResetAll()
        {
            foreach (CpDogfightEffect e in UnityEngine.Object.FindObjectsOfType<CpDogfightEffect>())
            {
                e.strafeReady = 0f;
                e.planeOn = false;
                e.ownerFlying = false;
            }
        }

        protected override void Update()
        {
            base.Update();
            if (IsLocal)
            {
                // Counts only while alive, so dying in the air reads as a landing and turns the
                // plane off.
                bool now = Alive && ElnoTix.Sections.Tenno.TnFlight.IsFlying(data);
                // Only changes are sent, which means one message per takeoff or landing rather
                // than one per frame.
                if (now != ownerFlying)
                {
                    ownerFlying = now;
                    // Applied locally first because RPC_Others skips the sender, so without this
                    // call the owner would never see its own plane.
                    CpRpcPlane(player.playerID, now);
                    if (Players.Networked)
                    {
                        NetworkingManager.RPC_Others(typeof(CpDogfightEffect), nameof(CpRpcPlane), new object[] { player.playerID, now });
                    }
                    // Strafing is tied to the takeoff edge, not to staying airborne.
                    if (now && Time.time >= strafeReady)
                    {
                        Strafe();
                    }
                }
            }
            // Drawing runs on all clients, not just the owner.
            DrawPlane(Time.deltaTime);
        }

        /// <summary>
        /// Orbit target above the player. With radius 1 and Time.time 0, the phase is 0 and the
        /// offset is (2.3, 2.1). The x offset swings ±(radius+1.3) and y bobs ±0.35 at twice the
        /// phase rate.
        /// </summary>
        private Vector2 Slot()
        {
            float cr = Players.Radius(player);
            float phase = Time.time * 2.2f;
            return (Vector2)transform.position + new Vector2(
                Mathf.Cos(phase) * (cr + 1.3f),
                cr + 1.1f + Mathf.Sin(phase * 2f) * 0.35f);
        }

        private void Strafe()
        {
            // Cooldown is floored at 0.5 s and set before any tracer fires, so it counts from the
            // start of the run.
            strafeReady = Time.time + Mathf.Max(0.5f, CpCfg.AdStrafeCooldown.Value);
            // Clamped to 0..12. A count of zero still starts the cooldown and logs.
            int n = Mathf.Clamp(CpCfg.AdStrafeTracers.Value, 0, 12);
            for (int i = 0; i < n; i++)
            {
                // Tracers are staggered 0.07 s apart, so with 5 tracers the last one fires at 0.28
                // s. The Unity null check skips tracers whose component was destroyed in the
                // meantime.
                CpLater.After(0.07f * i, "strafe", () =>
                {
                    if (this != null && Alive)
                    {
                        FireTracer(0.08f);
                    }
                });
            }
            CpLog.First("strafe", $"Archwing Dogfight: the escort opened a flight with a {n}-tracer strafing run.");
        }

        protected override void OnOwnerShot(Vector2 muzzle, Vector2 aim, float bulletDamage)
        {
            // Checks flight directly rather than reading ownerFlying.
            if (!ElnoTix.Sections.Tenno.TnFlight.IsFlying(data))
            {
                return;
            }
            int n = Mathf.Clamp(CpCfg.AdTracersPerShot.Value, 0, 6);
            for (int i = 0; i < n; i++)
            {
                // Spread widens with each tracer: 0.05, 0.10 and 0.15 rad for three.
                FireTracer(0.05f + 0.05f * i);
            }
            CpLog.First("tracers", $"Archwing Dogfight: the escort fired {n} tracer(s) with a shot in flight.");
        }

        /// <summary>Owner-side: a bolt toward the nearest enemy in range, or along the aim when there is none. Every client sees the muzzle flash.</summary>
        private void FireTracer(float spread)
        {
            // Fires from the drawn plane when it is on; otherwise from where the slot would place
            // it.
            Vector2 muzzle = planeOn ? planePos : Slot();
            // Search range is floored at 3 units.
            Player target = CpNet.Nearest(player, muzzle, Mathf.Max(3f, CpCfg.AdRange.Value), true);
            Vector2 dir = target != null
                ? (((Vector2)target.transform.position - muzzle).normalized)
                : CpNet.Aim(player);
            // Random angle in radians within ±spread.
            float rot = UnityEngine.Random.Range(-spread, spread);
            // Standard 2D rotation, which keeps the vector's length.
            dir = new Vector2(dir.x * Mathf.Cos(rot) - dir.y * Mathf.Sin(rot), dir.x * Mathf.Sin(rot) + dir.y * Mathf.Cos(rot));
            float dmg = Mathf.Max(0f, CpCfg.AdTracerDamage.Value) * CpNet.Scale(player);
            // Speed is floored at 10 so tracers never crawl.
            CpBolt.Fire(player, CpBolt.Tracer, muzzle, dir * Mathf.Max(10f, CpCfg.AdTracerSpeed.Value), dmg, target, 0f);
            // Flash runs locally, then goes to the others, because RPC_Others skips the sender.
            CpRpcMuzzle(muzzle.x, muzzle.y, dir.x, dir.y);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(CpDogfightEffect), nameof(CpRpcMuzzle), new object[] { muzzle.x, muzzle.y, dir.x, dir.y });
            }
        }

        [UnboundRPC]
        public static void CpRpcPlane(int playerID, bool on)
        {
            Player p = Players.ById(playerID);
            CpDogfightEffect fx = p != null ? p.GetComponent<CpDogfightEffect>() : null;
            if (fx == null)
            {
                return;
            }
            fx.planeOn = on;
            if (on)
            {
                // Snaps to the slot so the plane appears at its orbit instead of easing in from an
                // old position.
                fx.planePos = fx.Slot();
                // Flash and sound play only when the player's body is visible.
                if (BodyVisibility.Visible(p))
                {
                    Fx.Flash(fx.planePos, 1.6f, CpColors.A(CpColors.Orange, 0.8f), 0.15f);
                    Sfx.Play("cp_plane", 0.7f, UnityEngine.Random.Range(0.95f, 1.06f), 0f);
                }
            }
        }

        [UnboundRPC]
        public static void CpRpcMuzzle(float x, float y, float dx, float dy)
        {
            Vector2 m = new Vector2(x, y);
            Fx.Flash(m, 0.8f, CpColors.A(CpColors.Orange, 0.9f), 0.06f);
            Fx.Spark(m, new Vector2(dx, dy) * 9f, 0.12f, CpColors.Pale, 0.12f, 17);
            CpFx.Throttled("cp_strafe", 0.45f, UnityEngine.Random.Range(0.95f, 1.12f), 0.06f);
        }

        private void DrawPlane(float dt)
        {
            // Hidden when off, dead or not visible. The sprites are kept for reuse rather than
            // destroyed.
            if (!planeOn || !Alive || !BodyVisibility.Visible(player))
            {
                if (plane != null)
                {
                    plane.enabled = false;
                }
                if (prop != null)
                {
                    prop.enabled = false;
                }
                return;
            }
            // Sprites are created on the first visible frame.
            if (plane == null)
            {
                plane = CpFx.Make("Plane", CpFx.Sprite("cp_plane", Visuals.StarSprite, 0.5f, 0.5f), Color.white, 19, null);
                prop = CpFx.Make("PlaneProp", Visuals.GlowSprite, CpColors.A(CpColors.Pale, 0.5f), 20, null);
                planePos = Slot();
            }
            plane.enabled = prop.enabled = true;
            Vector2 target = Slot();
            Vector2 before = planePos;
            // SmoothDamp with a 0.12 s smooth time and a 60 u/s speed cap. dt is floored so a
            // zero-length frame cannot divide by zero.
            planePos = Vector2.SmoothDamp(planePos, target, ref planeVel, 0.12f, 60f, Mathf.Max(0.0001f, dt));
            Vector2 d = planePos - before;
            // Moving more than 0.002 left faces left, and more than 0.002 right faces right.
            // Smaller motion keeps the last facing from flipX, which avoids flicker while
            // hovering.
            float face = d.x < -0.002f ? -1f : d.x > 0.002f ? 1f : (plane.flipX ? -1f : 1f);
            plane.flipX = face < 0f;
            // Target roll is vertical speed × 2, clamped to ±25° and mirrored by facing, then
            // eased 20% per frame. For example, d.y 0.05 over dt 0.02 gives 2.5 u/s, a 5° target.
            bank = Mathf.Lerp(bank, Mathf.Clamp(d.y / Mathf.Max(0.0001f, dt) * 2f, -25f, 25f) * face, 0.2f);
            plane.transform.position = planePos;
            plane.transform.rotation = Quaternion.Euler(0f, 0f, bank);
            plane.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
            // The propeller sits half a unit ahead on the facing side.
            prop.transform.position = planePos + new Vector2(0.5f * face, 0f);
            // Height flickers between 0.35 and 0.5 to suggest spin.
            float spin = 0.35f + 0.15f * Mathf.Abs(Mathf.Sin(Time.time * 60f));
            prop.transform.localScale = new Vector3(0.12f, spin, 1f);
        }

        private void OnDisable()
        {
            // Clearing ownerFlying means that on re-enable, a player still flying produces a fresh
            // takeoff edge and the plane is sent again.
            planeOn = false;
            ownerFlying = false;
            if (plane != null)
            {
                plane.enabled = false;
            }
            if (prop != null)
            {
                prop.enabled = false;
            }
        }

        protected override void OnDestroy()
        {
            // The plane and prop sprites are destroyed here explicitly along with the component.
            base.OnDestroy();
            if (plane != null)
            {
                UnityEngine.Object.Destroy(plane.gameObject);
            }
            if (prop != null)
            {
                UnityEngine.Object.Destroy(prop.gameObject);
            }
        }
    }
}
