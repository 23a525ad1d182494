// Stand-in for the game's damage and stat model: Damagable and HealthHandler (damage, heals, knockback,
// damage over time, death), CharacterStatModifiers with the damage and ammo events, and the stun
// and silence handlers.
using System;
using System.Collections;
using UnityEngine;

public abstract class Damagable : MonoBehaviour
{
    public abstract void CallTakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true);
}

public class HealthHandler : Damagable
{
    public float flyingFor;
    public bool isRespawning;
    private CharacterData data;

    private void Awake() { data = GetComponent<CharacterData>(); }

    private void Update() { flyingFor -= TimeHandler.deltaTime; }

    public override void CallTakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
    {
        if (damage == Vector2.zero) return;
        DoDamage(damage, position, Color.white, damagingWeapon, damagingPlayer, false, lethal, false);
    }

    public void TakeDamage(Vector2 damage, Vector2 damagePosition, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false)
    {
        DoDamage(damage, damagePosition, Color.white, damagingWeapon, damagingPlayer, false, lethal, ignoreBlock);
    }

    public void DoDamage(Vector2 damage, Vector2 position, Color blinkColor, GameObject damagingWeapon = null, Player damagingPlayer = null, bool healthRemoval = false, bool lethal = true, bool ignoreBlock = false)
    {
        if (data == null || data.dead || !data.isPlaying) return;
        if (!ignoreBlock && data.block != null && data.block.IsBlocking()) return;
        float amount = damage.magnitude;
        if (damagingPlayer != null && damagingPlayer.data != null && damagingPlayer.data.stats != null)
        {
            damagingPlayer.data.stats.DealtDamage(damage, damagingPlayer == data.player);
        }
        data.lastSourceOfDamage = damagingPlayer;
        data.health -= amount;
        data.stats.WasDealtDamageAction?.Invoke(damage, damagingPlayer == data.player);
        if (data.health > 0f) return;
        if (!lethal) { data.health = 1f; return; }
        RPCA_Die(damage);
    }

    public void TakeDamageOverTime(Vector2 damage, Vector2 position, float time, float interval, Color color, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
    {
        StartCoroutine(DamageOverTime(damage, position, time, interval, damagingWeapon, damagingPlayer, lethal));
    }

    private IEnumerator DamageOverTime(Vector2 damage, Vector2 position, float time, float interval, GameObject weapon, Player by, bool lethal)
    {
        int ticks = Mathf.Max(1, Mathf.RoundToInt(time / Mathf.Max(0.01f, interval)));
        for (int i = 0; i < ticks; i++)
        {
            DoDamage(damage / ticks, position, Color.white, weapon, by, true, lethal, true);
            yield return new WaitForSeconds(interval);
        }
    }

    public void Heal(float healAmount)
    {
        if (data == null || data.dead || healAmount <= 0f) return;
        data.health = Mathf.Min(data.maxHealth, data.health + healAmount);
    }

    public void TakeForce(Vector2 force, ForceMode2D forceMode = ForceMode2D.Impulse, bool forceIgnoreMass = false, bool ignoreBlock = false, float setFlying = 0f)
    {
        if (data == null || data.dead) return;
        if (!ignoreBlock && data.block != null && data.block.IsBlocking()) return;
        flyingFor = Mathf.Max(flyingFor, setFlying);
        data.playerVel.AddForce(force / Mathf.Max(0.1f, data.playerVel.mass));
    }

    public void CallTakeForce(Vector2 force, ForceMode2D forceMode = ForceMode2D.Impulse, bool forceIgnoreMass = false, bool ignoreBlock = false, float setFlying = 0f)
    {
        TakeForce(force, forceMode, forceIgnoreMass, ignoreBlock, setFlying);
    }

    public void RPCA_Die(Vector2 deathDirection)
    {
        // Death only sets flags here; the game's RPCA_Die also plays the death effect and hides
        // the player.
        if (data.dead) return;
        data.dead = true;
        data.health = 0f;
        data.isPlaying = false;
    }
}

public class CharacterStatModifiers : MonoBehaviour
{
    // Card template values: multipliers start at 1, additions at 0.
    public float health = 1f;
    public float movementSpeed = 1f;
    public Action<Vector2, bool> DealtDamageAction;
    public Action<Vector2, bool> WasDealtDamageAction;
    public Action<int> OutOfAmmpAction;

    public void DealtDamage(Vector2 damage, bool selfDamage, Player damagedPlayer = null)
    {
        DealtDamageAction?.Invoke(damage, selfDamage);
    }

    public float GetSlow() { return slow; }

    internal float slow;
}

public class StunHandler : MonoBehaviour
{
    private CharacterData data;
    private float stunnedFor;

    private void Awake() { data = GetComponent<CharacterData>(); }

    public void AddStun(float f)
    {
        stunnedFor = Mathf.Max(stunnedFor, f);
        data.isStunned = true;
    }

    private void Update()
    {
        if (stunnedFor <= 0f) return;
        stunnedFor -= TimeHandler.deltaTime;
        if (stunnedFor <= 0f) data.isStunned = false;
    }
}

public class SilenceHandler : MonoBehaviour
{
    private CharacterData data;
    private float silencedFor;

    private void Awake() { data = GetComponent<CharacterData>(); }

    public void RPCA_AddSilence(float f)
    {
        silencedFor = Mathf.Max(silencedFor, f);
        data.isSilenced = true;
    }

    private void Update()
    {
        if (silencedFor <= 0f) return;
        silencedFor -= TimeHandler.deltaTime;
        if (silencedFor <= 0f) data.isSilenced = false;
    }
}
