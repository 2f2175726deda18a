// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Makes an engine asset from a file, as the engine imports files: images (.png, .jpg) become a Texture2D,
    /// text and binary files (.txt, .bytes, .json, .xml, .csv, ...) a TextAsset, .asset files the ScriptableObject they
    /// hold (SerializedAsset). Other files make nothing here.
    /// </summary>
    internal static class AssetFiles
    {
        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };
        static readonly string[] TextExtensions = { ".txt", ".bytes", ".json", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };

        /// <summary>The asset the file makes, if it is of the asked type; null otherwise. resolve(path, type) gives the assets an .asset file refers to.</summary>
        internal static Object Make(string fileName, Func<byte[]> read, Type type, Func<string, Type, Object> resolve)
        {
            string ext = Path.GetExtension(fileName).ToLowerInvariant();
            Object made = null;
            if (Array.IndexOf(ImageExtensions, ext) >= 0)
            {
                if (!type.IsAssignableFrom(typeof(Texture2D)))
                    return null;
                Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                texture.LoadImage(read());
                made = texture;
            }
            else if (Array.IndexOf(TextExtensions, ext) >= 0)
            {
                if (!type.IsAssignableFrom(typeof(TextAsset)))
                    return null;
                made = new TextAsset(read());
            }
            else if (ext == ".asset")
                made = SerializedAsset.Make(fileName, Path.GetFileNameWithoutExtension(fileName), read(), type, resolve);
            if (made != null)
                made.name = Path.GetFileNameWithoutExtension(fileName);
            return made;
        }

        /// <summary>The asset as the type asked for: itself, or for a prefab its root's component of the (component) type; else null.</summary>
        internal static Object OfType(Object asset, Type type)
        {
            if (!asset)
                return null;
            if (type.IsInstanceOfType(asset))
                return asset;
            GameObject prefab = asset as GameObject;
            return prefab != null && typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : null;
        }

        /// <summary>True if the file (given without its folder) is the asset named, with or without its extension.</summary>
        internal static bool IsNamed(string file, string name)
        {
            return string.Equals(file, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.ChangeExtension(file, null), name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
