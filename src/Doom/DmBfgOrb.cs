using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnityEngine;

namespace ElnoTix.Sections.Doom
{
	// The thrown BFG 9000 orb. Slow and glowing. While alive it erases bullets along its
	// path and zaps foes in a radius; only the owner applies the zap damage.
	// It bursts where it is when fuel runs out or it hits a foe, a wall, or the floor.
	public class DmBfgOrb : MonoBehaviour
	{
		/// <summary>
		/// Used as the collision radius for foes and terrain.
		/// </summary>
		private const float Radius = 0.7f;

		private Player owner;
		private int ownerId;
		private int id;
		private bool isOwner;
		private bool hidden;
		private bool burst;

		private Vector2 pos;
		private Vector2 dir;
		private float speed;
		private float life;
		private float age;
		private float zapTimer;
		private float boltTimer;
		private float hiddenFor;

		private SpriteRenderer halo;
		private SpriteRenderer body;

		/// <summary>
		/// Every live orb, so Remove and ClearAll can find them by owner and id. OnDestroy takes
		/// each orb out again.
		/// </summary>
		private static readonly List<DmBfgOrb> All = new List<DmBfgOrb>();

		/// <summary>
		/// Creates one orb for a shot. Speed is at least 1 and life is kept between 0.5 and 5
		/// seconds, whatever the config says. Draw runs once here so the sprites start at the
		/// launch point, not at the origin.
		/// </summary>
		internal static void Spawn(Player owner, int id, Vector2 from, Vector2 dir)
		{
			var go = new GameObject("GV_DmBfgOrb");
			var orb = go.AddComponent<DmBfgOrb>();
			orb.owner = owner;
			orb.ownerId = owner.playerID;
			orb.id = id;
			orb.isOwner = owner.data.IsLocal();
			orb.pos = from;
			orb.dir = dir;
			orb.speed = Mathf.Max(1f, DmCfg.BfgSpeed.Value);
			orb.life = Mathf.Clamp(DmCfg.BfgLife.Value, 0.5f, 5f);
			orb.halo = Fx.MakeSprite("GV_DmBfgHalo", Visuals.GlowSprite,
				DmColors.A(DmColors.Argent, 0.6f), 15);
			orb.body = Fx.MakeSprite("GV_DmBfgBody", DmSprites.Orb, Color.white, 16);
			All.Add(orb);
			Sfx.Play("dm_bfg_fire", 0.95f, 1f);
			Fx.Flash(from, 3f, DmColors.A(DmColors.ArgentPale, 0.9f), 0.2f);
			Fx.Ring(from, 0.3f, 2.6f, DmColors.Argent, 0.25f);
			Fx.Shake(-dir * 1.2f);
			orb.Draw();
		}

		/// <summary>
		/// An orb is found by owner and id together, since ids are only compared within one owner.
		/// The loop walks a copy because OnDestroy changes All.
		/// </summary>
		internal static void Remove(int ownerId, int id)
		{
			foreach (var orb in All.ToArray())
			{
				if (orb != null && orb.ownerId == ownerId && orb.id == id)
					Destroy(orb.gameObject);
			}
		}

		internal static void ClearAll()
		{
			foreach (var orb in All.ToArray())
			{
				if (orb != null)
					Destroy(orb.gameObject);
			}
			// Destroy is deferred, so the list is emptied here as well. The later OnDestroy calls
			// then find nothing left to remove.
			All.Clear();
		}

		private void Update()
		{
			var dt = Time.deltaTime;
			age += dt;
			// An orb whose owner is gone, dead or inactive is dropped without a burst.
			if (owner == null || owner.data == null || owner.data.dead || !owner.gameObject.activeInHierarchy)
			{
				Destroy(gameObject);
				return;
			}
			if (hidden)
			{
				hiddenFor += dt;
				// A non-owner hides the orb at its own burst and waits for the owner's burst
				// event. After 0.7 s it removes the orb anyway.
				if (hiddenFor > 0.7f)
					Destroy(gameObject);
				return;
			}
			// Fuel spent: burst where it is.
			if (age >= life)
			{
				Burst();
				return;
			}
			// The terrain cast reaches this step plus 60% of the radius. At speed 10 and dt 0.016
			// that is 0.16 + 0.42 = 0.58.
			var next = pos + dir * speed * dt;
			// Map geometry: burst against the floor or a wall.
			if (Technique.CastTerrainHit(pos, dir, speed * dt + Radius * 0.6f, out var terrainPoint, out _))
			{
				// Pulled back 0.2 along the path so the burst sits just in front of the surface.
				pos = terrainPoint - dir * 0.2f;
				Burst();
				return;
			}
			pos = next;
			// A foe steps on it: burst.
			if (PlayerManager.instance != null)
			{
				foreach (var other in PlayerManager.instance.players)
				{
					if (DmAim.IsEnemy(owner, other)
						&& Vector2.Distance(pos, other.transform.position) <= Radius + other.Radius())
					{
						Burst();
						return;
					}
				}
			}
			// Leaving the map bounds (with a 6-unit margin) removes the orb with no burst.
			if (!MapBounds.Contains(pos, 6f))
			{
				Destroy(gameObject);
				return;
			}
			Bullets.EraseInCapsule(pos, pos, 1.1f, owner, DmColors.Argent);
			Zap(dt);
			Draw();
		}

