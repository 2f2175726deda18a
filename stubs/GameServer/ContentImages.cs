// Stand-in for the game's server (not the game's real server): see Server.cs.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace GameServer
{
    /// <summary>
    /// The images of the server's content (the links of the images bundle), as the bundle host
    /// serves them under /cdn/images: the files of the content folder's "images" folder, by name. A
    /// name ending in ".7z" is the file of the name without it, LZMA-packed as the client unpacks it
    /// (LZMAHelper): the coder's 5 bytes of properties, the unpacked length in 8 bytes
    /// (little-endian), then the packed stream.
    /// </summary>
    public static class ContentImages
    {
        const string Packed = ".7z";

        /// <summary>The image of that name, or null when the content has none.</summary>
        public static byte[] Find(string contentFolder, string name)
        {
            if (string.IsNullOrEmpty(contentFolder) || Path.GetFileName(name) != name)
                return null;
            string file = Path.Combine(contentFolder, "images", name);
            if (File.Exists(file))
                return File.ReadAllBytes(file);
            if (!name.EndsWith(Packed, StringComparison.Ordinal))
                return null;
            byte[] image = Find(contentFolder, name.Substring(0, name.Length - Packed.Length));
            return image == null ? null : Pack(image);
        }

        static byte[] Pack(byte[] data)
        {
            MemoryStream stream = new MemoryStream();
            byte[] properties;
            using (LzmaStream lzma = new LzmaStream(LzmaEncoderProperties.Default, false, stream))
            {
                properties = lzma.Properties;
                lzma.Write(data, 0, data.Length);
            }
            using (MemoryStream packed = new MemoryStream())
            {
                packed.Write(properties, 0, properties.Length);
                packed.Write(BitConverter.GetBytes((long)data.Length), 0, 8);
                byte[] body = stream.ToArray();
                packed.Write(body, 0, body.Length);
                return packed.ToArray();
            }
        }
    }
}
