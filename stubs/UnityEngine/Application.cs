// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    /// <summary>The running player: its folders and platform (from Engine's settings), scene loads, and its log.</summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static LogCallback s_logCallback;

        /// <summary>Application.persistentDataPath: Engine.PersistentDataPath, made if missing.</summary>
        public static string persistentDataPath
        {
            get { return Folder(Engine.PersistentDataPath); }
        }

        /// <summary>Application.temporaryCachePath: Engine.TemporaryCachePath, made if missing.</summary>
        public static string temporaryCachePath
        {
            get { return Folder(Engine.TemporaryCachePath); }
        }

        public static string dataPath
        {
            get { return Engine.DataPath; }
        }

        static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }

        public static RuntimePlatform platform
        {
            get { return Engine.Platform; }
        }

        public static bool isEditor
        {
            get { return Engine.Platform == RuntimePlatform.WindowsEditor || Engine.Platform == RuntimePlatform.OSXEditor; }
        }

        public static bool isWebPlayer
        {
            get { return Engine.Platform == RuntimePlatform.WindowsWebPlayer || Engine.Platform == RuntimePlatform.OSXWebPlayer; }
        }

        /// <summary>True while the host steps the game (Engine.IsPlaying).</summary>
        public static bool isPlaying
        {
            get { return Engine.IsPlaying; }
        }

        /// <summary>The language of the machine's user interface, or Unknown where the enum has none.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                while (!culture.IsNeutralCulture && !Equals(culture.Parent, CultureInfo.InvariantCulture) && culture.Parent != null)
                    culture = culture.Parent;
                SystemLanguage language;
                if (Enum.TryParse(culture.EnglishName, out language) && Enum.IsDefined(typeof(SystemLanguage), language))
                    return language;
                return SystemLanguage.Unknown;
            }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        // --- scenes ---------------------------------------------------------------------------

        /// <summary>The scene LoadLevel loaded last (once it is loaded); scenes added to it don't change it.</summary>
        public static string loadedLevelName { get; internal set; } = "";

        /// <summary>Destroys the objects not kept by DontDestroyOnLoad, then has Engine.SceneLoader build the scene (at the end of the frame).</summary>
        public static void LoadLevel(string name)
        {
            Engine.QueueLoad(name, false);
        }

        /// <summary>Has Engine.SceneLoader add the scene's objects to those there (at the end of the frame).</summary>
        public static void LoadLevelAdditive(string name)
        {
            Engine.QueueLoad(name, true);
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
        {
            return Engine.QueueLoad(levelName, true);
        }

        // --- the rest -------------------------------------------------------------------------

        /// <summary>Sends OnApplicationQuit to the scripts and sets Engine.QuitRequested for the host.</summary>
        public static void Quit()
        {
            Engine.Quit();
        }

        /// <summary>There is no browser here: the address is kept in Engine.OpenedUrls.</summary>
        public static void OpenURL(string url)
        {
            Engine.OpenedUrls.Add(url);
        }

        public static void RegisterLogCallback(LogCallback handler)
        {
            s_logCallback = handler;
        }

        /// <summary>Writes a log entry to the console and hands it to the registered callback (with the caller's stack where none is given).</summary>
        internal static void Emit(string condition, string stackTrace, LogType type)
        {
            TextWriter w = type == LogType.Log ? Console.Out : Console.Error;
            w.WriteLine(type == LogType.Log ? condition : type + ": " + condition);
            if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace))
                w.WriteLine(stackTrace);
            LogCallback callback = s_logCallback;
            if (callback != null)
                callback(condition, stackTrace ?? Environment.StackTrace, type);
        }
    }
}
