// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// A pack of assets loaded at run time. The stand-in's pack is a zip file (or a folder) of asset files; an
    /// asset is named by its path in the pack or its file name, with or without the extension. A pack the host
    /// makes (Engine.AddBundle) holds the assets it gives, made when the pack is opened, wherever the game looks
    /// for the pack's file.
    /// </summary>
    public sealed class AssetBundle : Object
    {
        internal static readonly Dictionary<string, Func<IDictionary<string, Object>>> s_made = new Dictionary<string, Func<IDictionary<string, Object>>>(StringComparer.OrdinalIgnoreCase);

        readonly Dictionary<string, byte[]> m_files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object> m_loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        AssetBundle()
        {
        }

        /// <summary>The pack in the file (a zip) or folder at the path; null, with an error logged, where there is none.</summary>
        public static AssetBundle CreateFromFile(string path)
        {
            AssetBundle bundle = new AssetBundle();
            bundle.name = Path.GetFileNameWithoutExtension(path);
            Func<IDictionary<string, Object>> make;
            if (s_made.TryGetValue(bundle.name, out make))
            {
                foreach (KeyValuePair<string, Object> asset in make())
                {
                    bundle.m_files[asset.Key] = null;
                    bundle.m_loaded[asset.Key] = asset.Value;
                }
                return bundle;
            }
            try
            {
                if (Directory.Exists(path))
                {
                    foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                        bundle.m_files[Path.GetRelativePath(path, file).Replace('\\', '/')] = File.ReadAllBytes(file);
                    return bundle;
                }
                if (File.Exists(path))
                {
                    using (FileStream stream = File.OpenRead(path))
                        bundle.ReadZip(stream);
                    return bundle;
                }
            }
            catch (InvalidDataException)
            {
            }
            Debug.LogError("Couldn't create AssetBundle from file " + path);
            return null;
        }

        /// <summary>The pack in downloaded bytes (WWW.assetBundle); null if they are not one.</summary>
        internal static AssetBundle FromBytes(byte[] bytes, string name)
        {
            if (bytes == null)
                return null;
            AssetBundle bundle = new AssetBundle();
            bundle.name = name;
            try
            {
                using (MemoryStream stream = new MemoryStream(bytes))
                    bundle.ReadZip(stream);
            }
            catch (InvalidDataException)
            {
                Debug.LogError("The AssetBundle '" + name + "' can't be loaded because it is not a valid AssetBundle.");
                return null;
            }
            return bundle;
        }

        void ReadZip(Stream stream)
        {
            using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Read))
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    if (entry.FullName.EndsWith("/"))
                        continue;
                    using (Stream s = entry.Open())
                    using (MemoryStream copy = new MemoryStream())
                    {
                        s.CopyTo(copy);
                        m_files[entry.FullName] = copy.ToArray();
                    }
                }
        }

        bool IsNamed(string file, string name)
        {
            return AssetFiles.IsNamed(file, name) || AssetFiles.IsNamed(Path.GetFileName(file), name);
        }

        /// <summary>The pack's main asset: the one named as the pack, if there is one.</summary>
        public Object mainAsset
        {
            get { return Load(name); }
        }

        public bool Contains(string name)
        {
            if (name != null)
                foreach (string file in m_files.Keys)
                    if (IsNamed(file, name))
                        return true;
            return false;
        }

        public Object Load(string name)
        {
            return Load(name, typeof(Object));
        }

        /// <summary>The first asset of the type among the files of the name; the assets it refers to come from this pack, or else from the built-in resources.</summary>
        public Object Load(string name, Type type)
        {
            if (name != null)
                foreach (string file in m_files.Keys)
                    if (IsNamed(file, name))
                    {
                        Object asset = LoadFile(file, type);
                        if (asset != null)
                            return asset;
                    }
            return null;
        }

        Object LoadFile(string file, Type type)
        {
            Object asset;
            if ((!m_loaded.TryGetValue(file, out asset) || !asset) && m_files[file] != null)
            {
                asset = AssetFiles.Make(file, () => m_files[file], type, Dependency);
                if (asset == null)
                    return null;
                m_loaded[file] = asset;
            }
            return AssetFiles.OfType(asset, type);
        }

        /// <summary>An asset that one of the pack's files refers to: the pack's own, else the built-in resource of that path (a prefab the host makes is one).</summary>
        Object Dependency(string path, Type type)
        {
            return Load(path, type) ?? Resources.Load(path, type);
        }

        /// <summary>Loads the asset; the request is done when it is handed back.</summary>
        public AssetBundleRequest LoadAsync(string name, Type type)
        {
            AssetBundleRequest request = new AssetBundleRequest(Load(name, type));
            request.Complete();
            return request;
        }

        public Object[] LoadAll()
        {
            List<Object> all = new List<Object>();
            foreach (string file in new List<string>(m_files.Keys))
            {
                Object asset = LoadFile(file, typeof(Object));
                if (asset != null)
                    all.Add(asset);
            }
            return all.ToArray();
        }

        /// <summary>Lets the pack go; with true, the assets loaded from it are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object asset in m_loaded.Values)
                    DestroyImmediate(asset);
            m_loaded.Clear();
            m_files.Clear();
            DestroyImmediate(this);
        }
    }

    /// <summary>A load of one asset from an AssetBundle.</summary>
    public sealed class AssetBundleRequest : AsyncOperation
    {
        readonly Object m_asset;

        internal AssetBundleRequest(Object asset)
        {
            m_asset = asset;
        }

        public Object asset
        {
            get { return m_asset; }
        }
    }
}
