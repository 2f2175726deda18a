// The host: it does the engine's part for the game's scripts, and no more. The engine's scene files
// are not written out: each scene the game loads is named here by its root objects and the classes
// of their scripts, as the scene files name them, and is built when the game loads it. The game's own
// classes do the rest.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>A root object of a scene: its name and its scripts, in order.</summary>
    class SceneObject
    {
        public string name;
        public string[] scripts;
        /// <summary>Fills in the scripts' serialized fields, as the scene file holds them.</summary>
        public Action<GameObject, Dictionary<string, Component>> wire;
    }

    /// <summary>The assemblies the scripts are in: the game's and the plug-ins'.</summary>
    static readonly Assembly[] s_scripts = { Assembly.Load("Game"), Assembly.Load("Plugins") };

    static readonly Dictionary<string, SceneObject[]> s_scenes = new Dictionary<string, SceneObject[]>
    {
        // The first scene: warm-up frames, then the "startup" scene.
        { "kickstart", new[] { new SceneObject { name = "Kickstarter", scripts = new[] { "iPhoneKickstarter" } } } },
        // GameCore with the BundleLoader it asks for, data sync and notifications, which it reaches through its object.
        { "startup", new[] { new SceneObject { name = "GameCore", scripts = new[] { "BundleLoader", "DataSync", "NotificationsCore", "GameCore" } } } },
        // The UI root: NGUI's root and the game's, its camera and the object the windows hang under.
        { "UI", new[] { new SceneObject { name = "UIRoot", scripts = new[] { "UIRoot", "EoUIRoot" }, wire = WireUiRoot } } },
        { "lobby", new[] { new SceneObject { name = "Lobby", scripts = new[] { "Lobby" } } } },
    };

    public static int Main(string[] args)
    {
        string address = "127.0.0.1:" + Setting("GAME_SERVER_PORT", 8082);
        int frameLimit = Setting("GAME_FRAME_LIMIT", 1800);

        Engine.SceneLoader = LoadScene;
        // The game's built-in resources are the data folder shipped beside the code.
        if (Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH") == null)
            Engine.ResourcesPath = System.IO.Path.GetFullPath("data/Resources");
        PointServerAddress(address);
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
        Type netConfig = FindType("NetConfig");
        if (netConfig == null)
        {
            Debug.LogError("Host: class NetConfig is not in the build");
            return;
        }
        Type serverConfig = netConfig.GetNestedType("ServerConfig");
        ScriptableObject config = (ScriptableObject)typeof(ScriptableObject).GetMethod("CreateInstance", Type.EmptyTypes)
            .MakeGenericMethod(netConfig).Invoke(null, null);
        config.name = "localNetConfig";
        foreach (string field in new[] { "m_work", "m_stable", "m_prodLike", "m_prod" })
            SetField(config, field, Activator.CreateInstance(serverConfig, address, new List<string>(), false));
        Engine.AddResource("config/localNetConfig", config);
    }

    static void LoadScene(string scene)
    {
        Console.WriteLine("Host: loading scene " + scene);
        SceneObject[] objects;
        if (scene == "UI_merged")
            objects = WindowsScene();
        else if (!s_scenes.TryGetValue(scene, out objects))
        {
            Debug.LogError("Host: no scene " + scene);
            return;
        }
        foreach (SceneObject o in objects)
        {
            // Made inactive, so that the scripts wake once their fields are filled, as when a scene is read.
            GameObject go = new GameObject(o.name);
            go.SetActive(false);
            Dictionary<string, Component> scripts = new Dictionary<string, Component>();
            foreach (string script in o.scripts)
            {
                Type type = FindType(script);
                if (type == null)
                    Debug.LogError("Host: scene " + scene + ": class " + script + " is not in the build");
                else
                    scripts[script] = go.AddComponent(type);
            }
            if (o.wire != null)
                o.wire(go, scripts);
            go.SetActive(true);
        }
    }

    /// <summary>The merged windows scene: one root object for each window class of the game.</summary>
    static SceneObject[] WindowsScene()
    {
        Type window = FindType("UIWindow");
        List<SceneObject> objects = new List<SceneObject>();
        if (window == null)
            Debug.LogError("Host: scene UI_merged: class UIWindow is not in the build");
        else
            foreach (Assembly a in s_scripts)
                foreach (Type t in a.GetTypes())
                    if (window.IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition)
                        objects.Add(new SceneObject { name = t.Name, scripts = new[] { t.FullName } });
        return objects.ToArray();
    }

    static Type FindType(string name)
    {
        foreach (Assembly a in s_scripts)
        {
            Type t = a.GetType(name);
            if (t != null)
                return t;
        }
        return null;
    }

    static void WireUiRoot(GameObject root, Dictionary<string, Component> scripts)
    {
        GameObject camera = new GameObject("Camera");
        camera.transform.parent = root.transform;
        camera.AddComponent<Camera>();
        GameObject windows = new GameObject("Windows");
        windows.transform.parent = root.transform;

        Component eo, uiRoot;
        if (!scripts.TryGetValue("EoUIRoot", out eo))
            return;
        scripts.TryGetValue("UIRoot", out uiRoot);
        SetField(eo, "_uiRoot", uiRoot);
        SetField(eo, "_windowRoot", windows.transform);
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
