using System;
using UnityEngine;

/// <summary>
/// Builds scenes out of the game's own components, as the engine would load them from a scene file: each object is
/// made inactive, given its components and inspector values, then activated (Awake/OnEnable).
/// </summary>
public static class Level
{
    public static readonly Material blockMaterial = new Material(Shader.Find("Standard")) { name = "Block", color = Color.white };
    public static readonly Material killerMaterial = new Material(Shader.Find("Standard")) { name = "Killer", color = Color.red };

    /// <summary>An inactive object under parent; call SetActive(true) once its fields are set.</summary>
    public static GameObject Inactive(string name, Transform parent, Vector3 position, params Type[] components)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.position = position;
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    public static GameObject Active(GameObject go)
    {
        go.SetActive(true);
        return go;
    }

    /// <summary>The launcher scene: GameLauncher with its BuildInfo, and MySaveDataLoader.</summary>
    public static GameLauncher Launcher(string version)
    {
        GameObject go = Inactive("Launcher", null, Vector3.zero, typeof(BuildInfo), typeof(GameLauncher), typeof(MySaveDataLoader));
        go.GetComponent<BuildInfo>().version = version;
        go.GetComponent<GameLauncher>().buildInfo = go.GetComponent<BuildInfo>();
        return Active(go).GetComponent<GameLauncher>();
    }

    /// <summary>Globals and the beat clock with one music layer playing a silent looping clip.</summary>
    public static GlobalBeatMaster BeatMaster(float clipSeconds = 300f)
    {
        GameObject music = Inactive("Music", null, Vector3.zero, typeof(GlobalBeatMaster));
        GameObject layer = MusicLayer(music.transform, 0, clipSeconds);
        music.GetComponent<GlobalBeatMaster>().musicLayers = new System.Collections.Generic.List<GameObject> { layer };
        Active(Inactive("Globals", null, Vector3.zero, typeof(Globals))).GetComponent<Globals>().musicLayersNode = music;
        Active(music);
        return music.GetComponent<GlobalBeatMaster>();
    }

    /// <summary>A music layer (AudioSyncLayer) with one AudioSync source; add it to the beat master's musicLayers.</summary>
    public static GameObject MusicLayer(Transform music, int beatLayer, float clipSeconds)
    {
        GameObject layer = Inactive("Layer" + beatLayer, music, Vector3.zero, typeof(AudioSyncLayer), typeof(AudioSource), typeof(AudioSync));
        layer.GetComponent<AudioSyncLayer>().beatLayer = beatLayer;
        layer.GetComponent<AudioSync>().addToAudioLayer = beatLayer;
        AudioSource source = layer.GetComponent<AudioSource>();
        source.clip = AudioClip.Create("music" + beatLayer, (int)(clipSeconds * 44100), 2, 44100, false);
        source.loop = true;
        source.playOnAwake = beatLayer == 0;
        return Active(layer);
    }

    /// <summary>The player: controller and bodies on the root, its collider on child 0, its shape visual on child 1,
    /// the audio listener on child 2.</summary>
    public static MyCharacterController Player(Vector3 position)
    {
        int playerLayer = LayerMask.NameToLayer("Player");
        GameObject player = Inactive("Player", null, position, typeof(Rigidbody2D), typeof(Rigidbody), typeof(MyCharacterController));
        player.layer = playerLayer;
        player.GetComponent<Rigidbody>().isKinematic = true;
        GameObject collider = Inactive("Collider", player.transform, position, typeof(EdgeCollider2D), typeof(BoxCollider));
        collider.layer = playerLayer;
        Active(collider);
        GameObject visual = Inactive("Visual", player.transform, position, typeof(VisualShapes));
        VisualShapes shapes = visual.GetComponent<VisualShapes>();
        shapes.jumpFromCircle = Shape(visual, VisualShapes.PlayerShapes.sphere);
        shapes.jumpFromSquare = Shape(visual, VisualShapes.PlayerShapes.square);
        shapes.landRun = Shape(visual, VisualShapes.PlayerShapes.square);
        shapes.landStand = Shape(visual, VisualShapes.PlayerShapes.square);
        shapes.runLeft = Shape(visual, VisualShapes.PlayerShapes.sphere);
        shapes.runRight = Shape(visual, VisualShapes.PlayerShapes.sphere);
        shapes.stopLeft = Shape(visual, VisualShapes.PlayerShapes.square);
        shapes.stopRight = Shape(visual, VisualShapes.PlayerShapes.square);
        shapes.idle = Shape(visual, VisualShapes.PlayerShapes.square);
        shapes.idleCircle = Shape(visual, VisualShapes.PlayerShapes.sphere);
        Active(visual);
        Active(Inactive("Listener", player.transform, position, typeof(AudioListener)));
        return Active(player).GetComponent<MyCharacterController>();
    }

