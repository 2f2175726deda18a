// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32,
        Default
    }

    public enum RenderTextureReadWrite
    {
        Default
    }

    /// <summary>
    /// A texture cameras render into. Nothing is drawn: a camera's render clears it to the camera's background
    /// color, and its pixels are what Texture2D.ReadPixels copies.
    /// </summary>
    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> s_freeTemporaries = new List<RenderTexture>();
        static RenderTexture s_screen;

        readonly int m_depth;
        readonly RenderTextureFormat m_format;
        int m_antiAliasing = 1;
        bool m_created;
        Color m_fill;
        Color[] m_pixels;

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_width = width;
            m_height = height;
            m_depth = depth;
            m_format = format;
            name = "";
        }

        /// <summary>The target rendering goes to and ReadPixels reads; null is the screen.</summary>
        public static RenderTexture active { get; set; }

        /// <summary>The screen's own buffer, as large as the Screen is now.</summary>
        internal static RenderTexture Screen
        {
            get
            {
                int w = UnityEngine.Screen.width, h = UnityEngine.Screen.height;
                if (s_screen == null || s_screen.m_width != w || s_screen.m_height != h)
                    s_screen = new RenderTexture(w, h, 24);
                return s_screen;
            }
        }

        /// <summary>Makes the texture's memory; answers whether it is there.</summary>
        public bool Create()
        {
            m_created = true;
            return true;
        }

        public bool IsCreated()
        {
            return m_created;
        }

        /// <summary>A render texture from the pool of released ones of the same kind, or a new one.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            for (int i = 0; i < s_freeTemporaries.Count; i++)
            {
                RenderTexture rt = s_freeTemporaries[i];
                if (rt && rt.m_width == width && rt.m_height == height && rt.m_depth == depthBuffer && rt.m_format == format && rt.m_antiAliasing == antiAliasing)
                {
                    s_freeTemporaries.RemoveAt(i);
                    return rt;
                }
            }
            RenderTexture made = new RenderTexture(width, height, depthBuffer, format);
            made.m_antiAliasing = antiAliasing;
            return made;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !s_freeTemporaries.Contains(temp))
                s_freeTemporaries.Add(temp);
        }

        /// <summary>Clears a rectangle of pixels to a color (a camera's render with a solid-color clear). A clear of the whole texture is kept as one color.</summary>
        internal void Clear(int x, int y, int w, int h, Color color)
        {
            Create();
            if (x <= 0 && y <= 0 && x + w >= m_width && y + h >= m_height)
            {
                m_fill = color;
                m_pixels = null;
                return;
            }
            if (m_pixels == null)
            {
                m_pixels = new Color[m_width * m_height];
                for (int i = 0; i < m_pixels.Length; i++)
                    m_pixels[i] = m_fill;
            }
            for (int py = System.Math.Max(y, 0); py < System.Math.Min(y + h, m_height); py++)
                for (int px = System.Math.Max(x, 0); px < System.Math.Min(x + w, m_width); px++)
                    m_pixels[py * m_width + px] = color;
        }

        internal Color GetPixel(int x, int y)
        {
            if (x < 0 || y < 0 || x >= m_width || y >= m_height)
                return new Color(0f, 0f, 0f, 0f);
            return m_pixels == null ? m_fill : m_pixels[y * m_width + x];
        }
    }
}
