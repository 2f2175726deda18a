// The host: it does the engine's part for the game's scripts, and no more. The engine's scene files
// are not written out: each scene the game loads is built here, when the game loads it, from the
// root objects and scripts that the game's code finds in it, with the fields its scene file sets.
// Missing art is left blank. The game's own classes do the rest.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static partial class Program
{
    static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>
    {
        // The first scene: warm-up frames, then the "startup" scene.
        { "kickstart", () => Script<iPhoneKickstarter>(new GameObject("Kickstarter")) },
        { "startup", StartupScene },
        { EoUIRoot.UI_SCENE_NAME, UiScene },
        { EoUIRoot.UI_SCENE_MERGED_NAME, WindowsScene },
        { "lobby", LobbyScene },
        { "methagame", WorldScene },
        { "mg_fusion_scene", FusionScene },
    };

    public static int Main(string[] args)
    {
        string address = "127.0.0.1:" + Setting("GAME_SERVER_PORT", 8082);
        int frameLimit = Setting("GAME_FRAME_LIMIT", 1800);
        // The analytics service is the server stand-in's too.
        if (Environment.GetEnvironmentVariable("GAME_ANALYTICS_URL") == null)
            Environment.SetEnvironmentVariable("GAME_ANALYTICS_URL", "http://" + address + "/analytics/");

        Engine.SceneLoader = LoadScene;
        // The game's built-in resources are the data folder shipped beside the code.
        if (Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH") == null)
            Engine.ResourcesPath = System.IO.Path.GetFullPath("data/Resources");
        PointServerAddress(address);
        AddPrefabs();
        AddArenaScenes();
        BattlePrefabParts();
        Console.WriteLine("Host: server " + address + ", resources " + Engine.ResourcesPath + ", at most " + frameLimit + " frames");

        UserInput input = OpenInput();
        LoadScene("kickstart");
        Stopwatch clock = Stopwatch.StartNew();
        int frame = 0;
        for (; frame < frameLimit && !Engine.QuitRequested; frame++)
        {
            input.Frame();
            Engine.Step();
            // Frames keep the engine's pace, so that answers from the server come in between them.
            int wait = (int)((frame + 1) * Engine.DefaultDeltaTime * 1000 - clock.ElapsedMilliseconds);
            if (wait > 0)
                Thread.Sleep(wait);
        }
        Console.WriteLine("Host: stopped after " + frame + " frames" + (Engine.QuitRequested ? " (the game quit)" : " (frame limit)"));
        return Close(input);
    }

    static int Setting(string variable, int otherwise)
    {
        int value;
        return int.TryParse(Environment.GetEnvironmentVariable(variable), out value) ? value : otherwise;
    }

    /// <summary>
    /// The game's server address setting is the local net config asset (config/localNetConfig), which
    /// wins over the shipped one: the host makes it with the stand-in's address for the build's servers.
    /// </summary>
    static void PointServerAddress(string address)
    {
        NetConfig config = ScriptableObject.CreateInstance<NetConfig>();
        config.name = "localNetConfig";
        foreach (string field in new[] { "m_work", "m_stable", "m_prodLike", "m_prod" })
            SetField(config, field, new NetConfig.ServerConfig(address, new List<string>(), false));
        Engine.AddResource("config/localNetConfig", config);
    }

    static void LoadScene(string scene)
    {
        Console.WriteLine("Host: loading scene " + scene);
        Action build;
        if (s_scenes.TryGetValue(scene, out build) || (build = ArenaScene(scene)) != null)
            build();
        else
            Debug.LogError("Host: no scene " + scene);
    }

    /// <summary>
    /// GameCore, with what the game takes from its object: the language choice (Localization), the billing
    /// plug-in's listener, the social network API that loads avatars, the BundleLoader and NotificationsCore; and
    /// DataSync, which the game reaches through the instance it keeps.
    /// </summary>
    static void StartupScene()
    {
        GameObject core = Inactive("GameCore");
        Script<Localization>(core);
        Script<GoogleIABEventListener>(core);
        Script<Social.SocialNetworkApi>(core);
        SetField(Script<BundleLoader>(core), "_bundles", Bundles());
        Script<DataSync>(core);
        Script<NotificationsCore>(core);
        Script<GameCore>(core);
        core.SetActive(true);
    }

    /// <summary>
    /// The UI root: NGUI's root and the game's, the UI camera under it, the object the windows hang
    /// under, the debug GUI that F10 shows and hides, the drag-and-drop controller whose drags lock the arena's
    /// camera, and the screen size in UI units (RealScreenSize) that paged windows lay out by. The windows and
    /// the game's references to them live on across the scenes the game loads after it, so the root is kept
    /// across scene loads.
    /// </summary>
    static void UiScene()
    {
        GameObject root = Inactive("UIRoot");
        root.layer = EoUIRoot.UI_LAYER;
        UIRoot uiRoot = root.AddComponent<UIRoot>();
        EoUIRoot eoUiRoot = root.AddComponent<EoUIRoot>();
        GameObject camera = Child(root, "Camera");
        // The UI kit takes the touches of its camera; the engine's mouse messages don't go through it.
        camera.AddComponent<Camera>().eventMask = 0;
        camera.AddComponent<UICamera>();
        SetField(eoUiRoot, "_uiRoot", uiRoot);
        SetField(eoUiRoot, "_windowRoot", Child(root, "Windows").transform);
        Child(root, "DebugGui").AddComponent<DebugGui>();
        Script<UIDragAndDropController>(Child(root, "DragAndDrop"));
        RealScreenSize screenSize = root.AddComponent<RealScreenSize>();
        screenSize.uiCamera = camera.GetComponent<Camera>();
        screenSize.root = uiRoot;
        Read(eoUiRoot, typeof(EoUIRoot), root);
        // The booster camera draws the booster over the rest, clearing only depth.
        eoUiRoot.boosterCamera.depth = 1;
        eoUiRoot.boosterCamera.clearFlags = CameraClearFlags.Depth;
        eoUiRoot.boosterCamera.cullingMask = 1 << BoosterLayer;
        UnityEngine.Object.DontDestroyOnLoad(root);
        root.SetActive(true);
    }

    /// <summary>The lobby: the script that starts it, with the prefabs of the creature and ability effect pools it makes.</summary>
    static void LobbyScene()
    {
        GameObject lobby = Inactive("Lobby");
        GameObject charactersPool = Prefab("CharactersPool");
        Script<CharacterPool>(charactersPool);
        GameObject abilityEffectsPool = Prefab("AbilityEffectsPool");
        Script<AbilityEffectsPool>(abilityEffectsPool);
        Lobby script = lobby.AddComponent<Lobby>();
        SetField(script, "_charactersPoolPrefab", charactersPool);
        SetField(script, "_abilityEffectsPoolPrefab", abilityEffectsPool);
        Read(script, typeof(Lobby), lobby);
        lobby.SetActive(true);
    }

    /// <summary>A scene object made inactive, so that its scripts wake once their fields are set, as when a scene is read.</summary>
    static GameObject Inactive(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    /// <summary>Adds a game script to a scene object, with its serialized fields as a scene file sets them (Read).</summary>
    static T Script<T>(GameObject go) where T : Component
    {
        T script = go.AddComponent<T>();
        Read(script, typeof(T), go);
        return script;
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.layer = parent.layer;
        child.transform.parent = parent.transform;
        return child;
    }

    static void SetField(object target, string field, object value)
    {
        FieldInfo f = FindField(target.GetType(), field);
        if (f == null)
            Debug.LogError("Host: " + target.GetType().Name + " has no field " + field);
        else
            f.SetValue(target, value);
    }
}