    /// <summary>One shape animation of the player's visual: an object with a legacy Animation clip and a renderer.</summary>
    static PlayerShapeAnimation Shape(GameObject visual, VisualShapes.PlayerShapes shape)
    {
        GameObject go = Inactive("Shape" + visual.transform.childCount, visual.transform, visual.transform.position, typeof(PlayerShapeAnimation));
        go.GetComponent<PlayerShapeAnimation>().shape = shape;
        GameObject anim = Inactive("Mesh", go.transform, go.transform.position, typeof(Animation), typeof(MeshFilter), typeof(MeshRenderer));
        AnimationClip clip = new AnimationClip { name = "shape", length = 0.5f };
        anim.GetComponent<Animation>().AddClip(clip, clip.name);
        anim.GetComponent<Animation>().clip = clip;
        anim.GetComponent<MeshRenderer>().sharedMaterial = blockMaterial;
        Active(anim);
        return Active(go).GetComponent<PlayerShapeAnimation>();
    }

    /// <summary>The game camera following target, with its fade quad as child 0, and ScreenColor.</summary>
    public static CameraScript Camera(GameObject target)
    {
        GameObject cam = Inactive("Camera", null, target.transform.position + new Vector3(0f, 0f, -10f), typeof(Camera), typeof(CameraScript), typeof(ScreenColor));
        cam.tag = "MainCamera";
        cam.GetComponent<Camera>().orthographicSize = 10f;
        cam.GetComponent<CameraScript>().targetObject = target;
        // The offset's z is the orthographic size the camera zooms to.
        cam.GetComponent<CameraScript>().defaultOffset = new Vector3(0f, 0f, 10f);
        GameObject fade = Inactive("Fade", cam.transform, cam.transform.position, typeof(MeshRenderer));
        fade.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent")) { name = "Fade" };
        Active(fade);
        return Active(cam).GetComponent<CameraScript>();
    }

    /// <summary>Death (the fade and respawn) on its own object.</summary>
    public static Death Death(float timeUntilRespawn = 0.5f)
    {
        GameObject go = Inactive("Death", null, Vector3.zero, typeof(Death));
        go.GetComponent<Death>().timeUntilRespawn = timeUntilRespawn;
        return Active(go).GetComponent<Death>();
    }

    /// <summary>The "Levels" folder with its SpawnPoint (and the invisible floor it drops); the LevelsManager comes
    /// after the folder's content (LevelsManager(), as a loaded scene has all its objects before any Awake).</summary>
    public static GameObject Levels(Vector3 spawn)
    {
        GameObject levels = new GameObject("Levels");
        GameObject sp = Inactive("SpawnPoint", levels.transform, spawn, typeof(MeshRenderer), typeof(SpawnPoint));
        SpawnPoint spawnPoint = sp.GetComponent<SpawnPoint>();
        spawnPoint.invisibleFloor = Box("InvisibleFloor", levels.transform, spawn + new Vector3(0f, -2.5f, 0f), new Vector3(4f, 1f, 1f), "Default");
        spawnPoint.blackScreen = Active(Inactive("BlackScreen", levels.transform, spawn, typeof(MeshRenderer))).GetComponent<Renderer>();
        Active(sp);
        return levels;
    }

