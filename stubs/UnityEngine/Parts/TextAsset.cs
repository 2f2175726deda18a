// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System.Text;

namespace UnityEngine
{
    /// <summary>A text or binary file of the game's data: the bytes it was made from, read as UTF-8 text.</summary>
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        /// <summary>The engine's form: an asset made from a file's bytes.</summary>
        public TextAsset(byte[] bytes)
        {
            m_bytes = bytes ?? new byte[0];
        }

        public string text
        {
            get
            {
                int start = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_bytes, start, m_bytes.Length - start);
            }
        }


    }
}
