// Stand-in for the game's map: a plain arena, a floor, two walls and a ceiling as terrain
// colliders on the Default layer. currentMap wraps the loaded Map, as the game's MapWrapper does.
using UnityEngine;

public class MapManager : MonoBehaviour
{
    public static MapManager instance;
    public MapWrapper currentMap;

    private void Awake() { instance = this; }

    public void LoadArena()
    {
        if (currentMap != null) Destroy(currentMap.Map.gameObject);
        currentMap = new MapWrapper { Map = new GameObject("Arena").AddComponent<Map>() };
        Box("Floor", new Vector2(0f, -8f), new Vector2(40f, 4f));
        Box("Ceiling", new Vector2(0f, 16f), new Vector2(40f, 4f));
        Box("Left Wall", new Vector2(-20f, 4f), new Vector2(4f, 28f));
        Box("Right Wall", new Vector2(20f, 4f), new Vector2(4f, 28f));
    }

    private void Box(string name, Vector2 at, Vector2 size)
    {
        var go = new GameObject(name);
        go.transform.SetParent(currentMap.Map.transform, false);
        go.transform.position = at;
        go.AddComponent<BoxCollider2D>().size = size;
        go.AddComponent<SpriteRenderer>();
    }
}

public class MapWrapper
{
    public Map Map;
}

// The loaded map; the arena has no loose boxes.
public class Map : MonoBehaviour
{
    public Rigidbody2D[] allRigs = new Rigidbody2D[0];
}
