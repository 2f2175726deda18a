using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading.Tasks;
using ChatProtocol;
using UnityEngine;

namespace asynctcpchat
{
  /// <summary>
  /// The connection to the chat server whose address ("host:port") the login answer gives
  /// (GameCore.GetEOChatServiceAddr). Connect opens it in the background and joins the chat as the
  /// player of the current session; Leave closes it. The game leaves when it goes to the background
  /// and connects again when it comes back. The messages the server relays (every player's, this
  /// player's own among them) wait until the game takes them on its own thread (TryReceive).
  /// </summary>
  public class TCPChatClient
  {
    private readonly object _lock = new object();
    private readonly ConcurrentQueue<ChatPacket> _received = new ConcurrentQueue<ChatPacket>();
    private TcpClient _client;
    private NetworkStream _stream;

    /// <summary>True once the chat is joined, until the connection ends.</summary>
    public bool IsConnected { get { return _stream != null; } }

    public void Connect()
    {
      if (_client != null) return;

      string address = GameCore.GetEOChatServiceAddr();
      int colon = string.IsNullOrEmpty(address) ? -1 : address.LastIndexOf(':');
      int port;
      if (colon <= 0 || !int.TryParse(address.Substring(colon + 1), out port))
      {
        Debug.LogWarning("Chat: no server address (" + address + ")");
        return;
      }

      var join = new ChatPacket { Type = PacketType.Join, ClientId = GameCore.clientId, SessionId = GameCore.Session.SessionId };
      var client = new TcpClient();
      _client = client;
      client.ConnectAsync(address.Substring(0, colon), port).ContinueWith(t =>
      {
        try
        {
          if (t.IsFaulted) throw t.Exception.GetBaseException();
          NetworkStream stream = client.GetStream();
          join.Write(stream);
          lock (_lock)
          {
            if (_client != client) return;
            _stream = stream;
          }
          for (ChatPacket packet = ChatPacket.Read(stream); packet != null; packet = ChatPacket.Read(stream))
            if (packet.Type == PacketType.Message)
              _received.Enqueue(packet);
        }
        catch (Exception e)
        {
          if (_client == client)
            Debug.LogWarning("Chat: connection to " + address + " failed: " + e.Message);
        }
        _drop(client);
      }, TaskContinuationOptions.LongRunning);
    }

    public void Leave()
    {
      _drop(_client);
    }

    /// <summary>Sends a message under the player's name; false when the chat is not joined.</summary>
    public bool Send(string clientName, string text)
    {
      NetworkStream stream = _stream;
      if (stream == null) return false;
      try
      {
        new ChatPacket { Type = PacketType.Message, ClientName = clientName, Text = text }.Write(stream);
        return true;
      }
      catch (Exception e)
      {
        Debug.LogWarning("Chat: can't send: " + e.Message);
        _drop(_client);
        return false;
      }
    }

    /// <summary>The oldest relayed message not taken yet: its sender's id and name and its text.</summary>
    public bool TryReceive(out ChatPacket message)
    {
      return _received.TryDequeue(out message);
    }

    private void _drop(TcpClient client)
    {
      if (client == null) return;
      lock (_lock)
      {
        client.Close();
        if (_client != client) return;
        _client = null;
        _stream = null;
      }
    }
  }
}
