// Stand-in for the EmojiMusic music server and the app's unlock/log service: an HttpListener on 127.0.0.1 answering the endpoints of EmojiMusic's Macros from the requests it gets and the data files beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace EmojiMusicServer
{
    /// <summary>
    /// Logs in the accounts of data/accounts.json (tokens checked on every music request), serves the
    /// playlists of a territory, their tracks, track downloads and the silent audio file, takes play
    /// logs, unlock codes (data/codes.json: 490 unknown, 491 used, 492 too many wrong tries) and keeps
    /// each user's unlocked playlists. "{SERVER}" in the data files is replaced by this server's address.
    /// </summary>
    public partial class MusicServer : IDisposable
    {
        public const int CodeInvalid = 490;
        public const int CodeUsed = 491;
        public const int TooManyAttempts = 492;

        readonly object m_Lock = new object();
        readonly string m_DataFolder;
        readonly JsonObject m_Accounts;
        readonly JsonObject m_Codes;
        readonly HashSet<string> m_Tokens = new HashSet<string>();
        readonly HashSet<string> m_RefreshTokens = new HashSet<string>();
        readonly HashSet<string> m_UsedCodes = new HashSet<string>();
        readonly Dictionary<string, int> m_WrongTries = new Dictionary<string, int>();
        readonly Dictionary<int, Dictionary<int, long>> m_Unlocked = new Dictionary<int, Dictionary<int, long>>();
        HttpListener m_Listener;
        int m_Next = 1;

        /// <summary>Every request as "METHOD path" (tests read it).</summary>
        readonly List<string> receivedList = new List<string>();
        /// <summary>A copy of what has arrived so far (the listener adds on its own thread).</summary>
        public List<string> Received { get { lock (receivedList) return new List<string>(receivedList); } }
        /// <summary>The play log bodies received, music server's and internal.</summary>
        readonly List<string> logsList = new List<string>();
        /// <summary>A copy of what has arrived so far (the listener adds on its own thread).</summary>
        public List<string> Logs { get { lock (logsList) return new List<string>(logsList); } }

        public string BaseUrl { get; private set; }

        public MusicServer(string dataFolder)
        {
            m_DataFolder = dataFolder;
            m_Accounts = (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "accounts.json")));
            m_Codes = (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "codes.json")));
        }

        /// <summary>The data files beside this stand-in (stubs/EmojiMusicServer/data).</summary>
        public static string DefaultDataFolder(string projectRoot) { return Path.Combine(projectRoot, "stubs", "EmojiMusicServer", "data"); }

        /// <summary>The URL and URL_INTERNAL lines of the content's setting file for a server at baseUrl.</summary>
        public static string[] SettingLines(string baseUrl) { return new[] { "URL " + baseUrl, "URL_INTERNAL " + baseUrl + "/internal" }; }

        /// <summary>
        /// What the player starts: the server on a free port, and in streamingFolder a copy of the app's
        /// StreamingAssets/EmojiMusicServer.txt whose URL lines point at it.
        /// </summary>
        public static MusicServer StartForApp(string projectRoot, string streamingFolder)
        {
            string settings = Path.Combine(projectRoot, "001_PeldaNor", "StreamingAssets", "EmojiMusicServer.txt");
            var server = new MusicServer(DefaultDataFolder(projectRoot));
            server.Start();
            var lines = SettingLines(server.BaseUrl);
            Directory.CreateDirectory(streamingFolder);
            File.WriteAllLines(Path.Combine(streamingFolder, "EmojiMusicServer.txt"),
                File.ReadAllLines(settings).Select(l => l.StartsWith("URL ") ? lines[0] : l.StartsWith("URL_INTERNAL ") ? lines[1] : l));
            return server;
        }

        /// <summary>Listens on 127.0.0.1 at the port (0: a free one) and answers on a background thread.</summary>
        public void Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port;
            m_Listener = new HttpListener();
            m_Listener.Prefixes.Add(BaseUrl + "/");
            m_Listener.Start();
            var listener = m_Listener;
            new Thread(() => Serve(listener)) { IsBackground = true, Name = "EmojiMusicServer" }.Start();
        }

        public void Stop()
        {
            if (m_Listener == null) return;
            try { m_Listener.Close(); } catch (ObjectDisposedException) { }
            m_Listener = null;
        }

        public void Dispose() { Stop(); }

        void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        class Reply
        {
            public int Code = 200;
            public byte[] Body;
            public string Type = "application/json";
            public Reply(int code, string json) { Code = code; Body = Encoding.UTF8.GetBytes(json); }
            public Reply(byte[] bytes, string type) { Body = bytes; Type = type; }
        }

        void Answer(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                lock (m_Lock)
                {
                    lock (receivedList) receivedList.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                    reply = Handle(context.Request, body);
                }
            }
            catch (Exception e) { reply = Error(500, e.Message); }

            try
            {
                context.Response.StatusCode = reply.Code;
                context.Response.ContentType = reply.Type;
                context.Response.ContentLength64 = reply.Body.Length;
                context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                context.Response.Close();
            }
            catch (Exception) { }
        }

        static Reply Error(int code, string message) { return new Reply(code, new JsonObject { ["error"] = message }.ToJsonString()); }
        static Reply Json(JsonNode node) { return new Reply(200, node.ToJsonString()); }
        static JsonObject Result(JsonNode result) { return new JsonObject { ["result"] = result }; }
        JsonNode Data(string file) { return JsonNode.Parse(File.ReadAllText(Path.Combine(m_DataFolder, file)).Replace("{SERVER}", BaseUrl)); }
        static JsonObject Body(string body) { return string.IsNullOrWhiteSpace(body) ? new JsonObject() : (JsonNode.Parse(body) as JsonObject ?? new JsonObject()); }

        Reply Handle(HttpListenerRequest request, string body)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            string method = request.HttpMethod;
            Match m;

            if (path.StartsWith("/internal/"))
            {
                if (request.Headers["X-Reply-Token"] != (string)m_Accounts["reply_token"]) return Error(401, "not authorised");
                return HandleInternal(method, path.Substring("/internal".Length), Body(body));
            }
            // Art and audio addresses are the ones the replies hand out: open to a plain GET. An audio
            // address streams the track to a signed-in player; a plain GET (the offline download) gets the
            // track as the app keeps it offline: encrypted (data/silence.track, made by the app's AesEncryptor).
            if (path.StartsWith("/images/")) return new Reply(File.ReadAllBytes(Path.Combine(m_DataFolder, "cover.png")), "image/png");
            if (method == "GET" && path.StartsWith("/audio/"))
            {
                string bearer = request.Headers["authorization"] ?? "";
                bool stream = bearer.StartsWith("Bearer ") && m_Tokens.Contains(bearer.Substring(7));
                return new Reply(File.ReadAllBytes(Path.Combine(m_DataFolder, stream ? "silence.wav" : "silence.track")), "audio/mpeg");
            }
            if (request.Headers["api-key"] != (string)m_Accounts["api_key"]) return Error(403, "invalid_api_key");

            if (method == "POST" && path == "/auth/login")
            {
                var args = Body(body);
                bool known = m_Accounts["users"].AsArray().Any(u => (string)u["username"] == (string)args["_username"] && (string)u["password"] == (string)args["_password"]);
                if (!known) return Error(401, "invalid_credentials");
                string token = "token-" + m_Next++, refresh = "refresh-" + m_Next++;
                m_Tokens.Add(token);
                m_RefreshTokens.Add(refresh);
                return Json(Result(new JsonObject { ["token"] = token, ["refresh_token"] = refresh }));
            }
            if (method == "POST" && path == "/auth/refresh")
            {
                string refresh = body.StartsWith("refresh_token=") ? Uri.UnescapeDataString(body.Substring("refresh_token=".Length)) : "";
                if (!m_RefreshTokens.Contains(refresh)) return Error(401, "invalid_grant");
                string token = "token-" + m_Next++;
                m_Tokens.Add(token);
                return Json(new JsonObject { ["token"] = token });
            }
            if (method == "GET" && (m = Regex.Match(path, "^/([^/]+)/([^/]+)/playlists$")).Success)
            {
                var hits = new JsonArray(Data("playlists.json").AsArray()
                    .Where(h => string.Equals((string)h["playlist"]["territory"], m.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                    .Select(h => h.DeepClone()).ToArray());
                return Json(Result(new JsonObject { ["list"] = new JsonObject { ["count"] = hits.Count, ["hits"] = hits } }));
            }

            // Everything below needs a live access token.
            string auth = request.Headers["authorization"] ?? "";
            if (!auth.StartsWith("Bearer ") || !m_Tokens.Contains(auth.Substring(7))) return Error(401, "expired_token");

            if (method == "GET" && (m = Regex.Match(path, "^/([^/]+)/([^/]+)/playlists/([^/]+)/tracks$")).Success)
            {
                var hit = Data("playlists.json").AsArray().FirstOrDefault(h => (string)h["_id"] == m.Groups[3].Value);
                var tracks = Data("tracks.json")[m.Groups[3].Value];
                if (hit == null || tracks == null) return Error(404, "playlist not found");
                var playlist = new JsonObject { ["id"] = hit["playlist"]["id"].DeepClone(), ["title"] = hit["playlist"]["title"].DeepClone(), ["tracks"] = tracks.DeepClone() };
                return Json(Result(new JsonObject { ["item"] = new JsonObject { ["playlist"] = playlist } }));
            }
            if (method == "GET" && (m = Regex.Match(path, "^/([^/]+)/([^/]+)/playlists/([^/]+)/tracks/([^/]+)$")).Success)
            {
                var tracks = Data("tracks.json")[m.Groups[3].Value];
                var track = tracks == null ? null : tracks.AsArray().FirstOrDefault(t => (string)t["sevenDigitalTrackIdentifier"] == m.Groups[4].Value);
                if (track == null) return Error(404, "track not found");
                return Json(Result(new JsonObject { ["track"] = track.DeepClone() }));
            }
            if (method == "POST" && Regex.IsMatch(path, "^/([^/]+)/([^/]+)/logs$"))
            {
                lock (logsList) logsList.Add(body);
                return Json(Result(new JsonArray("OK")));
            }
            return Error(404, "unknown address");
        }

        Reply HandleInternal(string method, string path, JsonObject args)
        {
            Match m;
            if (method == "GET" && (m = Regex.Match(path, "^/users/([^/]+)/playlists$")).Success)
                return Json(UserPlaylists(int.Parse(m.Groups[1].Value)));
            if (method == "POST" && path == "/users/playlists")
            {
                int user = (int)args["user_id"];
                Unlock(user, (int)args["playlist_id"], (long)args["timestamp"]);
                return Json(UserPlaylists(user));
            }
            if (method == "POST" && path == "/unlock")
            {
                string code = ((string)args["qr_code"] ?? "").ToUpperInvariant();
                string device = (string)args["device_id"] ?? "";
                int tries;
                m_WrongTries.TryGetValue(device, out tries);
                if (tries >= (int)m_Codes["max_attempts"]) return Error(TooManyAttempts, "too many attempts");
                if (m_UsedCodes.Contains(code)) return Error(CodeUsed, "code already used");
                var playlist = m_Codes["codes"][code];
                if (playlist == null)
                {
                    m_WrongTries[device] = tries + 1;
                    return Error(CodeInvalid, "invalid code");
                }
                m_UsedCodes.Add(code);
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                int user = args["user_id"] == null ? -1 : (int)args["user_id"];
                if (user > 0) Unlock(user, (int)playlist, now);
                return Json(new JsonObject { ["playlist_id"] = (int)playlist, ["timestamp"] = now });
            }
            if (method == "GET" && (m = Regex.Match(path, "^/qrcode/([^/]+)/([^/]+)$")).Success)
            {
                var playlist = m_Codes["qr_codes"][m.Groups[1].Value.ToUpperInvariant()];
                if (playlist == null) return Error(CodeInvalid, "invalid code");
                return Json(new JsonObject { ["playlist_id"] = (int)playlist });
            }
            if (method == "POST" && path == "/logs")
            {
                lock (logsList) logsList.Add(args.ToJsonString());
                return Json(new JsonObject { ["result"] = "OK" });
            }
            return Error(404, "unknown address");
        }

        /// <summary>Keeps the later unlock time of a user's playlist.</summary>
        void Unlock(int user, int playlist, long timestamp)
        {
            Dictionary<int, long> lists;
            if (!m_Unlocked.TryGetValue(user, out lists)) m_Unlocked[user] = lists = new Dictionary<int, long>();
            long old;
            if (!lists.TryGetValue(playlist, out old) || old < timestamp) lists[playlist] = timestamp;
        }

        JsonObject UserPlaylists(int user)
        {
            Dictionary<int, long> lists;
            m_Unlocked.TryGetValue(user, out lists);
            var items = (lists ?? new Dictionary<int, long>()).Select(p => (JsonNode)new JsonObject { ["playlist_id"] = p.Key, ["timestamp"] = p.Value });
            return new JsonObject { ["unlocked_playlists"] = new JsonArray(items.ToArray()) };
        }
    }
}
