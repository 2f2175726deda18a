// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;

namespace UnityEngine
{
    /// <summary>Layers by name: the names are Engine.LayerNames.</summary>
    public struct LayerMask
    {
        /// <summary>The layer of the name, or -1 where no layer is named so.</summary>
        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Engine.LayerNames, layerName);
        }
    }
}
