// Stand-in for the game's players: Player, CharacterData, PlayerManager (which spawns players
// the way the game's assigner does), TimeHandler and Unparent (a part detached from the body that
// keeps a reference to it). Plain data and wiring, no networking.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class Player : MonoBehaviour
{
    public int playerID;
    public int teamID;
    public CharacterData data;
}

public class CharacterData : MonoBehaviour
{
    public Player player;
    public PhotonView view;
    public GeneralInput input;
    public PlayerActions playerActions;
    public PlayerVelocity playerVel;
    public PlayerJump jump;
    public HealthHandler healthHandler;
    public WeaponHandler weaponHandler;
    public Block block;
    public CharacterStatModifiers stats;
    public StunHandler stunHandler;
    public SilenceHandler silenceHandler;
    public Transform hand;
    public Player lastSourceOfDamage;
    public List<CardInfo> currentCards = new List<CardInfo>();
    public float health = 100f;
    public float maxHealth = 100f;
    public bool dead;
    public bool isPlaying = true;
    public bool isGrounded;
    public bool isWallGrab;
    public bool isStunned;
    public bool isSilenced;
    public float sinceGrounded;
    public float sinceWallGrab = 10f;
    public float sinceJump = 10f;
    public int jumps = 1;
    public int currentJumps = 1;
    public Vector3 aimDirection = Vector3.right;

    private void Update()
    {
        float dt = TimeHandler.deltaTime;
        sinceGrounded += dt;
        sinceWallGrab += dt;
        sinceJump += dt;
        if (input != null && input.aimDirection.sqrMagnitude > 0.01f) aimDirection = input.aimDirection.normalized;
        if (hand != null) hand.position = transform.position + aimDirection * 1.1f;
    }
}

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager instance;
    public List<Player> players = new List<Player>();

    private void Awake() { instance = this; }

    // What the game's player assigner does for a joining player: one body with every handler,
    // a hand, a gun with its magazine, on its own team.
    public Player CreatePlayer(Vector2 position)
    {
        int id = players.Count;
        var go = new GameObject("Player " + (id + 1));
        go.layer = LayerMask.NameToLayer("Player");
        go.transform.position = position;
        var art = new GameObject("Art").transform;
        art.SetParent(go.transform, false);
        var body = new GameObject("Health").AddComponent<SpriteRenderer>();
        body.transform.SetParent(art, false);
        go.AddComponent<CircleCollider2D>().radius = 0.5f;
        var view = go.AddComponent<PhotonView>();
        view.ViewID = 1001 + id;
        var data = go.AddComponent<CharacterData>();
        var player = go.AddComponent<Player>();
        player.playerID = id;
        player.teamID = id;
        player.data = data;
        data.player = player;
        data.view = view;
        data.input = go.AddComponent<GeneralInput>();
        data.playerActions = new PlayerActions();
        data.stats = go.AddComponent<CharacterStatModifiers>();
        data.playerVel = go.AddComponent<PlayerVelocity>();
        go.AddComponent<Gravity>();
        go.AddComponent<PlayerMovement>();
        data.jump = go.AddComponent<PlayerJump>();
        data.healthHandler = go.AddComponent<HealthHandler>();
        data.block = go.AddComponent<Block>();
        data.stunHandler = go.AddComponent<StunHandler>();
        data.silenceHandler = go.AddComponent<SilenceHandler>();
        data.hand = new GameObject("Hand").transform;
        data.hand.SetParent(go.transform, false);
        var gunObject = new GameObject("Gun");
        gunObject.transform.SetParent(data.hand, false);
        var gun = gunObject.AddComponent<Gun>();
        gun.player = player;
        gun.attackSpeed = 0.3f;
        gun.numberOfProjectiles = 1;
        var ammo = new GameObject("Ammo");
        ammo.transform.SetParent(gunObject.transform, false);
        ammo.AddComponent<GunAmmo>();
        data.weaponHandler = go.AddComponent<WeaponHandler>();
        data.weaponHandler.gun = gun;
        players.Add(player);
        return player;
    }
}

public class TimeHandler : MonoBehaviour
{
    public static TimeHandler instance;
    public static float timeScale = 1f;
    public static float deltaTime { get { return Time.deltaTime * timeScale; } }
    public static float fixedDeltaTime { get { return Time.fixedDeltaTime * timeScale; } }

    private void Awake() { instance = this; }
}

public static class GamefeelManager
{
    // The game's screen shake: the last push given, for the camera to follow.
    public static Vector2 LastShake;

    public static void GameFeel(Vector2 push) { LastShake = push; }
}

public class Unparent : MonoBehaviour
{
    public Transform parent;
}
