// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// The game's built-in assets: what the host added (Engine.AddResource), then the files of the folder
    /// Engine.ResourcesPath ("a/b" is the file a/b.* there). Null where nothing is there. A prefab asked for as
    /// one of its scripts' types gives its root's component of that type, as the engine does.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<string, Object> s_added = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null)
                return null;
            path = Normalize(path);
            Object added;
            if (s_added.TryGetValue(path, out added) && (added = AssetFiles.OfType(added, systemTypeInstance)) != null)
                return added;
            string folder = Path.Combine(Engine.ResourcesPath, Path.GetDirectoryName(path) ?? "");
            string name = Path.GetFileName(path);
            if (!Directory.Exists(folder))
                return null;
            foreach (string file in Directory.GetFiles(folder))
                if (!file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)
                    && string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase))
                {
                    Object asset = FromFile(file, systemTypeInstance);
                    if (asset != null)
                        return asset;
                }
            return null;
        }

        public static Object[] LoadAll(string path)
        {
            return LoadAll(path, typeof(Object));
        }

        /// <summary>Every asset under the folder (and its folders), of the type.</summary>
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> found = new List<Object>();
            string prefix = path.Length == 0 ? "" : Normalize(path) + "/";
            foreach (KeyValuePair<string, Object> a in s_added)
                if (a.Value && systemTypeInstance.IsInstanceOfType(a.Value)
                    && (a.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) || string.Equals(a.Key + "/", prefix, StringComparison.OrdinalIgnoreCase)))
                    found.Add(a.Value);
            string folder = Path.Combine(Engine.ResourcesPath, Normalize(path));
            if (Directory.Exists(folder))
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                        continue;
                    Object asset = FromFile(file, systemTypeInstance);
                    if (asset != null)
                        found.Add(asset);
                }
            return found.ToArray();
        }

        /// <summary>An asset by its project path ("assets/..."): only the editor has the project, a player gets null.</summary>
        public static Object LoadAssetAtPath(string assetPath, Type type)
        {
            if (!Application.isEditor || assetPath == null)
                return null;
            string file = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Engine.DataPath)) ?? "", assetPath);
            return File.Exists(file) ? FromFile(file, type) : null;
        }

        /// <summary>Every live object of the type, in the scene or not.</summary>
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return new List<Object>(Engine.SceneObjects(type, true)).ToArray();
        }

        /// <summary>Forgets the assets loaded from files that nothing holds any more; the next Load of those reads the file again.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            Dictionary<string, WeakReference<Object>> held = LetGo();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            foreach (KeyValuePair<string, WeakReference<Object>> a in held)
            {
                Object asset;
                if (a.Value.TryGetTarget(out asset) && asset)
                    s_loaded[a.Key] = asset;
            }
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        /// <summary>Empties the list of loaded assets, giving back a weak hold on each.</summary>
        static Dictionary<string, WeakReference<Object>> LetGo()
        {
            Dictionary<string, WeakReference<Object>> held = new Dictionary<string, WeakReference<Object>>();
            foreach (KeyValuePair<string, Object> a in s_loaded)
                held[a.Key] = new WeakReference<Object>(a.Value);
            s_loaded.Clear();
            return held;
        }

        /// <summary>One object per file, as the engine keeps one per asset; a file whose asset is not of the type makes nothing.</summary>
        static Object FromFile(string file, Type type)
        {
            Object asset;
            if (s_loaded.TryGetValue(file, out asset) && asset)
                return type.IsInstanceOfType(asset) ? asset : null;
            asset = AssetFiles.Make(file, () => File.ReadAllBytes(file), type, Load);
            if (asset == null)
                return null;
            s_loaded[file] = asset;
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        static string Normalize(string path)
        {
            return path.Replace('\\', '/').Trim('/');
        }
    }
}
