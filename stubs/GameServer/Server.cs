// Stand-in for the game's server. This is not the game's real server: it answers the calls that the
// client's service proxies make, on 127.0.0.1, from the few players it keeps, so that the client's
// own code runs. It has no billing (no purchase is ever answered as paid) and no licence.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;

namespace GameServer
{
    /// <summary>
    /// The web server of the stand-in. A call is a POST to /Service/Method whose body holds the
    /// arguments (each a 4-byte length and its Spark bytes; the x-DL header says where they end),
    /// then the client's session id, client id, protocol version and data bundle version. The answer
    /// is the Spark bytes of the result, its code in x-SRC, the server's version in x-SV and, for a
    /// call made in a session, the session hash of the body in x-DI. Under /cdn/ it is also the
    /// bundle host: the game data bundle, the images players uploaded and the content's images;
    /// under /analytics/ it keeps the analytics events the client sends.
    /// </summary>
    public class Server : IDisposable
    {
        public delegate Reply Handler(Call call);

        class Method
        {
            public Handler handler;
            public bool needsSession;
        }

        readonly Settings _settings;
        readonly Dictionary<string, Method> _methods = new Dictionary<string, Method>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        readonly Dictionary<string, byte[]> _images = new Dictionary<string, byte[]>();
        readonly object _lock = new object();
        HttpListener _listener;
        Thread _thread;
        ChatServer _chat;
        byte[] _dataBundle;

        public State State { get; private set; }
        public Settings Settings { get { return _settings; } }
        public int Port { get; private set; }

        /// <summary>The address the client is given for this server ("host:port", as RemoteWebServerConfig takes it).</summary>
        public string Address { get { return "127.0.0.1:" + Port; } }

        /// <summary>
        /// The chat server's address that logins are given: the chat setting, or else the chat stand-in's
        /// own on this machine.
        /// </summary>
        public string ChatAddress
        {
            get { return !string.IsNullOrEmpty(_settings.ChatAddress) || _chat == null ? _settings.ChatAddress : "127.0.0.1:" + _chat.Port; }
        }

        /// <summary>The bundle host's address; the client swaps its last folder for "data_bundles" or "images".</summary>
        public string CdnAddress { get { return "http://" + Address + "/cdn/bundles/"; } }

        /// <summary>Each call as it is answered ("AuthService/Reg -> OK"), for the console.</summary>
        public Action<string> Log = Console.WriteLine;

        public Server(Settings settings)
        {
            _settings = settings;
            State = State.Load(settings.StateFile);
            Services.Register(this);
        }

        public void Add(string name, Handler handler, bool needsSession = true)
        {
            _methods[name] = new Method { handler = handler, needsSession = needsSession };
        }

        /// <summary>Sets what a content call answers (for example "RemoteDataService/GetRemoteData").</summary>
        public void SetDocument(string name, int revision, byte[] bytes)
        {
            lock (_lock)
            {
                State.Documents[name] = new Document { Revision = revision, Bytes = bytes };
                Save();
            }
        }

