// Stand-in for the game's chat server (not the game's real server): it relays the players' chat
// messages on 127.0.0.1, beside the web server stand-in (see Server.cs).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ChatProtocol;

namespace GameServer
{
    /// <summary>
    /// The chat server, on a port of its own (Settings.ChatPort), speaking the client's ChatProtocol.
    /// A client joins with its client id and the session it logged in with; a join that names no open
    /// session of that client is refused and the connection closed. Each message of a joined player
    /// (the name the player goes by and the text) goes to every joined client, the sender's too, with
    /// the sender's id; a muted player's (Settings.ChatMuted, as the login answer tells the client)
    /// goes to nobody.
    /// </summary>
    public class ChatServer
    {
        class Member
        {
            public uint ClientId;
            public NetworkStream Stream;
        }

        readonly Server _server;
        readonly List<Member> _members = new List<Member>();
        TcpListener _listener;

        public int Port { get; private set; }

        public ChatServer(Server server)
        {
            _server = server;
        }

        /// <summary>Listens on the port (0 takes a free one).</summary>
        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "ChatServer" }.Start();
        }

        public void Stop()
        {
            if (_listener == null)
                return;
            _listener.Stop();
            _listener = null;
            lock (_members)
            {
                foreach (Member member in _members)
                    member.Stream.Close();
                _members.Clear();
            }
        }

        void Accept()
        {
            TcpListener listener = _listener;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true, Name = "ChatClient" }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            Member member = null;
            try
            {
                NetworkStream stream = client.GetStream();
                ChatPacket join = ChatPacket.Read(stream);
                if (join == null || join.Type != PacketType.Join || !_server.HasSession(join.SessionId, join.ClientId))
                {
                    _server.Log("chat: join refused" + (join == null ? string.Empty : " (client " + join.ClientId + ")"));
                    return;
                }
                member = new Member { ClientId = join.ClientId, Stream = stream };
                lock (_members)
                    _members.Add(member);
                _server.Log("chat: " + member.ClientId + " joined");

                for (ChatPacket packet = ChatPacket.Read(stream); packet != null; packet = ChatPacket.Read(stream))
                    if (packet.Type == PacketType.Message)
                        Relay(member, packet);
            }
            catch (Exception e)
            {
                _server.Log("chat: " + (member == null ? "a client" : member.ClientId.ToString()) + " dropped: " + e.Message);
            }
            finally
            {
                if (member != null)
                    lock (_members)
                        _members.Remove(member);
                client.Close();
            }
        }

        void Relay(Member from, ChatPacket message)
        {
            if (_server.Settings.ChatMuted.Contains(from.ClientId))
            {
                _server.Log("chat: " + from.ClientId + " is muted, message dropped");
                return;
            }
            ChatPacket relayed = new ChatPacket { Type = PacketType.Message, ClientId = from.ClientId, ClientName = message.ClientName, Text = message.Text };
            lock (_members)
            {
                foreach (Member member in _members.ToArray())
                {
                    try
                    {
                        relayed.Write(member.Stream);
                    }
                    catch (Exception)
                    {
                        member.Stream.Close();
                        _members.Remove(member);
                    }
                }
                _server.Log("chat: " + from.ClientId + " (" + message.ClientName + "): " + message.Text + " -> " + _members.Count + " players");
            }
        }
    }
}