		/// <summary>
		/// Bolts redraw every 0.07 s on every client. Damage fires only on the owner, at most once
		/// per BfgZapInterval, never faster than 0.1 s.
		/// </summary>
		private void Zap(float dt)
		{
			var radius = Mathf.Max(0f, DmCfg.BfgZapRange.Value);
			// Jagged tendrils to everything nearby; the hit only applies for the owner.
			boltTimer -= dt;
			var bolt = boltTimer <= 0f;
			if (bolt)
				boltTimer = 0.07f;
			zapTimer -= dt;
			var fire = isOwner && zapTimer <= 0f;
			if (fire)
				zapTimer = Mathf.Max(0.1f, DmCfg.BfgZapInterval.Value);
			if (PlayerManager.instance == null)
				return;
			var damage = Mathf.Max(0f, DmCfg.BfgZapDamage.Value) * DmAim.Scale(owner) * DmBfgEffect.Power(owner);
			var seen = false;
			foreach (var p in PlayerManager.instance.players)
			{
				if (!DmAim.IsEnemy(owner, p))
					continue;
				var foePos = (Vector2)p.transform.position;
				if (Vector2.Distance(foePos, this.pos) > radius)
					continue;
				seen = true;
				// Tendrils are only drawn to visible foes.
				if (bolt && BodyVisibility.Visible(p))
					DmBolt.Draw(this.pos, foePos, DmColors.Argent, 0.12f, 0.09f, 7, 0.55f);
				if (!fire)
					continue;
				DmNet.Hit(p, owner, foePos - this.pos, damage);
				DmLog.Once("bfgzap", $"BFG 9000 tendril zapped player {p.playerID} for {damage:0}.");
			}
			// 40% of bolt frames add a spark anyway, and every bolt frame does when no foe is in
			// range.
			if (bolt && (!seen || Random.value < 0.4f))
			{
				// A stray spark, always when nobody is in reach.
				var a = Random.Range(0f, Mathf.PI * 2f);
				DmBolt.Draw(this.pos,
					this.pos + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * Random.Range(1.2f, 2.4f),
					DmColors.ArgentPale, 0.07f, 0.08f, 4, 0.4f);
			}
			if (fire && seen)
				Sfx.Play("dm_bfg_zap", 0.35f, Random.Range(0.9f, 1.15f));
		}

		/// <summary>
		/// Runs at most once. The owner plays the burst locally and sends it to the others, so each
		/// client shows one explosion.
		/// </summary>
		private void Burst()
		{
			if (burst)
				return;
			burst = true;
			if (isOwner)
			{
				DmBfgEffect.DmBfgBurst(ownerId, id, pos.x, pos.y);
				if (Players.Networked)
					NetworkingManager.RPC_Others(typeof(DmBfgEffect), nameof(DmBfgEffect.DmBfgBurst), ownerId, id, pos.x, pos.y);
				return;
			}
			// Other clients: wait for the owner's burst event, don't show a second explosion.
			hidden = true;
			if (body != null)
				body.enabled = false;
			if (halo != null)
				halo.enabled = false;
		}

		private void Draw()
		{
			// Body pulses between 1.7 × 0.92 and 1.7 × 1.08 (about 1.56 to 1.84) and spins 220°
			// per second.
			var s = 1.7f * (1f + 0.08f * Mathf.Sin(age * 14f));
			body.transform.position = new Vector3(pos.x, pos.y, 0f);
			body.transform.localScale = new Vector3(s, s, 1f);
			body.transform.rotation = Quaternion.Euler(0f, 0f, -age * 220f);
			halo.transform.position = body.transform.position;
			// Halo pulses at a different rate, between 3.4 × 0.88 and 3.4 × 1.12.
			var g = 3.4f * (1f + 0.12f * Mathf.Sin(age * 9f + 1f));
			halo.transform.localScale = new Vector3(g, g, 1f);
		}

		private void OnDestroy()
		{
			All.Remove(this);
			// The sprites are separate objects and are destroyed here together with the orb.
			if (body != null)
				Destroy(body.gameObject);
			if (halo != null)
				Destroy(halo.gameObject);
		}
	}
}
