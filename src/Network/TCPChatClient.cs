using System;
using System.Net.Sockets;
using UnityEngine;

namespace asynctcpchat
{
  /// <summary>
  /// The connection to the chat server whose address ("host:port") the login answer gives
  /// (GameCore.GetEOChatServiceAddr). Connect opens it in the background, Leave closes it; the
  /// game leaves when it goes to the background and connects again when it comes back.
  /// </summary>
  public class TCPChatClient
  {
    private TcpClient _client;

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

      var client = new TcpClient();
      _client = client;
      client.ConnectAsync(address.Substring(0, colon), port).ContinueWith(t =>
      {
        if (t.IsFaulted)
        {
          Debug.LogWarning("Chat: can't connect to " + address + ": " + t.Exception.GetBaseException().Message);
          client.Close();
          if (_client == client) _client = null;
        }
      });
    }

    public void Leave()
    {
      if (_client == null) return;
      _client.Close();
      _client = null;
    }
  }
}
