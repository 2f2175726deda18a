// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    /// <summary>The cache of downloaded AssetBundles (WWW.LoadFromCacheOrDownload): files in "Caching" under Application.temporaryCachePath.</summary>
    public static class Caching
    {
        public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;

        internal static string Folder
        {
            get { return Path.Combine(Application.temporaryCachePath, "Caching"); }
        }

        /// <summary>Where the given version of the file at the address is kept.</summary>
        internal static string PathFor(string url, int version)
        {
            byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(url));
            return Path.Combine(Folder, Convert.ToHexString(hash) + "_" + version);
        }

        public static bool IsVersionCached(string url, int version)
        {
            return File.Exists(PathFor(url, version));
        }

        /// <summary>Deletes every cached file; true if the cache could be emptied.</summary>
        public static bool CleanCache()
        {
            try
            {
                if (Directory.Exists(Folder))
                    Directory.Delete(Folder, true);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>Keeps a downloaded file, if it fits in the space given to the cache.</summary>
        internal static void Store(string url, int version, byte[] bytes)
        {
            Directory.CreateDirectory(Folder);
            long used = 0;
            foreach (string f in Directory.GetFiles(Folder))
                used += new FileInfo(f).Length;
            if (used + bytes.Length > maximumAvailableDiskSpace)
                return;
            File.WriteAllBytes(PathFor(url, version), bytes);
        }
    }
}
