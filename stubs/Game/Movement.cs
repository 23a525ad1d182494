// Stand-in for the game's body and controls: GeneralInput (what the host presses), PlayerActions
// (which bound keys are held), PlayerVelocity (moves the body and keeps it out of terrain),
// Gravity, PlayerMovement, PlayerJump (ground and air jumps) and Block (block on input, cooldown,
// blocked bullets).
using System;
using UnityEngine;

public class GeneralInput : MonoBehaviour
{
    public Vector3 direction;
    public Vector3 aimDirection = Vector3.right;
    public Vector3 lastAimDirection = Vector3.right;
    public bool shootIsPressed;
    public bool jumpIsPressed;
    public bool jumpWasPressed;
    public bool shieldWasPressed;
    public bool stunnedInput;

    private void LateUpdate()
    {
        if (aimDirection.sqrMagnitude > 0.01f) lastAimDirection = aimDirection;
    }
}

// The player's bound controls; the host holds a key by setting its IsPressed.
public class PlayerActions
{
    public InControl.PlayerAction Block = new InControl.PlayerAction();
}

public class PlayerVelocity : MonoBehaviour
{
    public float mass = 1f;
    internal Vector2 velocity;
    private bool simulated = true;
    private CharacterData data;

    private void Awake() { data = GetComponent<CharacterData>(); }

    public void AddForce(Vector2 force) { velocity += force; }

    private void FixedUpdate()
    {
        if (!simulated || data.dead) return;
        float dt = TimeHandler.fixedDeltaTime;
        Vector2 pos = (Vector2)transform.position + velocity * dt;
        float r = 0.5f * transform.localScale.x;
        data.isGrounded = false;
        foreach (Collider2D c in Physics2D.OverlapCircleAll(pos, r, LayerMask.GetMask("Default")))
        {
            if (c.isTrigger) continue;
            Bounds b = c.bounds;
            float left = pos.x + r - b.min.x, right = b.max.x - (pos.x - r);
            float down = pos.y + r - b.min.y, up = b.max.y - (pos.y - r);
            float push = Mathf.Min(Mathf.Min(left, right), Mathf.Min(down, up));
            if (push == up) { pos.y += up; velocity.y = Mathf.Max(0f, velocity.y); data.isGrounded = true; }
            else if (push == down) { pos.y -= down; velocity.y = Mathf.Min(0f, velocity.y); }
            else if (push == left) { pos.x -= left; velocity.x = Mathf.Min(0f, velocity.x); }
            else { pos.x += right; velocity.x = Mathf.Max(0f, velocity.x); }
        }
        if (data.isGrounded)
        {
            data.sinceGrounded = 0f;
            data.currentJumps = data.jumps;
        }
        transform.position = pos;
    }
}

public class Gravity : MonoBehaviour
{
    public float gravityForce = 30f;
    private CharacterData data;

    private void Awake() { data = GetComponent<CharacterData>(); }

    private void FixedUpdate()
    {
        if (data.isGrounded || data.dead) return;
        data.playerVel.velocity += Vector2.down * gravityForce * TimeHandler.fixedDeltaTime;
    }
}

public class PlayerMovement : MonoBehaviour
{
    public float movementSpeed = 8f;
    private CharacterData data;

    private void Awake() { data = GetComponent<CharacterData>(); }

    private void FixedUpdate()
    {
        if (data.dead || !data.isPlaying) return;
        Move(data.isStunned || data.input.stunnedInput ? Vector3.zero : data.input.direction);
    }

    public void Move(Vector2 direction)
    {
        float target = direction.x * movementSpeed * data.stats.movementSpeed;
        Vector2 v = data.playerVel.velocity;
        v.x = Mathf.MoveTowards(v.x, target, 80f * TimeHandler.fixedDeltaTime);
        data.playerVel.velocity = v;
    }
}

public class PlayerJump : MonoBehaviour
{
    public float upForce = 14f;
    public Action JumpAction;
    private CharacterData data;

    private void Awake() { data = GetComponent<CharacterData>(); }

    private void Update()
    {
        if (data.dead || !data.isPlaying || data.isStunned || data.input.stunnedInput || !data.input.jumpWasPressed) return;
        if (data.currentJumps <= 0) return;
        Jump();
    }

    public void Jump(bool forceJump = false, float multiplier = 1f)
    {
        data.currentJumps--;
        data.isGrounded = false;
        data.sinceJump = 0f;
        Vector2 v = data.playerVel.velocity;
        v.y = upForce * multiplier;
        data.playerVel.velocity = v;
        JumpAction?.Invoke();
    }
}

public class BlockTrigger : MonoBehaviour
{
    public enum BlockTriggerType { Default, Echo, Empower, ShieldCharge, None }
}

public class Block : MonoBehaviour
{
    // Card template value; the player's cooldown is cooldown × cdMultiplier.
    public float cdMultiplier = 1f;
    public float cooldown = 4f;
    public float sinceBlock = 10f;
    public float counter = 10f;
    public Action<BlockTrigger.BlockTriggerType> BlockAction;
    public Action<GameObject, Vector3, Vector3> BlockProjectileAction;
    private CharacterData data;

    private void Awake() { data = GetComponent<CharacterData>(); }

    public float Cooldown() { return cooldown * cdMultiplier; }

    public bool IsBlocking() { return sinceBlock < 0.3f; }

    private void Update()
    {
        float dt = TimeHandler.deltaTime;
        sinceBlock += dt;
        counter += dt;
        if (data.dead || !data.isPlaying || data.isStunned || data.input.stunnedInput || data.isSilenced || !data.input.shieldWasPressed) return;
        TryBlock();
    }

    public void TryBlock()
    {
        if (counter < Cooldown()) return;
        RPCA_DoBlock(true);
    }

    /// <summary>
    /// In the game the RPCA_ methods are network calls run on every client; here they run only
    /// locally.
    /// </summary>
    public void RPCA_DoBlock(bool firstBlock, bool dontSetCD = false, BlockTrigger.BlockTriggerType triggerType = BlockTrigger.BlockTriggerType.Default, Vector3 useBlockPos = default, bool onlyBlockEffects = false)
    {
        sinceBlock = 0f;
        if (!dontSetCD) counter = 0f;
        BlockAction?.Invoke(triggerType);
    }

    // A bullet met the block: the blocking player's own event, then the bullet is gone.
    public void Blocked(GameObject projectile, Vector3 forward, Vector3 hitPos)
    {
        BlockProjectileAction?.Invoke(projectile, forward, hitPos);
    }
}
