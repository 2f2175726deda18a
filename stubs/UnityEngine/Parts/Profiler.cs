// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;

namespace UnityEngine
{
    /// <summary>Memory figures, taken from this process's managed heap and from the sizes of the engine's objects.</summary>
    public static class Profiler
    {
        /// <summary>Bytes of the heap in use.</summary>
        public static uint usedHeapSize
        {
            get { return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue); }
        }

        /// <summary>Bytes the script heap holds in use.</summary>
        public static long GetMonoUsedSize()
        {
            return GC.GetTotalMemory(false);
        }

        /// <summary>Bytes the script heap has reserved.</summary>
        public static long GetMonoHeapSize()
        {
            return GC.GetGCMemoryInfo().HeapSizeBytes;
        }

        /// <summary>Bytes the process has taken from the system.</summary>
        public static uint GetTotalAllocatedMemory()
        {
            return (uint)Math.Min(Environment.WorkingSet, uint.MaxValue);
        }

        /// <summary>The bytes an object's data takes: a texture's pixels, a mesh's vertices and triangles, a clip's samples.</summary>
        public static int GetRuntimeMemorySize(Object o)
        {
            Texture t = o as Texture;
            if (t != null)
                return t.width * t.height * 4;
            Mesh m = o as Mesh;
            if (m != null)
                return m.vertexCount * (12 + 12 + 8 + 8 + 8 + 16) + m.triangles.Length * 4;
            AudioClip a = o as AudioClip;
            if (a != null)
                return (int)(a.length * a.m_frequency * 2);
            return 0;
        }
    }
}
