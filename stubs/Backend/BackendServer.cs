// Stand-in for the game's REST server: real HTTP on 127.0.0.1 (System.Net.HttpListener). It answers the
// client's calls (ClientCalls.cs) and the match server's calls (ServerCalls.cs) from the user states that it
// keeps in memory (Users.cs) and the game config of Resources/config/game.json (GameData.cs).
//
//   BackendServer.Start(int port = 0) → its URL ("http://127.0.0.1:<port>", no trailing slash). The port:
//       the one given; else the setting BACKEND_PORT (environment variable); else DefaultPort, or a free
//       port chosen at start when DefaultPort is taken. Each start begins with no users.
//   BackendServer.Url   the URL while it runs, else null.
//   BackendServer.Stop()
//   BackendServer.Ban(long userId, DateTime till)   an operator's ban of a user (its bannedTill, UTC): until then
//       the user's client calls answer the inner error 402; false if there is no such user.
//
// The client finds it through its own settings: GAME_API_URL (the whole URL), or Environment.Local with
// BACKEND_PORT (default DefaultPort). Every call is a POST of a request container; an unknown path is
// answered 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Backend
{
    public static class BackendServer
    {
        public const string PortSetting = "BACKEND_PORT";
        public const int DefaultPort = 8380;

        private static readonly object _sync = new object();
        private static HttpListener _listener;
        private static BackendService _service;

        public static string Url { get; private set; }

        public static string Start(int port = 0)
        {
            lock (_sync)
            {
                if (_listener != null)
                    return Url;
                var service = new BackendService(GameData.Load());
                var setting = Environment.GetEnvironmentVariable(PortSetting);
                if (port <= 0 && !string.IsNullOrEmpty(setting))
                    port = int.Parse(setting.Trim());
                HttpListener listener;
                if (port > 0)
                {
                    listener = Listen(port);
                }
                else
                {
                    try
                    {
                        port = DefaultPort;
                        listener = Listen(port);
                    }
                    catch (HttpListenerException)
                    {
                        port = FreePort();
                        listener = Listen(port);
                    }
                }
                _listener = listener;
                _service = service;
                Url = "http://127.0.0.1:" + port;
                _ = Serve(listener, service);
                return Url;
            }
        }

        public static void Stop()
        {
            lock (_sync)
            {
                if (_listener == null)
                    return;
                _listener.Close();
                _listener = null;
                _service = null;
                Url = null;
            }
        }

        public static bool Ban(long userId, DateTime till)
        {
            lock (_sync)
            {
                return _service != null && _service.Ban(userId, till);
            }
        }

        private static HttpListener Listen(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            try
            {
                listener.Start();
            }
            catch (HttpListenerException)
            {
                listener.Close();
                throw;
            }
            return listener;
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static async Task Serve(HttpListener listener, BackendService service)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context, service));
            }
        }

        private static void Answer(HttpListenerContext context, BackendService service)
        {
            var response = context.Response;
            try
            {
                byte[] body;
                using (var buffer = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(buffer);
                    body = buffer.ToArray();
                }
                var reply = service.Call(context.Request.Url.AbsolutePath, body);
                response.StatusCode = reply.Status;
                response.ContentType = reply.ContentType;
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Backend: " + context.Request.Url.AbsolutePath + ": " + e);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }
    }

    /// <summary>What a path answers: the HTTP status, the body and its content type.</summary>
    internal sealed class Reply
    {
        public const string ProtoContentType = "application/x-protobuf";

        public int Status = 200;
        public string ContentType = ProtoContentType;
        public byte[] Body = new byte[0];
    }

    /// <summary>The paths and the state behind them; one call at a time.</summary>
    internal sealed partial class BackendService
    {
        private readonly GameData _data;
        private readonly Users _users;
        private readonly Dictionary<string, Func<byte[], Reply>> _paths = new Dictionary<string, Func<byte[], Reply>>(StringComparer.OrdinalIgnoreCase);

        public BackendService(GameData data)
        {
            _data = data;
            _users = new Users(data);
            AddClientCalls();
            AddServerCalls();
        }

        public bool Ban(long userId, DateTime till)
        {
            lock (this)
            {
                var user = _users.ById(userId);
                if (user != null)
                    user.BannedTill = till;
                return user != null;
            }
        }

        public Reply Call(string path, byte[] body)
        {
            Func<byte[], Reply> answer;
            if (!_paths.TryGetValue(path.TrimEnd('/'), out answer))
                return new Reply { Status = 404 };
            lock (this)
            {
                return answer(body);
            }
        }
    }
}