    /// <summary>The LevelsManager, numbering the spawn point and the savepoints of the "Levels" folder.</summary>
    public static LevelsManager LevelsManager()
    {
        return Active(Inactive("LevelsManager", null, Vector3.zero, typeof(LevelsManager))).GetComponent<LevelsManager>();
    }

    /// <summary>A savepoint trigger of the given height under the levels folder.</summary>
    public static Savepoint Savepoint(GameObject levels, Vector3 position)
    {
        GameObject go = Inactive("Savepoint", levels.transform, position, typeof(BoxCollider2D), typeof(Savepoint));
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        go.transform.localScale = new Vector3(1f, 4f, 1f);
        return Active(go).GetComponent<Savepoint>();
    }

    /// <summary>A solid box with a block renderer (floors, walls, platforms) on a layer.</summary>
    public static GameObject Box(string name, Transform parent, Vector3 position, Vector3 size, string layer, params Type[] components)
    {
        GameObject go = Inactive(name, parent, position, typeof(BoxCollider2D), typeof(MeshRenderer));
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.localScale = size;
        go.GetComponent<MeshRenderer>().sharedMaterial = layer == "Killer" ? killerMaterial : blockMaterial;
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>A killer: a trigger on the "Killer" layer.</summary>
    public static Killer Killer(Transform parent, Vector3 position, Vector3 size)
    {
        GameObject go = Box("Killer", parent, position, size, "Killer", typeof(Killer));
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        return Active(go).GetComponent<Killer>();
    }

    /// <summary>A beat block with its BeatListener switching on the given steps.</summary>
    public static BeatBlock BeatBlock(Transform parent, Vector3 position, params int[] beatIds)
    {
        GameObject go = Box("BeatBlock", parent, position, Vector3.one, "Default", typeof(BeatListener), typeof(BeatBlock));
        go.GetComponent<BeatListener>().beatIds = new System.Collections.Generic.List<int>(beatIds);
        return Active(go).GetComponent<BeatBlock>();
    }

    /// <summary>The colour systems reading the level's block and killer materials.</summary>
    public static void ColorSystems()
    {
        GameObject go = Inactive("ColorSystems", null, Vector3.zero, typeof(ColorChangeSystem), typeof(ColorChangeKillersSystem));
        go.GetComponent<ColorChangeSystem>().blockStartMaterial = blockMaterial;
        go.GetComponent<ColorChangeSystem>().materialChangeMaterials.Add(blockMaterial);
        go.GetComponent<ColorChangeKillersSystem>().killerMaterial = killerMaterial;
        Active(go);
    }

    /// <summary>
    /// The small playable level of the example: a floor from x=-6 to x=44 with a wall at each end, the spawn at x=0,
    /// savepoints at x=10 and x=30, a beat block at x=16 above the floor, a killer at x=20.
    /// </summary>
    public static MyCharacterController Build()
    {
        BeatMaster();
        MyCharacterController player = Player(new Vector3(0f, 1f, 0f));
        Camera(player.gameObject);
        Death();
        GameObject levels = Levels(new Vector3(0f, 1f, 0f));
        Active(Box("Floor", levels.transform, new Vector3(19f, -1f, 0f), new Vector3(50f, 1f, 1f), "Default"));
        Active(Box("WallLeft", levels.transform, new Vector3(-6f, 3f, 0f), new Vector3(1f, 8f, 1f), "Default"));
        Active(Box("WallRight", levels.transform, new Vector3(44f, 3f, 0f), new Vector3(1f, 8f, 1f), "Default"));
        Savepoint(levels, new Vector3(10f, 1.5f, 0f));
        Savepoint(levels, new Vector3(30f, 1.5f, 0f));
        BeatBlock(levels.transform, new Vector3(16f, 2.5f, 0f), 0, 8);
        Killer(levels.transform, new Vector3(20f, -0.25f, 0f), new Vector3(1f, 0.5f, 1f));
        LevelsManager();
        ColorSystems();
        return player;
    }
}
