// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// The host's handle on the engine stand-in: it steps frames (Step), loads scenes through a hook the host
    /// sets (SceneLoader), and holds the folders the engine's data calls use. It keeps every live object of the
    /// scene and runs the scripts' messages, coroutines and destruction in the engine's order.
    /// </summary>
    public static class Engine
    {
        // --- settings -------------------------------------------------------------------------

        /// <summary>Seconds a frame lasts when Step is called without a time.</summary>
        public static float DefaultDeltaTime = 1f / 30f;

        /// <summary>Called by Application.LoadLevel / LoadLevelAdditive (and their async forms) with the scene's name; the host builds the scene's objects in it.</summary>
        public static Action<string> SceneLoader;

        /// <summary>Application.persistentDataPath (PlayerPrefs live here too): env GAME_PERSISTENT_DATA_PATH, else a folder under the system temp folder.</summary>
        public static string PersistentDataPath = Setting("GAME_PERSISTENT_DATA_PATH", "persistent");

        /// <summary>
        /// Application.temporaryCachePath: env GAME_TEMPORARY_CACHE_PATH; else, where GAME_PERSISTENT_DATA_PATH names the
        /// persistent folder, a folder under it (a device's cache is its own); else a folder under the system temp folder.
        /// </summary>
        public static string TemporaryCachePath = Setting("GAME_TEMPORARY_CACHE_PATH", "cache", Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH"));

        /// <summary>Application.dataPath: env GAME_DATA_PATH, else a folder under the system temp folder.</summary>
        public static string DataPath = Setting("GAME_DATA_PATH", "data");

        /// <summary>The folder Resources.Load looks in: env GAME_RESOURCES_PATH, else "Resources" under DataPath.</summary>
        public static string ResourcesPath = Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH") ?? Path.Combine(DataPath, "Resources");

        static string Setting(string variable, string folder, string under = null)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            if (!string.IsNullOrEmpty(value))
                return value;
            if (!string.IsNullOrEmpty(under))
                return Path.Combine(under, folder);
            return Path.Combine(Path.GetTempPath(), "GameEngine", folder);
        }

        /// <summary>Application.platform: env GAME_PLATFORM (a RuntimePlatform name), else the player of this machine's system.</summary>
        public static RuntimePlatform Platform = PlatformSetting();

        static RuntimePlatform PlatformSetting()
        {
            RuntimePlatform p;
            if (Enum.TryParse(Environment.GetEnvironmentVariable("GAME_PLATFORM") ?? "", out p))
                return p;
            if (OperatingSystem.IsWindows())
                return RuntimePlatform.WindowsPlayer;
            if (OperatingSystem.IsMacOS())
                return RuntimePlatform.OSXPlayer;
            return RuntimePlatform.LinuxPlayer;
        }

        /// <summary>Application.isPlaying: true while a host runs the game.</summary>
        public static bool IsPlaying = true;

        /// <summary>Every address Application.OpenURL was given.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>SystemInfo.graphicsDeviceName/Vendor/PixelFillrate: the stand-in draws nothing, so by default it is the engine's "Null Device" of unknown (-1) fill rate.</summary>
        public static string GraphicsDeviceName = "Null Device";
        public static string GraphicsDeviceVendor = "";
        public static int GraphicsPixelFillrate = -1;

        /// <summary>The names of the 32 layers (LayerMask.NameToLayer): the engine's own in 0-7, the host names the project's in 8-31.</summary>
        public static readonly string[] LayerNames = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", null, null, null,
            null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null };

        internal static int IntSetting(string variable, int fallback)
        {
            int value;
            return int.TryParse(Environment.GetEnvironmentVariable(variable), out value) ? value : fallback;
        }

        /// <summary>
        /// Makes a root object an asset outside the scene, as a prefab is: the scripts on it and under it don't run,
        /// scene loads leave it, and Instantiate makes a copy of it in the scene, active as the prefab is.
        /// </summary>
        public static void MakePrefab(GameObject go)
        {
            bool wasActive = go.activeInHierarchy;
            go.m_prefab = true;
            go.m_dontDestroyOnLoad = true;
            OnHierarchyActiveChanged(go.transform, wasActive);
        }

        /// <summary>Puts an asset where Resources.Load / LoadAll find it under the path ("ui/windows/main"), before the files of ResourcesPath.</summary>
        public static void AddResource(string path, Object asset)
        {
            Resources.s_added[path.Replace('\\', '/').Trim('/')] = asset;
        }

        /// <summary>
        /// Makes the asset bundle of the name (its file's name without the extension, "creatures"): opening it
        /// (AssetBundle.CreateFromFile) gives the assets that make hands back then, by their paths in the pack.
        /// </summary>
        public static void AddBundle(string name, Func<IDictionary<string, Object>> make)
        {
            AssetBundle.s_made[name] = make;
        }

        // --- input the host gives -------------------------------------------------------------

        /// <summary>Holds a key down (true) or lets it go (false): Input.GetKey, and GetKeyDown/GetKeyUp in the next frame.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            Input.SetKey(key, pressed);
        }

        /// <summary>Holds a mouse button (0 left, 1 right, 2 middle) down or lets it go.</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            Input.SetMouseButton(button, pressed);
        }

        public static void SetMousePosition(Vector3 position)
        {
            Input.mousePosition = position;
        }

        /// <summary>The value Input.GetAxis gives for the axis ("Mouse X", "Mouse Y", "Mouse ScrollWheel", ...).</summary>
        public static void SetAxis(string axisName, float value)
        {
            Input.SetAxis(axisName, value);
        }

        /// <summary>The characters typed in the next frame (Input.inputString).</summary>
        public static void SetInputString(string text)
        {
            Input.inputString = text ?? string.Empty;
        }

        /// <summary>The fingers on the screen (Input.touches, Input.touchCount).</summary>
        public static void SetTouches(params Touch[] touches)
        {
            Input.SetTouches(touches);
        }

        /// <summary>Set by Application.Quit; the host stops stepping when it sees it.</summary>
        public static bool QuitRequested { get; private set; }

        /// <summary>Set by Debug.Break in the editor; Step does nothing while it is set.</summary>
        public static bool Paused;

        // --- objects --------------------------------------------------------------------------

        static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<WeakReference<Object>> s_others = new List<WeakReference<Object>>();
        static int s_othersPruneAt = 1024;

        internal static void Register(Object o)
        {
            if (o is GameObject || o is Component)
                return;
            s_others.Add(new WeakReference<Object>(o));
            if (s_others.Count >= s_othersPruneAt)
            {
                s_others.RemoveAll(w => { Object t; return !w.TryGetTarget(out t) || t.m_destroyed; });
                s_othersPruneAt = Math.Max(1024, s_others.Count * 2);
            }
        }

        internal static void AddGameObject(GameObject go)
        {
            s_gameObjects.Add(go);
        }

        internal static IEnumerable<GameObject> GameObjects()
        {
            foreach (GameObject go in s_gameObjects.ToArray())
                if (!go.m_destroyed)
                    yield return go;
        }

        /// <summary>Live objects of a type: scene objects (active ones unless asked), then other objects when all are asked for or the type is a ScriptableObject.</summary>
        internal static IEnumerable<Object> SceneObjects(Type type, bool all)
        {
            foreach (GameObject go in GameObjects())
            {
                if (!all && !go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    yield return go;
                foreach (Component c in go.m_components.ToArray())
                    if (!c.m_destroyed && type.IsInstanceOfType(c))
                        yield return c;
            }
            if (!all && !typeof(ScriptableObject).IsAssignableFrom(type))
                yield break;
            foreach (WeakReference<Object> w in s_others.ToArray())
            {
                Object o;
                if (w.TryGetTarget(out o) && !o.m_destroyed && type.IsInstanceOfType(o))
                    yield return o;
            }
        }

        // --- life of scripts ------------------------------------------------------------------

        /// <summary>A component was added to an object: a script gets Awake and OnEnable if the object is active.</summary>
        internal static void OnComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null)
                return;
            s_behaviours.Add(mb);
            if (mb.m_gameObject.activeInHierarchy)
                Activate(mb);
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Messages.Call(mb, "Awake");
            }
            if (mb.m_enabled && !mb.m_onEnableCalled && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy)
            {
                mb.m_onEnableCalled = true;
                Messages.Call(mb, "OnEnable");
            }
        }

        static void Deactivate(MonoBehaviour mb)
        {
            if (!mb.m_onEnableCalled)
                return;
            mb.m_onEnableCalled = false;
            Messages.Call(mb, "OnDisable");
        }

        /// <summary>An object's own active state or its parent changed; wasActive is whether it was active in the hierarchy before.</summary>
        internal static void OnHierarchyActiveChanged(Transform t, bool wasActive)
        {
            bool isActive = t.gameObject.activeInHierarchy;
            if (isActive == wasActive)
                return;
            foreach (Transform d in t.SelfAndDescendants())
            {
                GameObject go = d.gameObject;
                foreach (Component c in go.m_components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.m_destroyed)
                        continue;
                    if (isActive)
                    {
                        if (go.activeInHierarchy)
                            Activate(mb);
                    }
                    else
                    {
                        Deactivate(mb);
                        StopCoroutines(mb, x => true);
                    }
                }
            }
        }

        internal static void OnBehaviourEnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.m_destroyed || mb.m_gameObject == null || !mb.m_gameObject.activeInHierarchy)
                return;
            if (mb.m_enabled)
                Activate(mb);
            else
                Deactivate(mb);
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            s_behaviours.RemoveAll(b => b.m_destroyed);
            return new List<MonoBehaviour>(s_behaviours);
        }

        /// <summary>Sends a message to every live script of active objects (OnApplicationPause, OnApplicationQuit).</summary>
        internal static void SendToAll(string message, object value)
        {
            foreach (MonoBehaviour mb in LiveBehaviours())
                if (!mb.m_destroyed && mb.m_gameObject.activeInHierarchy)
                    Messages.Call(mb, message, value);
        }

        // --- destruction ----------------------------------------------------------------------

        struct PendingDestroy
        {
            public Object target;
            public float time;
        }

        static readonly List<PendingDestroy> s_pendingDestroy = new List<PendingDestroy>();

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_pendingDestroy.Add(new PendingDestroy { target = obj, time = Time.time + Math.Max(0f, delay) });
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed)
                return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                List<Transform> all = new List<Transform>(go.transform.SelfAndDescendants());
                foreach (Transform t in all)
                    foreach (Component c in t.gameObject.m_components.ToArray())
                        if (c is MonoBehaviour)
                            Deactivate((MonoBehaviour)c);
                foreach (Transform t in all)
                    foreach (Component c in t.gameObject.m_components.ToArray())
                        if (c is MonoBehaviour)
                            EndBehaviour((MonoBehaviour)c);
                if (go.transform.parent != null)
                    go.transform.parent.m_children.Remove(go.transform);
                foreach (Transform t in all)
                {
                    t.gameObject.MarkDestroyed();
                    s_gameObjects.Remove(t.gameObject);
                }
                return;
            }
            Component comp = obj as Component;
            if (comp != null && comp.m_gameObject != null)
            {
                if (comp is Transform)
                {
                    Debug.LogError("Can't destroy Transform component of '" + comp.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.", comp);
                    return;
                }
                MonoBehaviour mb = comp as MonoBehaviour;
                if (mb != null)
                {
                    Deactivate(mb);
                    EndBehaviour(mb);
                }
                comp.m_gameObject.m_components.Remove(comp);
            }
            obj.MarkDestroyed();
        }

        static void EndBehaviour(MonoBehaviour mb)
        {
            if (mb.m_destroyed)
                return;
            StopCoroutines(mb, x => true);
            if (mb.m_awoken)
                Messages.Call(mb, "OnDestroy");
            StopCoroutines(mb, x => true);
        }

        static void RunPendingDestroys()
        {
            if (s_pendingDestroy.Count == 0)
                return;
            List<PendingDestroy> due = new List<PendingDestroy>();
            float now = Time.time;
            s_pendingDestroy.RemoveAll(p =>
            {
                if (p.time > now)
                    return false;
                due.Add(p);
                return true;
            });
            foreach (PendingDestroy p in due)
                DestroyNow(p.target);
        }

        // --- coroutines -----------------------------------------------------------------------

        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();

        internal static void AddCoroutine(Coroutine c)
        {
            s_coroutines.Add(c);
        }

        internal static void RemoveCoroutine(Coroutine c)
        {
            s_coroutines.Remove(c);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
                if (ReferenceEquals(c.m_owner, owner) && which(c))
                    c.Stop();
        }

        static void StepCoroutines(Predicate<Coroutine> due)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
                if (!c.m_done && due(c))
                    c.Resume();
        }

        // --- scenes ---------------------------------------------------------------------------

        sealed class PendingLoad
        {
            public string name;
            public bool additive;
            public AsyncOperation operation;
        }

        static readonly List<PendingLoad> s_pendingLoads = new List<PendingLoad>();

        /// <summary>Queues a scene load; it happens at the end of the frame, as the engine does it.</summary>
        internal static AsyncOperation QueueLoad(string name, bool additive)
        {
            AsyncOperation op = new AsyncOperation();
            s_pendingLoads.Add(new PendingLoad { name = name, additive = additive, operation = op });
            return op;
        }

        static void RunPendingLoads()
        {
            while (s_pendingLoads.Count > 0)
            {
                PendingLoad load = s_pendingLoads[0];
                s_pendingLoads.RemoveAt(0);
                if (!load.additive)
                    foreach (GameObject go in GameObjects())
                        if (go.transform.parent == null && !go.m_dontDestroyOnLoad)
                            DestroyNow(go);
                if (SceneLoader == null)
                    Debug.LogError("Level '" + load.name + "' couldn't be loaded: no scene loader is set (Engine.SceneLoader).");
                else
                {
                    try
                    {
                        SceneLoader(load.name);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                if (!load.additive)
                    Application.loadedLevelName = load.name;
                load.operation.Complete();
            }
        }

        // --- the frame ------------------------------------------------------------------------

        /// <summary>Steps one frame of DefaultDeltaTime seconds.</summary>
        public static void Step()
        {
            Step(DefaultDeltaTime);
        }

        /// <summary>
        /// Steps one frame of the given seconds (before Time.timeScale; game time takes at most 1/3 s of it, as the engine caps a frame): Start for new
        /// scripts, FixedUpdate for each fixed step that fits, Update, coroutines, the engine's parts (animations,
        /// particles, sounds), LateUpdate, rendering and OnGUI (Event.current), end-of-frame coroutines, due Destroys,
        /// then queued scene loads.
        /// </summary>
        public static void Step(float deltaTime)
        {
            if (Paused)
                return;
            Time.Advance(deltaTime);

            foreach (MonoBehaviour mb in LiveBehaviours())
                if (!mb.m_started && !mb.m_destroyed && mb.isActiveAndEnabled)
                {
                    mb.m_started = true;
                    Messages.Call(mb, "Start");
                }

            while (Time.BeginFixedStep())
            {
                foreach (MonoBehaviour mb in LiveBehaviours())
                    if (mb.m_started && !mb.m_destroyed && mb.isActiveAndEnabled)
                        Messages.Call(mb, "FixedUpdate");
                StepCoroutines(c => c.m_wait == Coroutine.Wait.FixedUpdate);
                Time.EndFixedStep();
            }

            MouseMessages();

            foreach (MonoBehaviour mb in LiveBehaviours())
                if (mb.m_started && !mb.m_destroyed && mb.isActiveAndEnabled)
                    Messages.Call(mb, "Update");

            int frame = Time.frameCount;
            float now = Time.time;
            StepCoroutines(c =>
                (c.m_wait == Coroutine.Wait.NextFrame && frame >= c.m_resumeFrame)
                || (c.m_wait == Coroutine.Wait.Seconds && frame >= c.m_resumeFrame && now >= c.m_resumeTime)
                || (c.m_wait == Coroutine.Wait.Async && c.m_async.IsDone));

            PartsFrame.Step();

            foreach (MonoBehaviour mb in LiveBehaviours())
                if (mb.m_started && !mb.m_destroyed && mb.isActiveAndEnabled)
                    Messages.Call(mb, "LateUpdate");

            PartsFrame.Render();

            foreach (MonoBehaviour mb in LiveBehaviours())
                if (mb.m_started && !mb.m_destroyed && mb.isActiveAndEnabled)
                    Messages.Call(mb, "OnGUI");

            StepCoroutines(c => c.m_wait == Coroutine.Wait.EndOfFrame);

            RunPendingDestroys();
            RunPendingLoads();
            Input.EndFrame();
        }

        static GameObject s_mouseOver, s_mouseDown;

        /// <summary>
        /// The mouse's messages to the collider under it, found by the ray through the mouse of a camera drawn over
        /// the main camera that clears only depth (an overlay, as the booster's camera), where the mouse is in its
        /// view, else by the main camera's ray (the layers of its culling and event masks): OnMouseEnter, OnMouseOver
        /// and OnMouseExit as it comes and goes,
        /// OnMouseDown when the left button goes down on it, OnMouseDrag while held, OnMouseUp to the pressed one
        /// on release and OnMouseUpAsButton if released over the same one.
        /// </summary>
        static void MouseMessages()
        {
            GameObject hit = null;
            Camera main = Camera.main;
            List<Camera> cameras = new List<Camera>();
            if (main != null)
            {
                foreach (Camera c in Camera.allCameras)
                    if (c.depth > main.depth && c.clearFlags == CameraClearFlags.Depth && c.pixelRect.Contains(Input.mousePosition))
                        cameras.Add(c);
                cameras.Sort((a, b) => b.depth.CompareTo(a.depth));
                cameras.Add(main);
            }
            foreach (Camera camera in cameras)
            {
                RaycastHit[] hits = Physics.RaycastAll(camera.ScreenPointToRay(Input.mousePosition), float.PositiveInfinity, camera.cullingMask & camera.eventMask & ~(1 << 2));
                if (hits.Length > 0)
                {
                    hit = hits[0].collider.gameObject;
                    break;
                }
            }
            if (s_mouseOver != hit)
            {
                if (s_mouseOver != null)
                    MouseMessage(s_mouseOver, "OnMouseExit");
                s_mouseOver = hit;
                if (hit != null)
                    MouseMessage(hit, "OnMouseEnter");
            }
            if (hit != null)
                MouseMessage(hit, "OnMouseOver");
            if (Input.GetMouseButtonDown(0))
            {
                s_mouseDown = hit;
                if (hit != null)
                    MouseMessage(hit, "OnMouseDown");
            }
            else if (Input.GetMouseButton(0) && s_mouseDown != null)
                MouseMessage(s_mouseDown, "OnMouseDrag");
            if (Input.GetMouseButtonUp(0) && s_mouseDown != null)
            {
                GameObject pressed = s_mouseDown;
                s_mouseDown = null;
                MouseMessage(pressed, "OnMouseUp");
                if (pressed == hit)
                    MouseMessage(pressed, "OnMouseUpAsButton");
            }
        }

        /// <summary>A mouse message to each script of the object that has it taking nothing, as the engine calls them.</summary>
        static void MouseMessage(GameObject go, string name)
        {
            if (!go.activeInHierarchy)
                return;
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_destroyed)
                    Messages.Call(mb, name);
            }
        }

        /// <summary>The app goes to the background (true) or comes back (false): OnApplicationPause to every script.</summary>
        public static void ApplicationPause(bool paused)
        {
            SendToAll("OnApplicationPause", paused);
        }

        /// <summary>The app closes (Application.Quit, or the host when it stops): OnApplicationQuit to every script, then PlayerPrefs are saved.</summary>
        public static void Quit()
        {
            if (QuitRequested)
                return;
            QuitRequested = true;
            SendToAll("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }
    }
}
