// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    /// <summary>What the machine the game runs on is: read from this machine; the graphics device is the one the host names.</summary>
    public static class SystemInfo
    {
        static string s_deviceId;

        /// <summary>The name the machine goes by.</summary>
        public static string deviceName
        {
            get { return Environment.MachineName; }
        }

        public static string deviceModel
        {
            get { return Environment.MachineName; }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }

        public static int processorCount
        {
            get { return Environment.ProcessorCount; }
        }

        public static string processorType
        {
            get { return RuntimeInformation.ProcessArchitecture.ToString(); }
        }

        /// <summary>An id made once for this machine and kept in the persistent data folder.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_deviceId != null)
                    return s_deviceId;
                string path = Path.Combine(Application.persistentDataPath, "deviceUniqueIdentifier");
                if (File.Exists(path))
                    s_deviceId = File.ReadAllText(path).Trim();
                if (string.IsNullOrEmpty(s_deviceId))
                {
                    s_deviceId = Guid.NewGuid().ToString("N");
                    File.WriteAllText(path, s_deviceId);
                }
                return s_deviceId;
            }
        }

        /// <summary>The graphics device the host names (Engine.GraphicsDeviceName); the stand-in itself draws nothing.</summary>
        public static string graphicsDeviceName
        {
            get { return Engine.GraphicsDeviceName; }
        }

        public static string graphicsDeviceVendor
        {
            get { return Engine.GraphicsDeviceVendor; }
        }

        public static int graphicsPixelFillrate
        {
            get { return Engine.GraphicsPixelFillrate; }
        }
    }
}
