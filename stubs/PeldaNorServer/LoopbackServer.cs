// Stand-in for the app's web API server: an HttpListener on 127.0.0.1 answering the endpoints of 001_PeldaNor/StreamingAssets/ServerLinks.txt from the requests it gets and the data files beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace PeldaNorServer
{
    /// <summary>
    /// Keeps devices, sessions, users (registered by REGISTER, logged in by email and MD5 password),
    /// their children, settings, notifications, unlocked surprises and used QR codes (in a records file when it
    /// has one, LoopbackServer.Records.cs);
    /// serves the country, avatar, catalog, content, planet, surprise, terms and about replies from
    /// data/*.json, and the files of data/files. Replies carry {"result": ...}; an unknown address gets
    /// 404, a missing or wrong token 401.
    /// </summary>
    public partial class LoopbackServer : IDisposable
    {
        /// <summary>
        /// Status codes sent with error replies. Apart from 401 they are not standard HTTP codes,
        /// and DuplicateChild also answers a REGISTER for an email that already has an account.
        /// </summary>
        public const int WrongCredentials = 401;
        public const int EmailNotValid = 465;
        public const int DuplicateChild = 466;
        public const int QRAlreadyUsed = 480;
        public const int PhoneAlreadyRegistered = 483;

        /// <summary>
        /// One registered user, kept in m_Users under its email. User requests find the account by
        /// Token, which LOGIN sets and LOGOUT clears. Replies send clones of the JSON objects held
        /// here, never the objects themselves.
        /// </summary>
        class Account
        {
            public string Password;
            public string Token;
            public JsonObject Info;
            public JsonObject Notifications;
            public JsonObject ChildSettings;
            /// <summary>
            /// Each child is built by NewChild with an int "id" taken from m_NextId. HandleUser
            /// matches that id against the request's "child" argument.
            /// </summary>
            public readonly List<JsonObject> Children = new List<JsonObject>();
        }

        /// <summary>
        /// Requests are answered on thread-pool threads. Every Handle call and every SaveRecords
        /// runs under this lock, so the records below are read and changed by one request at a
        /// time.
        /// </summary>
        readonly object m_Lock = new object();
        /// <summary>
        /// Maps a URL path, without its query, to the endpoint name from the links file. A path
        /// missing here leaves the endpoint null, and Handle answers 404.
        /// </summary>
        readonly Dictionary<string, string> m_Routes = new Dictionary<string, string>();
        readonly string m_DataFolder;
        readonly Dictionary<string, Account> m_Users = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        readonly HashSet<string> m_Devices = new HashSet<string>();
        readonly HashSet<string> m_Sessions = new HashSet<string>();
        /// <summary>
        /// Maps a child id to the surprise ids unlocked for it, in the order they were unlocked.
        /// Guests use child -1. Unlocked creates entries on demand, and nothing here removes them,
        /// not even DELETE_AVATAR.
        /// </summary>
        readonly Dictionary<int, List<string>> m_Unlocked = new Dictionary<int, List<string>>();
        readonly HashSet<string> m_UsedQRCodes = new HashSet<string>();
        HttpListener m_Listener;
        /// <summary>
        /// A single counter supplies device tokens, session ids, user tokens, user ids and child
        /// ids, so no two of them share a number. For example, the first DEVICE_REGISTER gives
        /// "device-1000" and the SESSION_START after it gives "session-1001". LoadRecords replaces
        /// the starting value when a records file exists.
        /// </summary>
        int m_NextId = 1000;
        /// <summary>
        /// Used only for SMS codes. It is always called under m_Lock, which matters because Random
        /// is not thread-safe.
        /// </summary>
        readonly Random m_Random = new Random();

        /// <summary>Every request the server got, as "ENDPOINT token body" (tests read it).</summary>
        readonly List<string> receivedList = new List<string>();
        /// <summary>A copy of what has arrived so far (the listener adds on its own thread).</summary>
        public List<string> Received { get { lock (receivedList) return new List<string>(receivedList); } }

        /// <summary>
        /// Null until Start runs. After that, "{base}" in data files and replies is replaced with
        /// this address.
        /// </summary>
        public string BaseUrl { get; private set; }

        /// <summary>
        /// Reads the endpoint addresses from the app's links file; the data files lie in dataFolder; the records
        /// (accounts, children, ids, devices, sessions) are kept in recordsFile across starts (none: in memory only).
        /// </summary>
        public LoopbackServer(string linksFile, string dataFolder, string recordsFile = null)
        {
            m_DataFolder = dataFolder;
            // This must be set before LoadRecords, which does nothing when it is null. Loading in
            // the constructor fills m_NextId and the collections before any request can arrive.
            m_RecordsFile = recordsFile;
            LoadRecords();
            foreach (var raw in File.ReadAllLines(linksFile))
            {
                var line = raw.Trim();
                int space = line.IndexOf(' ');
                if (line.Length == 0 || line.StartsWith("#") || space < 0) continue;
                var value = line.Substring(space + 1).Trim();
                if (value.StartsWith("/")) m_Routes[value.Split('?')[0]] = line.Substring(0, space);
            }
        }

        /// <summary>
        /// What the player starts: the server on a free port, with the data files beside this stand-in, and
        /// a copy of the app's StreamingAssets (001_PeldaNor/StreamingAssets) in streamingFolder whose links
        /// file's BASE_URL points at it.
        /// </summary>
        public static LoopbackServer StartForApp(string projectRoot, string streamingFolder)
        {
            string assets = Path.Combine(projectRoot, "001_PeldaNor", "StreamingAssets");
            // The records file sits in the parent folder of streamingFolder, beside the copied
            // StreamingAssets rather than inside them.
            var server = new LoopbackServer(Path.Combine(assets, "ServerLinks.txt"), DefaultDataFolder(projectRoot),
                Path.Combine(Path.GetDirectoryName(Path.GetFullPath(streamingFolder)), "ServerRecords.json"));
            // The server is started before copying because BaseUrl, with its chosen port, is null
            // until Start runs, and the links rewrite below needs it.
            server.Start();
            foreach (var file in Directory.GetFiles(assets, "*", SearchOption.AllDirectories))
            {
                // Copies keep their paths relative to StreamingAssets, and files left by an
                // earlier run are overwritten.
                var copy = Path.Combine(streamingFolder, Path.GetRelativePath(assets, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy, true);
            }
            string links = Path.Combine(streamingFolder, "ServerLinks.txt");
            File.WriteAllLines(links, File.ReadAllLines(links).Select(l => l.StartsWith("BASE_URL ") ? "BASE_URL " + server.BaseUrl : l));
            return server;
        }

        /// <summary>The data files that ship beside this stand-in (stubs/PeldaNorServer/data).</summary>
        public static string DefaultDataFolder(string projectRoot) { return Path.Combine(projectRoot, "stubs", "PeldaNorServer", "data"); }

        /// <summary>Listens on 127.0.0.1 at the port (0: a free one) and answers on a background thread.</summary>
        public void Start(int port = 0)
        {
            if (port == 0)
            {
                // Binding a TcpListener to port 0 makes the operating system pick a free port.
                // That port is read and released so HttpListener can bind to it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port;
            m_Listener = new HttpListener();
            // HttpListener prefixes must end in "/". This one catches every path on the port.
            m_Listener.Prefixes.Add(BaseUrl + "/");
            m_Listener.Start();
            // The thread captures this listener rather than the field. Stop sets m_Listener to
            // null, and Close on this instance is what ends Serve's loop. As a background thread
            // it does not keep the process alive.
            var listener = m_Listener;
            new Thread(() => Serve(listener)) { IsBackground = true, Name = "PeldaNorServer" }.Start();
        }

        /// <summary>
        /// Close makes the blocked GetContext in Serve throw, which ends that thread. A second Stop
        /// call finds m_Listener null and does nothing.
        /// </summary>
        public void Stop()
        {
            if (m_Listener == null) return;
            try { m_Listener.Close(); } catch (ObjectDisposedException) { }
            m_Listener = null;
        }

        public void Dispose() { Stop(); }

        /// <summary>
        /// Accepts one request at a time and passes it to the thread pool, so a slow reply does not
        /// hold up the next accept. Any exception from GetContext, such as the one after Close,
        /// ends the loop.
        /// </summary>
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

        /// <summary>
        /// Reads the file or folder for /files/ paths, reads the body, resolves the route and runs
        /// Handle under the lock. Any exception becomes a 500 with {"error": message}. The second
        /// try drops failures while writing the response, such as a client that has already gone.
        /// </summary>
        void Answer(HttpListenerContext context)
        {
            int code;
            string reply;
            byte[] file = null;
            try
            {
                // The files the replies name (images, stories, content bundles) lie in data/files; a
                // folder there is a bundle, sent as the .zip archive of its files that AssetBundle reads.
                var local = Path.Combine(m_DataFolder, context.Request.Url.AbsolutePath.TrimStart('/'));
                // A /files/ path gives the file's bytes, a folder's zip, or null when neither
                // exists. When bytes are found they are sent with 200, whatever code Handle
                // returned. Handle gives 404 unless the path is also a route.
                if (context.Request.Url.AbsolutePath.StartsWith("/files/"))
                    file = File.Exists(local) ? File.ReadAllBytes(local) : Directory.Exists(local) ? Zip(local) : null;
                string body;
                // The body is read for every request, including GETs, where it is usually empty.
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                string endpoint;
                // A path without a route leaves endpoint null, so Handle answers 404 and the
                // logged line begins with a space.
                m_Routes.TryGetValue(context.Request.Url.AbsolutePath, out endpoint);
                // The token comes from the X-Reply-Token header. It is a device token for
                // SESSION_START, a session id for the session endpoints, and a user token for the
                // rest.
                var request = new Request
                {
                    Endpoint = endpoint,
                    Method = context.Request.HttpMethod,
                    Token = context.Request.Headers["X-Reply-Token"],
                    Body = body,
                    Query = context.Request.QueryString
                };
                // receivedList has its own lock because Received reads it without taking m_Lock.
                lock (m_Lock)
                {
                    lock (receivedList) receivedList.Add(endpoint + " " + request.Token + " " + body);
                    code = Handle(request, out reply);
                    // This fills "{base}" that reaches a reply other than through Data, such as
                    // the child images SetPicture stores.
                    reply = reply?.Replace("{base}", BaseUrl);
                    // Runs after every request, reads included. SaveRecords writes only when the
                    // JSON text differs from what was last loaded or saved.
                    SaveRecords();
                }
            }
            catch (Exception e)
            {
                // For example, a body that starts with "{" but is not valid JSON makes
                // JsonNode.Parse throw, and the client gets 500 with the parser's message.
                code = 500;
                reply = Error(e.Message);
            }

            try
            {
                // File bytes take priority over the JSON reply. A null reply is sent as an empty
                // body.
                var bytes = file ?? Encoding.UTF8.GetBytes(reply ?? "");
                context.Response.StatusCode = file != null ? 200 : code;
                // No kept-alive connections, so that a stopped server refuses the next request at once.
                context.Response.KeepAlive = false;
                context.Response.ContentType = file != null ? "application/octet-stream" : "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Entry names are relative to the folder and use "/" separators. For example,
        /// folder/a/b.txt becomes "a/b.txt". The archive is disposed before ToArray so its central
        /// directory is written. MemoryStream.ToArray still works after the archive closes the
        /// stream.
        /// </summary>
        static byte[] Zip(string folder)
        {
            var bytes = new MemoryStream();
            using (var zip = new ZipArchive(bytes, ZipArchiveMode.Create))
                foreach (var f in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    zip.CreateEntryFromFile(f, Path.GetRelativePath(folder, f).Replace('\\', '/'));
            return bytes.ToArray();
        }

        /// <summary>
        /// Wraps what Handle needs from one HTTP request.
        /// </summary>
        class Request
        {
            public string Endpoint, Method, Token, Body;
            public System.Collections.Specialized.NameValueCollection Query;
            /// <summary>
            /// A missing argument gives "" rather than null. int.TryParse then gives child id 0,
            /// and lookups by key find nothing.
            /// </summary>
            public string Arg(string name) { return Query[name] ?? ""; }
            // Some requests send no JSON at all (the avatar deletion's body is the text "nil").
            public JsonObject Json() { return string.IsNullOrWhiteSpace(Body) || !Body.TrimStart().StartsWith("{") ? new JsonObject() : (JsonNode.Parse(Body) as JsonObject ?? new JsonObject()); }
        }

        /// <summary>
        /// Nodes passed here become children of a new object. System.Text.Json throws if a node
        /// already has a parent, which is why stored objects are cloned before they are sent.
        /// </summary>
        static string Result(JsonNode result) { return new JsonObject { ["result"] = result }.ToJsonString(); }
        static string Error(string message) { return new JsonObject { ["error"] = message }.ToJsonString(); }

        /// <summary>A data file's reply; "{base}" in it stands for this server's address.</summary>
        string Data(string file) { return File.ReadAllText(Path.Combine(m_DataFolder, file)).Replace("{base}", BaseUrl); }

        /// <summary>
        /// Checks run in this order: open endpoints, SESSION_START with a device token, the two
        /// endpoints that take any token, the session endpoints, and then user endpoints by user
        /// token. The return value is the HTTP status, and reply holds the body.
        /// </summary>
        int Handle(Request r, out string reply)
        {
            reply = Error("unknown address");
            // The path had no route in the links file.
            if (r.Endpoint == null) return 404;

            switch (r.Endpoint)
            {
                // Open endpoints.
                case "DEVICE_REGISTER":
                    {
                        // The token is recorded so that SESSION_START accepts it later.
                        var token = "device-" + m_NextId++;
                        m_Devices.Add(token);
                        reply = Result(new JsonObject { ["device_token"] = token });
                        return 200;
                    }
                case "COUNTRY_LIST": reply = Data("countries.json"); return 200;
                case "AVATAR_LIST": reply = Data("avatars.json"); return 200;
                case "CATALOG": reply = Data("catalog.json"); return 200;
                case "GET_CONTENT_MANAGER": reply = Data("content_manager.json"); return 200;
                case "GET_PLANETCATALOG": reply = Data("planets.json"); return 200;
                case "GET_SURPRISERYCATALOG": reply = Data("surprises.json"); return 200;
                case "TERMS": reply = Data("terms.json"); return 200;
                case "SMSVALIDATION":
                    // The register screen reads the first number of the reply as the code the text message carried.
                    if (m_Users.ContainsKey(r.Arg("number"))) { reply = Error("phone already registered"); return PhoneAlreadyRegistered; }
                    // Random.Next excludes its upper bound, so the code is always four digits,
                    // 1000 to 9999.
                    reply = Result(new JsonObject { ["code"] = m_Random.Next(1000, 10000).ToString() });
                    return 200;
                // No token is checked here, so guests can unlock surprises for child -1.
                case "UNLOCK_SURPRISE": return UnlockSurprise(r, out reply);
                // The address look-up service's reply: the client's address under its own key.
                case "IP_LOOKUP": reply = new JsonObject { ["YourFuckingIPAddress"] = "127.0.0.1" }.ToJsonString(); return 200;
            }

            // The token must be one DEVICE_REGISTER issued, either in this run or from the records
            // file.
            if (r.Endpoint == "SESSION_START")
            {
                if (r.Token == null || !m_Devices.Contains(r.Token)) { reply = Error("unknown device"); return 401; }
                var session = "session-" + m_NextId++;
                m_Sessions.Add(session);
                reply = Result(new JsonObject { ["session_id"] = session, ["request_app_rate"] = "0" });
                return 200;
            }

            // Any non-empty token is accepted here. It is not checked against devices, sessions or
            // users.
            if (r.Endpoint == "GET_IP_ADDRESS" || r.Endpoint == "CHECK_DP_FOOTPRINT")
            {
                if (string.IsNullOrEmpty(r.Token)) { reply = Error("no token"); return 401; }
                // The footprint reply is read without the result wrapper; -1 means no code waits.
                reply = r.Endpoint == "GET_IP_ADDRESS"
                    ? Result(new JsonObject { ["ip_address"] = "127.0.0.1", ["country_code"] = Country })
                    : new JsonObject { ["qr_code"] = "-1" }.ToJsonString();
                return 200;
            }

            switch (r.Endpoint)
            {
                // These endpoints need a session id from SESSION_START, not a user token.
                case "LOGIN": case "REGISTER": case "ABOUT": case "PASSWORDRECOVERY": case "EMAILVALIDATION": case "REGISTER_PUSH":
                    if (r.Token == null || !m_Sessions.Contains(r.Token)) { reply = Error("no session"); return 401; }
                    return HandleSession(r, out reply);
            }

            // The Token != null check stops a request with no header from matching a logged-out
            // account, whose token is also null.
            var account = m_Users.Values.FirstOrDefault(a => a.Token != null && a.Token == r.Token);
            // A guest's QR scan comes without a user token, for child -1.
            if (account == null && r.Endpoint == "VALIDATE_QR" && r.Arg("child") == "-1") account = new Account();
            // The guest account is never added to m_Users, and its Info and settings stay null.
            // Only VALIDATE_QR reaches HandleUser with it, and that case does not read them.
            if (account == null) { reply = Error("not logged in"); return 401; }
            return HandleUser(r, account, out reply);
        }

        /// <summary>
        /// Answers the endpoints that need a session id. The body is parsed once, as an empty
        /// object when it is not JSON.
        /// </summary>
        int HandleSession(Request r, out string reply)
        {
            var json = r.Json();
            Account account;
            switch (r.Endpoint)
            {
                case "LOGIN":
                    {
                        // The email lookup ignores case, but the password must match the stored
                        // text exactly. Each login issues a new token, so the token from any
                        // earlier login stops matching.
                        var email = (string)json["username"] ?? "";
                        if (!m_Users.TryGetValue(email, out account) || account.Password != (string)json["password"])
                        {
                            reply = Error("wrong email or password");
                            return WrongCredentials;
                        }
                        account.Token = "user-" + m_NextId++;
                        reply = Result(UserInfo(account));
                        return 200;
                    }
                case "REGISTER":
                    {
                        var email = (string)json["email"] ?? "";
                        // Valid means it contains "@" or starts with "+". For example, "+3912345"
                        // is accepted and "abc" gets 465.
                        if (!email.Contains("@") && !email.StartsWith("+")) { reply = Error("email not valid"); return EmailNotValid; }
                        if (m_Users.ContainsKey(email)) { reply = Error("already registered"); return DuplicateChild; }
                        // The new account has no Token, so user endpoints answer 401 until a
                        // LOGIN.
                        int userId = m_NextId++;
                        account = new Account
                        {
                            Password = (string)json["password"],
                            Info = new JsonObject
                            {
                                ["id"] = userId, ["email"] = email, ["firstname"] = (string)json["avatar"]?["name"] ?? "",
                                ["lastname"] = "", ["gender"] = (string)json["gender"] ?? "", ["date_of_birth"] = (long?)json["date_of_birth"] ?? -1,
                                ["country"] = (string)json["country"] ?? "", ["pincode"] = (string)json["pincode"] ?? "", ["maxchildtime"] = 0, ["allowNotif"] = true
                            },
                            Notifications = new JsonObject { ["email_notification_enable"] = true, ["mk_promotions"] = true, ["mk_events"] = true, ["mk_educational_contents"] = true },
                            ChildSettings = new JsonObject
                            {
                                ["content_settings"] = new JsonObject { ["age_content_control_enabled"] = false },
                                ["time_settings"] = new JsonObject { ["hours_per_day"] = 0, ["time_range"] = false },
                                ["show_physical_activity"] = false, ["physical_activity_repeat_time"] = 10
                            }
                        };
                        // Each child sent at registration gets avatar "1", and its unlocked
                        // surprises are seeded under the child id just assigned.
                        foreach (var child in (json["child_avatars"] as JsonArray) ?? new JsonArray())
                        {
                            var created = NewChild((string)child?["name"] ?? "", "1");
                            account.Children.Add(created);
                            var unlocked = Unlocked((int)created["id"]);
                            foreach (var sup in (child?["unlocked_surprises"] as JsonArray) ?? new JsonArray()) unlocked.Add((string)sup?["id"]);
                        }
                        // The account is stored only after its children exist, so a failure while
                        // building them leaves no half-made user.
                        m_Users[email] = account;
                        reply = Result(new JsonObject { ["user_id"] = userId });
                        return 200;
                    }
                case "ABOUT": reply = Data("about.json"); return 200;
                case "PASSWORDRECOVERY":
                    // Only checks that the email has an account; nothing is sent anywhere.
                    if (!m_Users.ContainsKey((string)json["email"] ?? "")) { reply = Error("email not valid"); return EmailNotValid; }
                    reply = Result(new JsonObject { ["sent"] = true });
                    return 200;
                case "EMAILVALIDATION":
                    // The register screen goes on when the reply says the email is not taken ("false").
                    reply = Result(new JsonObject { ["exists"] = m_Users.ContainsKey(r.Arg("email")) });
                    return 200;
                // Handle sends only six endpoint names here, so this branch covers REGISTER_PUSH
                // alone.
                default: // REGISTER_PUSH
                    reply = Result(new JsonObject { ["registered"] = true });
                    return 200;
            }
        }

        /// <summary>
        /// The child is looked up only within this account. A missing or non-numeric "child" gives
        /// 0, which matches no child because ids come from m_NextId.
        /// </summary>
        int HandleUser(Request r, Account account, out string reply)
        {
            var json = r.Json();
            int childId;
            int.TryParse(r.Arg("child"), out childId);
            var child = account.Children.FirstOrDefault(c => (int)c["id"] == childId);
            switch (r.Endpoint)
            {
                // With the token cleared, later requests carrying it find no account and get 401.
                case "LOGOUT":
                    account.Token = null;
                    reply = Result(new JsonObject { ["logged_out"] = true });
                    return 200;
                case "USER_INFO": reply = Result(UserInfo(account)); return 200;
                case "USER_AVATAR": reply = Result(AvatarSettings(account)); return 200;
                case "USER_NOTIFICATION_SETTINGS": reply = Result(account.Notifications.DeepClone()); return 200;
                case "GET_CHILD_SETTINGS": reply = Result(account.ChildSettings.DeepClone()); return 200;
                case "UPDATE_SETTINGS":
                    // Every top-level key of the body replaces or adds the same key in Info. For
                    // example, {"firstname": "X"} changes only the first name, and USER_INFO shows
                    // it.
                    foreach (var pair in json) account.Info[pair.Key] = pair.Value?.DeepClone();
                    reply = Result(UserInfo(account));
                    return 200;
                case "UPDATE_NOTIFICATIONS":
                    // The "email" key is skipped. Every other value goes through AsBool, so 1,
                    // "1", true and "TRUE" store true and anything else stores false.
                    foreach (var pair in json) if (pair.Key != "email") account.Notifications[pair.Key] = AsBool(pair.Value);
                    reply = Result(account.Notifications.DeepClone());
                    return 200;
                case "SET_CHILD_SETTINGS":
                    // The app sends flags as 0/1; they are kept in the shape the settings reply has.
                    account.ChildSettings["content_settings"]["age_content_control_enabled"] = AsBool(json["content_settings"]?["age_content_control_enabled"]);
                    account.ChildSettings["time_settings"]["hours_per_day"] = (int?)json["time_settings"]?["hours_per_day"] ?? 0;
                    account.ChildSettings["time_settings"]["time_range"] = AsBool(json["time_settings"]?["time_range"]);
                    account.ChildSettings["show_physical_activity"] = AsBool(json["show_physical_activity"]);
                    // Missing values fall back to the same defaults REGISTER uses: 0 hours and a
                    // repeat time of 10.
                    account.ChildSettings["physical_activity_repeat_time"] = (int?)json["physical_activity_repeat_time"] ?? 10;
                    // Copying hours_per_day into maxchildtime lets USER_INFO report the same
                    // limit.
                    account.Info["maxchildtime"] = (int?)json["time_settings"]?["hours_per_day"] ?? 0;
                    reply = Result(account.ChildSettings.DeepClone());
                    return 200;
                case "CREATE_AVATAR":
                    {
                        var name = (string)json["name"] ?? "";
                        // Names are compared exactly and only within this account.
                        if (account.Children.Any(c => (string)c["name"] == name)) { reply = Error("duplicate child"); return DuplicateChild; }
                        var created = NewChild(name, (string)json["avatar_id"] ?? "1");
                        account.Children.Add(created);
                        // The id is sent as a number here, but AvatarSettings sends ids as
                        // strings.
                        reply = Result(new JsonObject { ["id"] = (int)created["id"] });
                        return 200;
                    }
                case "UPDATE_AVATAR":
                    // The child must belong to this account.
                    if (child == null) { reply = Error("unknown child"); return 404; }
                    if (json["name"] != null && account.Children.Any(c => c != child && (string)c["name"] == (string)json["name"])) { reply = Error("duplicate child"); return DuplicateChild; }
                    // The body's "id" is the avatar picture, not the child; the birthday is kept as the text the avatar settings carry.
                    foreach (var pair in json) if (pair.Key != "id") child[pair.Key] = pair.Key == "date_of_birth" ? JsonValue.Create(pair.Value?.ToString()) : pair.Value?.DeepClone();
                    // This runs after the key copy, so the picture's images replace any image keys
                    // the body carried.
                    if (json["id"] != null) SetPicture(child, json["id"].ToString());
                    reply = Result(child.DeepClone());
                    return 200;
                case "DELETE_AVATAR":
                    if (child == null) { reply = Error("unknown child"); return 404; }
                    // The child's unlocked surprises stay in m_Unlocked under the removed id.
                    account.Children.Remove(child);
                    reply = Result(new JsonObject { ["deleted"] = childId });
                    return 200;
                case "UNLOCKED_SURPRISES":
                    // An unknown child id gets an empty list, and an entry is created for it.
                    reply = Result(new JsonObject { ["unlockedSurprise"] = Strings(Unlocked(childId)) });
                    return 200;
                case "DAILY_SUP":
                    {
                        // The daily surprise is the first catalog surprise the child has not unlocked yet.
                        var catalog = JsonNode.Parse(Data("surprises.json"))["result"]["surprises_detail"] as JsonArray;
                        var unlocked = Unlocked(childId);
                        // When every surprise is unlocked, the first catalog entry is offered
                        // again.
                        var daily = catalog.FirstOrDefault(s => !unlocked.Contains(s["id"].ToString())) ?? catalog[0];
                        reply = Result(new JsonObject
                        {
                            ["lastUpdate"] = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds, ["id"] = daily["id"].ToString(),
                            ["title"] = (string)daily["title"], ["description"] = (string)daily["description"], ["image"] = (string)daily["image"], ["imageDetail"] = (string)daily["imageDetail"]
                        });
                        return 200;
                    }
                case "VALIDATE_QR":
                    {
                        // Used codes are tracked globally, across every account and guest.
                        var code = r.Arg("code");
                        // The used check comes first, so a spent code gets 480 even though
                        // qr_codes.json still lists it.
                        if (m_UsedQRCodes.Contains(code)) { reply = Error("code already used"); return QRAlreadyUsed; }
                        var codes = JsonNode.Parse(Data("qr_codes.json"))["result"];
                        // qr_codes.json maps each code to a content id. For example, {"result":
                        // {"ABC": 12}} makes "ABC" answer content_id 12.
                        var surprise = codes[code];
                        // An unknown code is not marked as used.
                        if (surprise == null) { reply = Error("unknown code"); return 404; }
                        m_UsedQRCodes.Add(code);
                        reply = Result(new JsonObject { ["content_id"] = (int)surprise });
                        return 200;
                    }
            }
            reply = Error("unknown address");
            return 404;
        }

        /// <summary>Unlocks a surprise for the child (guests send child -1) and answers the child's unlocked list.</summary>
        int UnlockSurprise(Request r, out string reply)
        {
            int childId;
            int.TryParse(r.Arg("child"), out childId);
            // The list returned is the stored one, so the Add below changes the records directly.
            var unlocked = Unlocked(childId);
            var surprise = r.Arg("surprise");
            // A surprise that is already unlocked is not added twice, and the reply still returns
            // the whole list.
            if (!unlocked.Contains(surprise)) unlocked.Add(surprise);
            reply = Result(new JsonObject { ["unlockedSurprise"] = Strings(unlocked) });
            return 200;
        }

        /// <summary>
        /// Gets or creates a child's list. Callers modify the returned list in place.
        /// </summary>
        List<string> Unlocked(int childId)
        {
            List<string> list;
            if (!m_Unlocked.TryGetValue(childId, out list)) m_Unlocked[childId] = list = new List<string>();
            return list;
        }

        static JsonArray Strings(IEnumerable<string> values) { var array = new JsonArray(); foreach (var v in values) array.Add(v); return array; }

        /// <summary>
        /// Reads 0/1 flags and JSON booleans alike. A JSON string's ToString gives its text without
        /// quotes, so 1, "1", true and "True" are true, while 0, 2, "yes" and null are false.
        /// </summary>
        static bool AsBool(JsonNode node)
        {
            if (node == null) return false;
            var value = node.ToString();
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds a child with a fresh id and empty images. If avatarId matches no entry in
        /// avatars.json, SetPicture does nothing and the images stay "".
        /// </summary>
        JsonObject NewChild(string name, string avatarId)
        {
            var child = new JsonObject
            {
                ["id"] = m_NextId++, ["name"] = name, ["image"] = "", ["one_eye_image"] = "", ["eye_closed_image"] = "", ["image_diary"] = "",
                ["gender"] = "", ["date_of_birth"] = "", ["skin"] = avatarId, ["type"] = avatarId, ["avatar_locked"] = false,
                ["use_generics_settings"] = true, ["isKinderino"] = false, ["stars"] = 0,
                ["unlocked_drawings"] = new JsonArray(), ["unlocked_avatars"] = new JsonArray()
            };
            SetPicture(child, avatarId);
            return child;
        }

        /// <summary>
        /// The child's avatar picture: its id, and its images from data/avatars.json (the portrait is the entry's
        /// thumb; the closed-eye and wink images are the next two numbers, as the app names them), kept with
        /// "{base}" for the server's address, which every reply fills in.
        /// </summary>
        void SetPicture(JsonObject child, string avatarId)
        {
            // avatars.json is read directly rather than through Data, so the "{base}" placeholder
            // stays in the stored images. Ids are compared as text, so a number 3 and a string "3"
            // both match "3".
            var avatar = (JsonNode.Parse(File.ReadAllText(Path.Combine(m_DataFolder, "avatars.json")))["result"]["avatars"] as JsonArray).FirstOrDefault(a => a["avatar_id"].ToString() == avatarId);
            if (avatar == null) return;
            child["skin"] = avatarId;
            child["type"] = avatarId;
            var portrait = (string)avatar["thumb"];
            // For example, a thumb of "{base}/files/av/a10.png" gives number "10". That yields
            // eye_closed_image "a11.png" and one_eye_image "a12.png" in the same folder.
            var number = System.Text.RegularExpressions.Regex.Match(portrait, @"(\d+)\.png").Groups[1].Value;
            child["image"] = portrait;
            child["eye_closed_image"] = portrait.Replace(number + ".png", (int.Parse(number) + 1) + ".png");
            child["one_eye_image"] = portrait.Replace(number + ".png", (int.Parse(number) + 2) + ".png");
        }

        /// <summary>
        /// Works on a clone, so the token and counts added here never enter the stored Info. The
        /// token is null for a logged-out account.
        /// </summary>
        static JsonObject UserInfo(Account account)
        {
            var info = (JsonObject)account.Info.DeepClone();
            info["token"] = account.Token;
            info["childs_number"] = account.Children.Count;
            // The app takes the account's own id from its avatar settings.
            info["avatar_settings"] = new JsonObject
            {
                ["id"] = info["id"].ToString(), ["name"] = (string)info["firstname"], ["image"] = "",
                ["one_eye_image"] = "", ["eye_closed_image"] = "", ["image_diary"] = ""
            };
            return info;
        }

        /// <summary>
        /// Ids become strings only in the copies. The stored ids stay ints, because HandleUser
        /// reads them with an (int) cast.
        /// </summary>
        static JsonObject AvatarSettings(Account account)
        {
            var children = new JsonArray();
            foreach (var child in account.Children)
            {
                var item = (JsonObject)child.DeepClone();
                item["id"] = child["id"].ToString();
                children.Add(item);
            }
            return new JsonObject { ["avatars_settings"] = children };
        }
    }
}
