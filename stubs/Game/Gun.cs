// Stand-in for the game's weapon: Gun (cooldown, bursts, projectiles, the stats a bullet takes),
// GunAmmo (magazine, reloads, ammo regen) and WeaponHandler (fires the gun on input).
using System;
using System.Collections;
using Photon.Pun;
using UnityEngine;

public class Gun : MonoBehaviour
{
    // Base damage and speed of one bullet at multiplier 1.
    internal const float BulletDamage = 55f;
    internal const float BulletSpeed = 40f;
    internal const float BulletGravity = 10f;

    public Player player;
    // Card template values: multipliers start at 1, additions at 0.
    public float damage = 1f;
    public float knockback = 1f;
    public float projectileSpeed = 1f;
    public float attackSpeed = 1f;
    public float attackSpeedMultiplier = 1f;
    public float reloadTime = 1f;
    public float gravity = 1f;
    public int ammo;
    public int reflects;
    public float percentageDamage;
    public float ammoReg;
    public bool ignoreWalls;
    public int bursts;
    public float timeBetweenBullets;
    public int numberOfProjectiles;
    public float spread;
    public float sinceAttack = 10f;
    public bool isReloading;
    public Action<GameObject> ShootPojectileAction;
    private GunAmmo gunAmmo;
    private Vector3 forceShootDir;

    public float usedCooldown { get { return attackSpeed * attackSpeedMultiplier; } }

    private GunAmmo Ammo { get { return gunAmmo != null ? gunAmmo : (gunAmmo = GetComponentInChildren<GunAmmo>()); } }

    private void Update() { sinceAttack += TimeHandler.deltaTime; }

    public bool IsReady(float readuIn = 0f) { return sinceAttack + readuIn >= usedCooldown; }

    public bool Attack(float charge, bool forceAttack = false, float damageM = 1f, float recoilMultiplier = 1f, bool useAmmo = true)
    {
        if (!forceAttack && (isReloading || !IsReady(0f))) return false;
        sinceAttack = 0f;
        Fire(damageM, useAmmo);
        if (bursts > 1) StartCoroutine(Burst(damageM, useAmmo));
        return true;
    }

    private IEnumerator Burst(float damageM, bool useAmmo)
    {
        for (int i = 1; i < bursts; i++)
        {
            yield return new WaitForSeconds(timeBetweenBullets);
            if (isReloading && useAmmo) yield break;
            Fire(damageM, useAmmo);
        }
    }

    private void Fire(float damageM, bool useAmmo)
    {
        Vector3 aim = forceShootDir != Vector3.zero ? forceShootDir : player.data.aimDirection;
        int n = Mathf.Max(1, numberOfProjectiles);
        GameObject last = null;
        for (int i = 0; i < n; i++)
        {
            float angle = (n == 1 ? 0f : (i / (n - 1f) - 0.5f) * 20f) + UnityEngine.Random.Range(-1f, 1f) * spread * 30f;
            Vector3 dir = Quaternion.Euler(0f, 0f, angle) * aim.normalized;
            last = SpawnBullet(dir);
            BulletInit(last, n, damageM, UnityEngine.Random.value, useAmmo);
            ShootPojectileAction?.Invoke(last);
        }
        if (useAmmo && Ammo != null) Ammo.Shoot(last);
    }

    private GameObject SpawnBullet(Vector3 dir)
    {
        // A bare GameObject with components is built here; the game instantiates its projectile
        // prefab through Photon.
        var bullet = new GameObject("Bullet");
        bullet.layer = LayerMask.NameToLayer("Projectile");
        bullet.transform.position = player.transform.position + dir * 0.75f;
        bullet.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
        bullet.AddComponent<PhotonView>();
        bullet.AddComponent<MoveTransform>().localForce = dir;
        bullet.AddComponent<ProjectileHit>();
        bullet.AddComponent<RayCastTrail>();
        bullet.AddComponent<RayHitReflect>();
        return bullet;
    }

    public void BulletInit(GameObject bullet, int usedNumberOfProjectiles, float damageM, float randomSeed, bool useAmmo = true)
    {
        ApplyProjectileStats(bullet, usedNumberOfProjectiles, damageM, randomSeed);
    }

    public void ApplyProjectileStats(GameObject obj, int numOfProj = 1, float damageM = 1f, float randomSeed = 0f)
    {
        var hit = obj.GetComponent<ProjectileHit>();
        hit.ownPlayer = player;
        hit.ownWeapon = gameObject;
        hit.damage = BulletDamage * damage * damageM;
        hit.force = 10f * knockback;
        hit.percentageDamage = percentageDamage;
        hit.SetControl(player.data.view.IsMine);
        var move = obj.GetComponent<MoveTransform>();
        move.localForce = move.localForce.normalized * BulletSpeed * projectileSpeed;
        move.gravity = BulletGravity * gravity;
        obj.GetComponent<RayHitReflect>().reflects = reflects;
        var trail = obj.GetComponent<RayCastTrail>();
        if (ignoreWalls) trail.mask = trail.ignoreWallsMask;
    }
}

public class GunAmmo : MonoBehaviour
{
    public int maxAmmo = 3;
    public float reloadTime = 1.5f;
    public float reloadTimeMultiplier = 1f;
    private int currentAmmo;
    private Gun gun;
    private float reloadCounter;
    private float regen;
    private int shownBullets;

    private void Awake()
    {
        gun = GetComponentInParent<Gun>();
        currentAmmo = maxAmmo;
    }

    public void Shoot(GameObject projectile)
    {
        currentAmmo--;
        SetActiveBullets();
        if (currentAmmo > 0) return;
        gun.isReloading = true;
        reloadCounter = reloadTime * reloadTimeMultiplier * gun.reloadTime;
        gun.player.data.stats.OutOfAmmpAction?.Invoke(currentAmmo);
    }

    private void Update()
    {
        float dt = TimeHandler.deltaTime;
        if (gun.isReloading)
        {
            reloadCounter -= dt;
            if (reloadCounter <= 0f) ReloadAmmo();
            return;
        }
        if (gun.ammoReg <= 0f || currentAmmo >= maxAmmo) return;
        regen += gun.ammoReg * maxAmmo * dt;
        if (regen < 1f) return;
        currentAmmo = Mathf.Min(maxAmmo, currentAmmo + Mathf.FloorToInt(regen));
        regen -= Mathf.Floor(regen);
        SetActiveBullets();
    }

    public void ReloadAmmo(bool playSound = true)
    {
        gun.isReloading = false;
        currentAmmo = maxAmmo;
        SetActiveBullets();
    }

    // The magazine display: how many bullets it shows.
    private void SetActiveBullets(bool forceTurnOn = false)
    {
        // Only a count is kept here; the game's GunAmmo also shows or hides the bullet icons of
        // its magazine display.
        shownBullets = forceTurnOn ? maxAmmo : currentAmmo;
    }
}

public class WeaponHandler : MonoBehaviour
{
    public Gun gun;
    private CharacterData data;

    private void Awake() { data = GetComponent<CharacterData>(); }

    private void Update()
    {
        if (data.dead || !data.isPlaying || data.isStunned || data.input.stunnedInput || data.isSilenced || gun == null) return;
        if (data.input.shootIsPressed) Attack();
    }

    private void Attack() { gun.Attack(0f); }
}
