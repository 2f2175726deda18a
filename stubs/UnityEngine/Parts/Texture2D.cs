// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// A picture of width x height pixels, kept in memory row by row from the bottom (the engine's order). Images are
    /// read and written as PNG or JPG for real; compressed formats keep the bytes they are given.
    /// </summary>
    public class Texture2D : Texture
    {
        TextureFormat m_format;
        Color[] m_pixels;
        byte[] m_rawData;
        bool m_readable = true;

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
            : this(width, height, format, mipmap, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            m_width = width;
            m_height = height;
            m_format = format;
            m_pixels = new Color[width * height];
            name = "";
        }

        void CheckReadable()
        {
            if (!m_readable)
                throw new InvalidOperationException("Texture '" + name + "' is not readable: Apply was told to drop its pixels.");
        }

        public void SetPixel(int x, int y, Color color)
        {
            CheckReadable();
            if (x < 0 || y < 0 || x >= m_width || y >= m_height)
                return;
            m_pixels[y * m_width + x] = color;
        }

        /// <summary>Uploads the pixels; with makeNoLongerReadable the memory copy is dropped and pixel calls fail from then on.</summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable)
            {
                m_readable = false;
                m_pixels = null;
            }
        }

        public void Apply()
        {
            Apply(true, false);
        }

        /// <summary>Copies a rectangle of the active render target (RenderTexture.active, else the screen) to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            CheckReadable();
            RenderTexture target = RenderTexture.active ?? RenderTexture.Screen;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int dx = destX + x, dy = destY + y;
                    if (dx < 0 || dy < 0 || dx >= m_width || dy >= m_height)
                        continue;
                    m_pixels[dy * m_width + dx] = target.GetPixel(sx + x, sy + y);
                }
            }
        }

        /// <summary>Reads a PNG or JPG: the texture takes the image's size and pixels. An unreadable image leaves the engine's 8x8 mark and answers false.</summary>
        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                image = null;
            }
            m_readable = true;
            m_rawData = null;
            if (image == null)
            {
                m_width = 8;
                m_height = 8;
                m_format = TextureFormat.ARGB32;
                m_pixels = new Color[64];
                return false;
            }
            m_width = image.Width;
            m_height = image.Height;
            m_format = image.SourceComp == StbImageSharp.ColorComponents.RedGreenBlue ? TextureFormat.RGB24 : TextureFormat.ARGB32;
            m_pixels = new Color[m_width * m_height];
            for (int y = 0; y < m_height; y++)
            {
                int row = (m_height - 1 - y) * m_width * 4;
                for (int x = 0; x < m_width; x++)
                {
                    int i = row + x * 4;
                    m_pixels[y * m_width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
                }
            }
            return true;
        }

        static int BlockBytes(TextureFormat format, int width, int height)
        {
            switch (format)
            {
                case TextureFormat.Alpha8:
                    return width * height;
                case TextureFormat.RGB24:
                    return width * height * 3;
                case TextureFormat.ARGB32:
                    return width * height * 4;
                case TextureFormat.ETC_RGB4:
                    return ((width + 3) / 4) * ((height + 3) / 4) * 8;
                default:
                    return Math.Max(width, 8) * Math.Max(height, 8) / 2;
            }
        }

        /// <summary>Fills the texture from bytes in its own format (the game's compressed images): the bytes are kept as given, not decoded.</summary>
        public void LoadRawTextureData(byte[] data)
        {
            int needed = BlockBytes(m_format, m_width, m_height);
            if (data == null || data.Length < needed)
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            m_rawData = (byte[])data.Clone();
            m_readable = true;
            m_pixels = new Color[m_width * m_height];
        }

        /// <summary>The pixels as a PNG file (top row first, as PNG stores them).</summary>
        public byte[] EncodeToPNG()
        {
            CheckReadable();
            byte[] rgba = new byte[m_width * m_height * 4];
            for (int y = 0; y < m_height; y++)
            {
                int row = (m_height - 1 - y) * m_width * 4;
                for (int x = 0; x < m_width; x++)
                {
                    Color c = m_pixels[y * m_width + x];
                    int i = row + x * 4;
                    rgba[i] = ToByte(c.r);
                    rgba[i + 1] = ToByte(c.g);
                    rgba[i + 2] = ToByte(c.b);
                    rgba[i + 3] = m_format == TextureFormat.RGB24 ? (byte)255 : ToByte(c.a);
                }
            }
            using (MemoryStream stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(rgba, m_width, m_height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        static byte ToByte(float v)
        {
            return (byte)Math.Round(Math.Min(Math.Max(v, 0f), 1f) * 255f);
        }
    }
}
