// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8,
        RGB24,
        ARGB32,
        PVRTC_RGB4,
        PVRTC_RGBA4,
        ETC_RGB4
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    /// <summary>Base of the textures: a size in pixels and how it repeats.</summary>
    public class Texture : Object
    {
        internal int m_width;
        internal int m_height;

        public int width
        {
            get { return m_width; }
        }

        public int height
        {
            get { return m_height; }
        }

        /// <summary>How uvs outside 0..1 read the texture.</summary>
        public TextureWrapMode wrapMode { get; set; }
    }
}