        public void Start()
        {
            _dataBundle = PackDataBundle(_settings.DataFolder);
            int port = _settings.Port;
            if (port == 0)
            {
                System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
            _thread.Start();
            _chat = new ChatServer(this);
            _chat.Start(_settings.ChatPort);
            Log("Game server stand-in on http://" + Address + "/ (version " + _settings.ServerVersion + ", data bundle "
                + (_dataBundle == null ? "none" : "v" + _settings.DataBundleVersion + " from " + Path.GetFullPath(_settings.DataFolder)) + "), chat on " + ChatAddress);
        }

        public void Stop()
        {
            if (_listener == null)
                return;
            _listener.Close();
            _listener = null;
            _chat.Stop();
        }

        public void Dispose()
        {
            Stop();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    // An answer the server's stop cuts off goes to no one.
                    try { Answer(context); }
                    catch (ObjectDisposedException) when (_listener == null) { }
                });
            }
        }

        void Answer(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath.Trim('/');
                if (path.StartsWith("cdn/", StringComparison.OrdinalIgnoreCase))
                    AnswerCdn(context, path.Substring(4));
                else if (path.StartsWith("analytics/", StringComparison.OrdinalIgnoreCase))
                    KeepAnalytics(context, path.Substring(10));
                else
                    AnswerCall(context, path);
            }
            catch (Exception e)
            {
                Log("Error: " + e);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }

        void AnswerCall(HttpListenerContext context, string name)
        {
            byte[] body;
            using (MemoryStream copy = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(copy);
                body = copy.ToArray();
            }
            Method method;
            int paramLength;
            if (!_methods.TryGetValue(name, out method) || !int.TryParse(context.Request.Headers["x-DL"], out paramLength)
                || paramLength < 0 || paramLength > body.Length)
            {
                context.Response.StatusCode = 404;
                Log(name + " -> not a call of this server");
                return;
            }

            Call call = new Call(this, body, paramLength, context.Request.RemoteEndPoint);
            Reply reply;
            Session session = null;
            lock (_lock)
            {
                reply = Check(call, method, context.Request.Headers["x-DI"], out session);
                if (reply == null)
                {
                    call.Session = session;
                    call.Player = session != null ? State.Find(session.ClientId) : State.Find(call.ClientId);
                    reply = method.handler(call);
                    if (call.Player != null)
                        call.Player.LastSeen = Services.Now();
                    Save();
                }
            }

            byte[] answer = reply.Body ?? new byte[0];
            context.Response.StatusCode = 200;
            context.Response.Headers["x-SRC"] = ((int)reply.Code).ToString();
            context.Response.Headers["x-SV"] = _settings.ServerVersion;
            context.Response.Headers["x-DI"] = session == null ? string.Empty
                : Convert.ToBase64String(new Integrity.Hash { Key = session.Key }.calculateHash(answer));
            context.Response.ContentLength64 = answer.Length;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            Log(name + " -> " + reply.Code + reply.Note);
        }

        /// <summary>
        /// The checks every call passes before its method: the protocol version, then for a call made in
        /// a session the session, the client it belongs to, the body's hash and the data bundle version.
        /// Null when the call may go on.
        /// </summary>
        Reply Check(Call call, Method method, string bodyHash, out Session session)
        {
            session = null;
            if (call.Version != _settings.ServerVersion)
                return Reply.Status(IsNewer(call.Version, _settings.ServerVersion) ? SharedConsts.ServerResponseCodes.LowerVersion : SharedConsts.ServerResponseCodes.VersionMismatch);
            if (!method.needsSession)
                return null;

            if (!_sessions.TryGetValue(call.SessionId ?? string.Empty, out session) || session.ClientId != call.ClientId)
            {
                session = null;
                return Reply.Status(SharedConsts.ServerResponseCodes.InvalidSessionId);
            }
            byte[] hash = new Integrity.Hash { Key = session.Key }.calculateHash(call.Body, call.Body.Length);
            if (string.IsNullOrEmpty(bodyHash) || !Integrity.cmpHash(Convert.FromBase64String(bodyHash), hash))
                return Reply.Status(SharedConsts.ServerResponseCodes.DataCorruption);
            if (_dataBundle != null && call.DataBundleVersion != _settings.DataBundleVersion)
                return Reply.Status(call.DataBundleVersion < _settings.DataBundleVersion ? SharedConsts.ServerResponseCodes.DataBundleVersionMistmatch : SharedConsts.ServerResponseCodes.DataBundleLowerVersion);
            return null;
        }

        static bool IsNewer(string a, string b)
        {
            Version va, vb;
            if (Version.TryParse(a.Contains(".") ? a : a + ".0", out va) && Version.TryParse(b.Contains(".") ? b : b + ".0", out vb))
                return va > vb;
            return string.CompareOrdinal(a, b) > 0;
        }

        public Session OpenSession(uint clientId)
        {
            Session session = new Session { Id = Guid.NewGuid().ToString("N"), ClientId = clientId, Key = Services.RandomBytes(32) };
            _sessions[session.Id] = session;
            return session;
        }

        /// <summary>Whether the session is open and belongs to the client.</summary>
        public bool HasSession(string sessionId, uint clientId)
        {
            Session session;
            lock (_lock)
                return _sessions.TryGetValue(sessionId ?? string.Empty, out session) && session.ClientId == clientId;
        }

        public void Save()
        {
            State.Save(_settings.StateFile);
        }

        /// <summary>Keeps an uploaded image and gives the address it is served at.</summary>
        public string KeepImage(byte[] image)
        {
            string name = Guid.NewGuid().ToString("N") + ".png";
            _images[name] = image;
            return "http://" + Address + "/cdn/images/" + name;
        }

        /// <summary>The analytics events the client sent (API key/message type, then the query), in order.</summary>
        public readonly List<string> AnalyticsEvents = new List<string>();

        /// <summary>
        /// The analytics service's stand-in, under /analytics/: it keeps each event the client sends
        /// (KEY/TYPE/?query) and answers that it has it.
        /// </summary>
        void KeepAnalytics(HttpListenerContext context, string path)
        {
            string analyticsEvent = path + context.Request.Url.Query;
            lock (_lock)
                AnalyticsEvents.Add(analyticsEvent);
            context.Response.StatusCode = 200;
            // The event's name (n) on the console beside its type.
            string name = context.Request.QueryString["n"];
            Log("analytics/" + path + (name != null ? " " + name : ""));
        }

        /// <summary>
        /// The bundle host: /cdn/data_bundles/VERSION/PLATFORM/NAME is the data bundle of that
        /// version, /cdn/images/NAME an uploaded image or an image of the content (ContentImages).
        /// </summary>
        void AnswerCdn(HttpListenerContext context, string path)
        {
            string[] parts = path.Split('/');
            byte[] file = null;
            if (parts.Length == 4 && parts[0] == "data_bundles" && parts[1] == _settings.DataBundleVersion.ToString())
                file = _dataBundle;
            else if (parts.Length == 2 && parts[0] == "images")
                lock (_lock)
                    _images.TryGetValue(parts[1], out file);
            if (file == null && parts.Length == 2 && parts[0] == "images")
                file = ContentImages.Find(_settings.ContentFolder, parts[1]);

            if (file == null)
            {
                context.Response.StatusCode = 404;
                Log("cdn/" + path + " -> not found");
                return;
            }
            context.Response.StatusCode = 200;
            context.Response.ContentLength64 = file.Length;
            context.Response.OutputStream.Write(file, 0, file.Length);
            Log("cdn/" + path + " -> " + file.Length + " bytes");
        }

        /// <summary>The data folder as the engine reads a bundle: a zip of its files, by their paths in it.</summary>
        static byte[] PackDataBundle(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return null;
            using (MemoryStream stream = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                    foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                        zip.CreateEntryFromFile(file, Path.GetRelativePath(folder, file).Replace('\\', '/'));
                return stream.ToArray();
            }
        }
    }

    public class Session
    {
        public string Id;
        public uint ClientId;
        public byte[] Key;
    }

    /// <summary>A call as the client's RemoteWebService sends it: the arguments, read in order, then what it appends.</summary>
    public class Call
    {
        readonly BinaryReader _args;

        public Server Server { get; private set; }
        public byte[] Body { get; private set; }
        public string SessionId { get; private set; }
        public uint ClientId { get; private set; }
        public string Version { get; private set; }
        public int DataBundleVersion { get; private set; }
        public IPEndPoint From { get; private set; }

        public Session Session { get; set; }
        /// <summary>The player of the session, or of the client id for a call made without one; null if unknown.</summary>
        public Player Player { get; set; }

        public Call(Server server, byte[] body, int paramLength, IPEndPoint from)
        {
            Server = server;
            Body = body;
            From = from;
            _args = new BinaryReader(new MemoryStream(body, 0, paramLength, false));
            BinaryReader rest = new BinaryReader(new MemoryStream(body, paramLength, body.Length - paramLength, false));
            SessionId = rest.ReadString();
            ClientId = rest.ReadUInt32();
            Version = rest.ReadString();
            DataBundleVersion = rest.ReadInt32();
        }

        /// <summary>The next argument: its 4-byte length, then its Spark bytes.</summary>
        public T Arg<T>()
        {
            int length = _args.ReadInt32();
            return Spark.Deserialize<T>(_args.ReadBytes(length));
        }

        /// <summary>The next argument's Spark bytes, unread.</summary>
        public byte[] RawArg()
        {
            return _args.ReadBytes(_args.ReadInt32());
        }
    }

    public class Reply
    {
        public SharedConsts.ServerResponseCodes Code;
        public byte[] Body;
        /// <summary>What the call's line on the console adds after the code (a commit's stats).</summary>
        public string Note = "";

        public static Reply Ok<T>(T value)
        {
            return new Reply { Code = SharedConsts.ServerResponseCodes.OK, Body = Spark.Serialize(value) };
        }

        public static Reply Ok()
        {
            return new Reply { Code = SharedConsts.ServerResponseCodes.OK };
        }

        public static Reply Status(SharedConsts.ServerResponseCodes code)
        {
            return new Reply { Code = code };
        }

        /// <summary>Bytes that are already Spark bytes of the answer (a stored blob or document).</summary>
        public static Reply Raw(byte[] bytes)
        {
            return new Reply { Code = SharedConsts.ServerResponseCodes.OK, Body = bytes };
        }
    }
}
