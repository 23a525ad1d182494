// Stand-in for the game's bullets: MoveTransform (flight under gravity), RayCastTrail (what the
// bullet meets each frame), RayHitReflect (bounces off terrain), ProjectileHit (hits on players,
// blocks and damage) and HitInfo.
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class HitInfo
{
    public Vector2 point;
    public Vector2 normal;
    public Collider2D collider;
    public Transform transform;
    public Rigidbody2D rigidbody;
}

public class MoveTransform : MonoBehaviour
{
    public Vector3 velocity;
    public Vector3 localForce;
    public Vector3 worldForce;
    public float gravity = Gun.BulletGravity;
    public float drag;
    public float distanceTravelled;
    public float multiplier = 1f;

    private void Start() { velocity += localForce; }

    private void Update()
    {
        float dt = TimeHandler.deltaTime * multiplier;
        velocity += (Vector3.down * gravity + worldForce) * dt;
        velocity *= Mathf.Max(0f, 1f - drag * dt);
        Vector3 step = velocity * dt;
        transform.position += step;
        distanceTravelled += step.magnitude;
    }
}

public class RayCastTrail : MonoBehaviour
{
    public bool ignoreWalls;
    public float life = 6f;
    public float size;
    public LayerMask mask = LayerMask.GetMask("Default", "Player");
    public LayerMask ignoreWallsMask = LayerMask.GetMask("Player");
    private Vector2 lastPos;
    private ProjectileHit hit;
    private RayHitReflect reflect;

    private void Start()
    {
        lastPos = transform.position;
        hit = GetComponent<ProjectileHit>();
        reflect = GetComponent<RayHitReflect>();
    }

    private void Update()
    {
        life -= TimeHandler.deltaTime;
        if (life <= 0f || transform.position.y < -40f) { Destroy(gameObject); return; }
        Vector2 from = lastPos;
        Vector2 to = transform.position;
        lastPos = to;
        Vector2 d = to - from;
        float dist = d.magnitude;
        if (dist < 0.0001f) return;
        RaycastHit2D[] hits = Physics2D.CircleCastAll(from, size, d / dist, dist, ignoreWalls ? ignoreWallsMask : mask);
        Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        foreach (RaycastHit2D h in hits)
        {
            if (h.collider == null || h.collider.isTrigger) continue;
            Player target = h.collider.GetComponent<Player>();
            if (target != null && target == hit.ownPlayer) continue;
            if (target == null && (ignoreWalls || h.collider.gameObject.layer != LayerMask.NameToLayer("Default"))) continue;
            var info = new HitInfo { point = h.point, normal = h.normal, collider = h.collider, transform = h.transform };
            if (target == null && reflect != null && reflect.DoHitEffect(info) == HasToReturn.hasToReturn)
            {
                lastPos = transform.position;
                return;
            }
            hit.Hit(info);
            return;
        }
    }
}

public enum HasToReturn { hasToReturn, canContinue }

public class RayHitReflect : MonoBehaviour
{
    public int reflects;
    public float speedM = 1f;
    public float dmgM = 1f;
    public float timeOfBounce = -10f;
    public Action<HitInfo> reflectAction;

    // Bounces the bullet off terrain while it has bounces left.
    public HasToReturn DoHitEffect(HitInfo hit)
    {
        if (reflects <= 0) return HasToReturn.canContinue;
        reflects--;
        timeOfBounce = Time.time;
        var move = GetComponent<MoveTransform>();
        move.velocity = Vector2.Reflect(move.velocity, hit.normal) * speedM;
        transform.position = hit.point + hit.normal * 0.05f;
        GetComponent<ProjectileHit>().damage *= dmgM;
        reflectAction?.Invoke(hit);
        return HasToReturn.hasToReturn;
    }
}

public class ProjectileHit : MonoBehaviour
{
    public float damage;
    public float force;
    public float percentageDamage;
    public float dealDamageMultiplierr = 1f;
    public Player ownPlayer;
    public GameObject ownWeapon;
    public PhotonView view;
    private bool hasControl;

    private void Awake() { view = GetComponent<PhotonView>(); }

    internal void SetControl(bool control) { hasControl = control; }

    public void Hit(HitInfo hit, bool forceCall = false)
    {
        Player target = hit.transform != null ? hit.transform.GetComponent<Player>() : null;
        Vector2 vel = GetComponent<MoveTransform>().velocity;
        if (target != null && target.data.block.IsBlocking())
        {
            target.data.block.Blocked(gameObject, vel, hit.point);
            Destroy(gameObject);
            return;
        }
        int viewID = target != null ? target.data.view.ViewID : -1;
        RPCA_DoHit(hit.point, hit.normal, vel, viewID, -1, false);
    }

    public void RPCA_DoHit(Vector2 hitPoint, Vector2 hitNormal, Vector2 vel, int viewID = -1, int colliderID = -1, bool wasBlocked = false)
    {
        PhotonView view = viewID >= 0 ? PhotonView.Find(viewID) : null;
        Player target = view != null ? view.GetComponent<Player>() : null;
        if (target != null && hasControl && !target.data.dead)
        {
            Vector2 dir = vel.sqrMagnitude > 0.0001f ? vel.normalized : Vector2.up;
            float amount = damage * dealDamageMultiplierr + target.data.maxHealth * percentageDamage;
            target.data.healthHandler.CallTakeDamage(dir * amount, hitPoint, ownWeapon, ownPlayer);
            target.data.healthHandler.CallTakeForce(dir * force);
        }
        Destroy(gameObject);
    }
}
