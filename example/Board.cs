using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using TMPro;
using Unity.Cinemachine;

/// <summary>
/// Builds in code what the game's scene holds: the board, the characters, the cameras and the UI,
/// with blank placeholder prefabs, all wired into GridManager.
/// </summary>
public static class Board
{
    public const int RouteLength = 80;

    public static GridManager Build()
    {
        EngineLoop.Clear();

        // The camera comes first, so its glitch shake runs before the board's rage jitter each frame.
        GameObject cam = new GameObject("Main Camera");
        cam.transform.position = new Vector3(0f, 0f, -10f);
        cam.AddComponent<Camera>();
        cam.AddComponent<AudioSource>();
        CameraGlitch glitch = cam.AddComponent<CameraGlitch>();
        glitch.glitchScreen = UI<RawImage>("Glitch Screen");

        // CameraController reads the lens and the composer when it is added.
        GameObject vcam = new GameObject("CM Camera");
        vcam.transform.position = new Vector3(0f, 0f, -10f);
        vcam.AddComponent<CinemachineCamera>().Lens.OrthographicSize = 0.81f;
        vcam.AddComponent<CinemachinePositionComposer>();

        GridManager grid = new GameObject("Grid").AddComponent<GridManager>();
        grid.camController = vcam.AddComponent<CameraController>();
        grid.glitch = glitch;
        grid.sequencer = new GameObject("Turn Sequencer").AddComponent<TurnSequencer>();
        grid.diceVisualizer = UI<DiceRollVisualizerDebug>("Dice");
        grid.diceVisualizer.backgroundImage = UI<Image>("Dice Background");
        grid.diceVisualizer.numberText = UI<TextMeshProUGUI>("Dice Number");

        grid.roadTilemap = new GameObject("Road").AddComponent<Tilemap>();
        grid.susiePathMap = Path(grid.roadTilemap, "Susie Path", 0);
        grid.henryPathMap = Path(grid.roadTilemap, "Henry Path", 3);
        grid.stegPathMap = Path(grid.roadTilemap, "Steg Path", 6);

        grid.susie = Character("Susie", out grid.susieUI);
        grid.henry = Character("Henry", out grid.henryUI);
        grid.steg = Character("Steg", out grid.stegUI);
        grid.susie.gameObject.AddComponent<SusieSpeech>().speechText = UI<TextMeshProUGUI>("Susie Speech");

        grid.susieHeart = Prefab("SusieHeart");
        grid.susieLight = Prefab("SusieLight");
        grid.susieTrap = Prefab("SusieTrap", true);
        grid.susieTrapSharp = Prefab("SusieTrapSharp");
        grid.susieSpawnPrefab = Prefab("SusieSpawn");
        grid.henryHeart = Prefab("HenryHeart");
        grid.henryLight = Prefab("HenryLight");
        grid.henryTrap = Prefab("HenryTrap", true);
        grid.henryTrapSharp = Prefab("HenryTrapSharp");
        grid.henrySpawnPrefab = Prefab("HenrySpawn");
        grid.stegHeart = Prefab("StegHeart");
        grid.stegLight = Prefab("StegLight");
        grid.stegTrap = Prefab("StegTrap", true);
        grid.stegTrapSharp = Prefab("StegTrapSharp");
        grid.stegSpawnPrefab = Prefab("StegSpawn");
        return grid;
    }

    private static T UI<T>(string name) where T : Component
    {
        return new GameObject(name, typeof(RectTransform)).AddComponent<T>();
    }

    // One route of one-cell tiles in a row, also laid on the road.
    private static Tilemap Path(Tilemap road, string name, int row)
    {
        Tilemap map = new GameObject(name).AddComponent<Tilemap>();
        Tile tile = new Tile();
        for (int x = 0; x < RouteLength; x++)
        {
            map.SetTile(new Vector3Int(x, row, 0), tile);
            road.SetTile(new Vector3Int(x, row, 0), tile);
        }
        return map;
    }

    private static PlayerController Character(string name, out UIHealthBar bar)
    {
        bar = new GameObject(name + " Hearts").AddComponent<UIHealthBar>();
        bar.hearts = new[] { UI<Image>("Heart 1"), UI<Image>("Heart 2"), UI<Image>("Heart 3") };

        GameObject body = new GameObject(name);
        body.AddComponent<PlayerHealth>().healthBar = bar;
        body.AddComponent<VisualJuice>();
        return body.AddComponent<PlayerController>();
    }

    // A blank placeholder with a collider, so it can be found where it stands; a trap's animation
    // sits on a child.
    private static GameObject Prefab(string name, bool animated = false)
    {
        GameObject prefab = new GameObject(name);
        prefab.AddComponent<Collider2D>();
        if (animated)
        {
            GameObject anim = new GameObject(name + " Animation");
            anim.AddComponent<Animator>();
            anim.transform.parent = prefab.transform;
        }
        EngineLoop.MakePrefab(prefab);
        return prefab;
    }
}
