using System;
using System.IO;
using static Spark;

namespace ChatProtocol
{
  public enum PacketType
  {
    /// <summary>The first packet of a client: who it is (ClientId) and the session it logged in with (SessionId).</summary>
    Join = 1,
    /// <summary>A chat message: from a client its name and text; from the server also the sender's ClientId.</summary>
    Message = 2,
  }

  /// <summary>
  /// What the chat client and the chat server send each other over TCP: one packet a frame, its
  /// 4-byte length and then its Spark bytes.
  /// </summary>
  public class ChatPacket
  {
    /// <summary>The longest frame either side takes; a longer one ends the connection.</summary>
    public const int MAX_FRAME = 64 * 1024;

    [Member(1)]
    public PacketType Type { get; set; }

    [Member(2)]
    public uint ClientId { get; set; }

    [Member(3)]
    public string SessionId { get; set; }

    [Member(4)]
    public string ClientName { get; set; }

    [Member(5)]
    public string Text { get; set; }

    public void Write(Stream stream)
    {
      byte[] bytes = Spark.Serialize(this);
      byte[] frame = new byte[4 + bytes.Length];
      BitConverter.GetBytes(bytes.Length).CopyTo(frame, 0);
      bytes.CopyTo(frame, 4);
      stream.Write(frame, 0, frame.Length);
      stream.Flush();
    }

    /// <summary>The next packet of the stream; null once the other side has closed it.</summary>
    public static ChatPacket Read(Stream stream)
    {
      byte[] header = _readExactly(stream, 4);
      if (header == null) return null;
      int length = BitConverter.ToInt32(header, 0);
      if (length < 0 || length > MAX_FRAME)
        throw new InvalidDataException("Chat frame of " + length + " bytes");
      byte[] bytes = _readExactly(stream, length);
      return bytes == null ? null : Spark.Deserialize<ChatPacket>(bytes);
    }

    private static byte[] _readExactly(Stream stream, int count)
    {
      byte[] buffer = new byte[count];
      for (int read = 0; read < count; )
      {
        int n = stream.Read(buffer, read, count - read);
        if (n <= 0) return null;
        read += n;
      }
      return buffer;
    }
  }
}
