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
        Console.WriteLine("Host: server " + address + ", resources " + Engine.ResourcesPath + ", at most " + frameLimit + " frames");

        LoadScene("kickstart");
        Stopwatch clock = Stopwatch.StartNew();
        int frame = 0;
        for (; frame < frameLimit && !Engine.QuitRequested; frame++)
        {
            Engine.Step();
            // Frames keep the engine's pace, so that answers from the server come in between them.
            int wait = (int)((frame + 1) * Engine.DefaultDeltaTime * 1000 - clock.ElapsedMilliseconds);
            if (wait > 0)
                Thread.Sleep(wait);
        }
        Console.WriteLine("Host: stopped after " + frame + " frames" + (Engine.QuitRequested ? " (the game quit)" : " (frame limit)"));
        return 0;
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

    /// <summary>The prefabs the game loads from its resources by path; kept across scene loads, as assets are.</summary>
    static void AddPrefabs()
    {
        GameObject loadingScreen = Prefab("LoadingScreen");
        Script<LoadingWindow>(loadingScreen);
        Engine.AddResource(EoUIRoot.UI_LOADING_SCREEN_PATH, loadingScreen);
    }

    /// <summary>A prefab: an object outside the scene that Instantiate copies into it.</summary>
    static GameObject Prefab(string name)
    {
        GameObject prefab = new GameObject(name);
        Engine.MakePrefab(prefab);
        return prefab;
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

    /// <summary>GameCore, with the BundleLoader and NotificationsCore that the game takes from its object, and DataSync, which the game reaches through the instance it keeps.</summary>
    static void StartupScene()
    {
        GameObject core = Inactive("GameCore");
        Script<BundleLoader>(core);
        Script<DataSync>(core);
        Script<NotificationsCore>(core);
        Script<GameCore>(core);
        core.SetActive(true);
    }

    /// <summary>
    /// The UI root: NGUI's root and the game's, the UI camera under it and the object the windows hang
    /// under. The windows and the game's references to them live on across the scenes the game loads
    /// after it, so the root is kept across scene loads.
    /// </summary>
    static void UiScene()
    {
        GameObject root = Inactive("UIRoot");
        root.layer = EoUIRoot.UI_LAYER;
        UIRoot uiRoot = root.AddComponent<UIRoot>();
        EoUIRoot eoUiRoot = root.AddComponent<EoUIRoot>();
        GameObject camera = Child(root, "Camera");
        camera.AddComponent<Camera>();
        camera.AddComponent<UICamera>();
        SetField(eoUiRoot, "_uiRoot", uiRoot);
        SetField(eoUiRoot, "_windowRoot", Child(root, "Windows").transform);
        Read(eoUiRoot, typeof(EoUIRoot), root, 0);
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
        Read(script, typeof(Lobby), lobby, 0);
        lobby.SetActive(true);
    }

    /// <summary>The merged windows scene: a root object for each window class of the game but the loading screen, which is a prefab.</summary>
    static void WindowsScene()
    {
        foreach (Type t in typeof(UIWindow).Assembly.GetTypes())
            if (typeof(UIWindow).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition && t != typeof(LoadingWindow))
            {
                GameObject window = Inactive(t.Name);
                window.layer = EoUIRoot.UI_LAYER;
                Read(window.AddComponent(t), t, window, 0);
                if (t == typeof(MissionMap))
                    MissionMapLayouts(window);
                window.SetActive(true);
            }
    }

    /// <summary>
    /// The mission map's pages: a layout for each episode of the game data, whose content is the episode's map
    /// prefab (UI/EpisodeMap/Layout_ID): its group folder first, one group, and a node for each of the
    /// episode's missions.
    /// </summary>
    static void MissionMapLayouts(GameObject missionMap)
    {
        // The pages scroll in the map's scroll view, which centres the page it is moved to.
        UIScrollView scrollView = (UIScrollView)typeof(MissionMap).GetField("_scrollView", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(missionMap.GetComponent<MissionMap>());
        scrollView.gameObject.AddComponent<UICenterOnChild2>();
        foreach (GameEpisode episode in GameParamStorage.gameEpisodes)
        {
            string name = string.Format(MissionMapLayout.CONTENT_PREFAB, episode.Id);
            Child(missionMap, name).AddComponent<MissionMapLayout>().episodeId = episode.Id;

            GameObject map = Prefab(name);
            GameObject folder = Child(map, "Groups");
            folder.AddComponent<MissionMapGroupFolder>();
            GameObject group = Child(folder, "Group");
            MissionMapGroup mapGroup = group.AddComponent<MissionMapGroup>();
            GameObject nodes = Child(group, "Nodes");
            SetField(mapGroup, "_nodeParent", nodes.AddComponent<UIPanel>());
            List<GameMission> missions = new List<GameMission> { episode.firstMission };
            for (int i = 0; i < missions.Count; i++)
            {
                Child(nodes, "Node").AddComponent<MissionMapNode>().missionId = missions[i].Id;
                foreach (GameMission next in missions[i].nextMissionsInEpisode)
                    if (!missions.Contains(next))
                        missions.Add(next);
            }
            Engine.AddResource(MissionMapLayout.CONTENT_PATH + name, map);
        }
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
        Read(script, typeof(T), go, 0);
        return script;
    }

    /// <summary>How deep the blank objects that stand for a script's references go.</summary>
    const int PlaceholderDepth = 3;

    /// <summary>
    /// Sets a game script's serialized fields (or a serializable class's) that its class leaves empty as the
    /// engine reads them from a scene file: a string, list or array empty, a class made, and a reference to an
    /// object of the scene a blank object under the script's own (art is not here), named as the field. The
    /// fields the inspector hides are set by code, not in the scene, and are left as they are; so are references
    /// to other windows.
    /// </summary>
    static void Read(object target, Type type, GameObject owner, int depth)
    {
        for (Type t = type; t != null && t.Assembly == typeof(GameCore).Assembly; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(HideInInspector), false)
                    || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                    continue;
                object value = f.GetValue(target);
                if (value == null)
                    f.SetValue(target, Placeholder(f.FieldType, f.Name, owner, depth));
                else if (IsSerializableClass(f.FieldType) && depth < PlaceholderDepth)
                    Read(value, f.FieldType, owner, depth + 1);
            }
    }

    static object Placeholder(Type t, string name, GameObject owner, int depth)
    {
        if (t == typeof(string))
            return "";
        if (t.IsArray)
            return Array.CreateInstance(t.GetElementType(), 0);
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            return Activator.CreateInstance(t);
        if (depth >= PlaceholderDepth)
            return null;
        if (t == typeof(GameObject) || t == typeof(Transform))
        {
            GameObject child = Child(owner, name);
            return t == typeof(GameObject) ? (object)child : child.transform;
        }
        if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !typeof(UIWindow).IsAssignableFrom(t))
        {
            Component component = Child(owner, name).AddComponent(t);
            Read(component, t, component.gameObject, depth + 1);
            return component;
        }
        if (IsSerializableClass(t))
        {
            object made = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            Read(made, t, owner, depth + 1);
            return made;
        }
        return null;
    }

    static bool IsSerializableClass(Type t)
    {
        return t.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsAbstract
            && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(System.Collections.IEnumerable).IsAssignableFrom(t);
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
        FieldInfo f = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        if (f == null)
            Debug.LogError("Host: " + target.GetType().Name + " has no field " + field);
        else
            f.SetValue(target, value);
    }
}
