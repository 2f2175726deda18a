// Stand-in for the game's server (not the game's real server): see Server.cs.
using System;
using System.Collections.Generic;
using System.IO;

namespace GameServer
{
    /// <summary>
    /// Reads and changes Spark bytes without their class: an object is its member count and then each
    /// member's number, length and bytes, a list its count and then its items. The data sync classes
    /// (UserStats, UnitCollection) keep their revision as member 1; an event
    /// (PlayerWebEventData) its inbox id, sender and receiver as members 1, 2 and 3.
    /// </summary>
    public static class SyncBlob
    {
        const ushort RevisionMember = 1;

        /// <summary>The revision in an object's bytes; 0 when it has none.</summary>
        public static int GetRevision(byte[] blob)
        {
            return (int)GetUInt(blob, RevisionMember);
        }

        /// <summary>A copy of the object's bytes with the revision changed.</summary>
        public static byte[] WithRevision(byte[] blob, int revision)
        {
            return WithUInt(blob, RevisionMember, (uint)revision);
        }

        /// <summary>A 4-byte member of an object; 0 when it has none.</summary>
        public static uint GetUInt(byte[] blob, ushort member)
        {
            int offset = FindMember(blob, member);
            return offset < 0 ? 0 : BitConverter.ToUInt32(blob, offset);
        }

        /// <summary>A copy of the object's bytes with a 4-byte member changed (if it has it).</summary>
        public static byte[] WithUInt(byte[] blob, ushort member, uint value)
        {
            byte[] copy = (byte[])blob.Clone();
            int offset = FindMember(copy, member);
            if (offset >= 0)
                BitConverter.GetBytes(value).CopyTo(copy, offset);
            return copy;
        }

        /// <summary>Where the value of the member starts, -1 if the object lacks it.</summary>
        static int FindMember(byte[] blob, ushort id)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(blob, false)))
            {
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    ushort member = reader.ReadUInt16();
                    int length = reader.ReadInt32();
                    if (member == id && length == 4)
                        return (int)reader.BaseStream.Position;
                    reader.BaseStream.Seek(length, SeekOrigin.Current);
                }
            }
            return -1;
        }

        /// <summary>The items of a list of objects, each as its own bytes; null for a null list.</summary>
        public static List<byte[]> SplitList(byte[] list)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(list, false)))
            {
                int total = reader.ReadInt32();
                if (total < 0)
                    return null;
                List<byte[]> items = new List<byte[]>();
                for (int i = 0; i < total; i++)
                {
                    int start = (int)reader.BaseStream.Position;
                    SkipObject(reader);
                    byte[] item = new byte[reader.BaseStream.Position - start];
                    Array.Copy(list, start, item, 0, item.Length);
                    items.Add(item);
                }
                return items;
            }
        }

        /// <summary>A list of objects from their bytes.</summary>
        public static byte[] JoinList(IList<byte[]> items)
        {
            using (MemoryStream list = new MemoryStream())
            {
                list.Write(BitConverter.GetBytes(items.Count), 0, 4);
                foreach (byte[] item in items)
                    list.Write(item, 0, item.Length);
                return list.ToArray();
            }
        }

        static void SkipObject(BinaryReader reader)
        {
            int members = reader.ReadInt32();
            if (members < 0)
                return;
            for (int i = 0; i < members; i++)
            {
                reader.ReadUInt16();
                reader.BaseStream.Seek(reader.ReadInt32(), SeekOrigin.Current);
            }
        }
    }
}
