/*
 * Runs ServiceManager requests against a LoopbackServer on a free port, reached through a copy of
 * the project's ServerLinks.txt whose BASE_URL and TIMEOUT lines are rewritten. Each test runs
 * inside UnityMain.Run and opens the server with StartServer in a using block, so it is stopped
 * and the links path is reset even when an assert fails. Coroutines are driven by stepping engine
 * frames with RunUntil until a flag or reply appears, because HTTP replies take wall-clock time.
 * Send and Run return the last value a routine yielded. A RecordingStore registered with
 * MKDispatcher shows which actions a call dispatched, and it is unregistered in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FluxUnity;
using PeldaNor;
using PeldaNorPlayer;
using PeldaNorServer;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Flux store that appends every dispatched action to seen, in arrival order; observer
        /// registration does nothing, since tests only read the list.
        /// </summary>
        class RecordingStore : IFluxStore
        {
            /// <summary>
            /// A new store is made per test, so the list holds only actions dispatched while that
            /// test had it registered; tests filter it with OfType or count it.
            /// </summary>
            public readonly List<IFluxAction> seen = new List<IFluxAction>();
            public int FluxStoreID { get { return 901; } }
            /// <summary>
            /// The same dispatcher the tests register this store with, so the store and its
            /// dispatcher agree.
            /// </summary>
            public IFluxDispatcher Dispatcher { get { return MKDispatcher.Instance; } }
            public void OnDispatch(IFluxAction action) { seen.Add(action); }
            public void RegisterObserver(IFluxStoreObserver o) { }
            public void UnregisterObserver(IFluxStoreObserver o) { }
        }

        /// <summary>The stand-in for one test; disposing it stops it and gives the app back its own links file.</summary>
        class TestServer : LoopbackServer, IDisposable
        {
            /// <summary>
            /// Passes the project's links file and data folder straight to LoopbackServer.
            /// </summary>
            public TestServer(string links, string data) : base(links, data) { }
            /// <summary>
            /// Stops the server before clearing the path; explicit implementation means disposal
            /// happens through the using block.
            /// </summary>
            void IDisposable.Dispose() { Stop(); Application.streamingAssetsPath = null; }
        }

        /// <summary>Starts the stand-in on a free port and points the app's links file (a copy) at it.</summary>
        static TestServer StartServer(string timeout = "10", string baseUrl = null)
        {
            // The project's own links file is only read; its lines are the template for the copy
            // written below.
            string links = Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", "ServerLinks.txt");
            var server = new TestServer(links, LoopbackServer.DefaultDataFolder(EngineHost.ProjectRoot));
            // Started before the copy is written, so server.BaseUrl, with its free port, is known
            // when the BASE_URL line is rewritten.
            server.Start();
            // The copy goes under persistentDataPath; CreateDirectory is harmless when the folder
            // already exists.
            string folder = Path.Combine(Application.persistentDataPath, "StreamingAssets");
            Directory.CreateDirectory(folder);
            // Lines starting "BASE_URL " get the override or the server's URL, lines starting
            // "TIMEOUT " get the timeout argument, and all others are copied as they are; for
            // example, the timeout test passes "0.3" and a silent listener's address.
            File.WriteAllLines(Path.Combine(folder, "ServerLinks.txt"), File.ReadAllLines(links).Select(l =>
                l.StartsWith("BASE_URL ") ? "BASE_URL " + (baseUrl ?? server.BaseUrl) : l.StartsWith("TIMEOUT ") ? "TIMEOUT " + timeout : l));
            // Set only after the file is fully written, so the app never reads a half-written
            // copy.
            Application.streamingAssetsPath = folder;
            return server;
        }

        /// <summary>Steps frames (real HTTP answers take wall-clock time) until done.</summary>
        static void RunUntil(Func<bool> done, int seconds = 10)
        {
            // The deadline is measured in wall-clock time rather than frames, because replies
            // arrive in real time whatever the frame count.
            var until = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                // Checked before each step, so a condition already true on entry returns at once
                // and a false one fails with "timed out" after the limit.
                Assert.True(DateTime.Now < until, "timed out");
                EngineHost.Step();
                // A short sleep between frames gives other threads time to run.
                Thread.Sleep(1);
            }
        }

        /// <summary>Runs a routine on ServiceManager to its end and gives its last yielded value.</summary>
        static object Run(IEnumerator routine)
        {
            // Every value the routine yields is kept; the last one becomes the result.
            var yielded = new List<object>();
            bool finished = false;
            // Started on ServiceManager.Instance through Record, so the flag is set only when the
            // inner routine finishes.
            ServiceManager.Instance.StartCoroutine(Record(routine, yielded, () => finished = true));
            // Allows up to 40 seconds, longer than RunUntil's default of 10.
            RunUntil(() => finished, 40);
            // Null if the routine yielded nothing.
            return yielded.LastOrDefault();
        }

        /// <summary>
        /// Steps the inner routine by hand rather than yielding it whole, so each Current is
        /// recorded and still passed on to the engine to wait on; end runs only after MoveNext
        /// returns false, so it is not called if the routine throws.
        /// </summary>
        static IEnumerator Record(IEnumerator routine, List<object> yielded, Action end)
        {
            while (routine.MoveNext()) { yielded.Add(routine.Current); yield return routine.Current; }
            end();
        }

        /// <summary>
        /// The cast relies on GetService yielding the request itself last, as the first test
        /// asserts with Assert.Same.
        /// </summary>
        static IServiceRequest Send(IServiceRequest request) { return (IServiceRequest)Run(ServiceManager.Instance.GetService(request)); }

        /// <summary>
        /// Fixed register JSON with the password passed through ServiceManager.ToMD5Hash and one
        /// child avatar "Leo"; the same arguments always give the same string, so the first test
        /// can compare it with what the server logged, and later tests check the country and child
        /// avatar the server kept from it.
        /// </summary>
        static string RegisterBody(string email, string password)
        {
            return "{\"pincode\": \"1234\",\"avatar\": {\"name\": \"Ana\" },\"password\": \"" + ServiceManager.ToMD5Hash(password) +
                "\",\"gender\": \"F\",\"terms_conds\": [],\"email\": \"" + email + "\",\"child_avatars\": [{\"name\": \"Leo\" }],\"country\": \"526151\",\"date_of_birth\": 500000000}";
        }

        [Fact]
        public void RequestReachesServerWithSessionTokenAndBodyAndReplyLandsInRequest()
        {
            UnityMain.Run(() =>
            {
                using (var server = StartServer())
                {
                    var register = new SvRegister("en-US", RegisterBody("ana@mail.example", "secret"));
                    // Send returns the very request object, now filled with the reply.
                    Assert.Same(register, Send(register));

                    Assert.Equal(200, register.ResponseCode);
                    Assert.Equal(ServiceState.DONE, register.ServiceState);
                    Assert.Contains("user_id", register.Body);
                    // The session was opened first: device registration, then session start with the device token.
                    Assert.StartsWith("DEVICE_REGISTER  {\"app_version\"", server.Received[0]);
                    Assert.StartsWith("SESSION_START device-", server.Received[1]);
                    // Received entries read as name, token and body joined by single spaces, as
                    // this line builds; the first entry has nothing between its two spaces, the
                    // second carries a device token, and the register call carries the session
                    // token ServiceManager holds afterward.
                    Assert.Equal("REGISTER " + ServiceManager.Instance.SessionToken + " " + RegisterBody("ana@mail.example", "secret"), server.Received[2]);
                }
            });
        }

        [Fact]
        public void RegisterThenLoginDispatchesTheUserAndAWrongPasswordIsRefused()
        {
            UnityMain.Run(() =>
            {
                // Registered before any call, so it sees every action the login attempts dispatch.
                var store = new RecordingStore();
                MKDispatcher.Instance.RegisterStore(store);
                try
                {
                    using (StartServer())
                    {
                        // The reply is kept so the new account's id can be matched with the
                        // dispatched user below.
                        var register = Send(new SvRegister("en-US", RegisterBody("ben@mail.example", "pass1")));

                        var login = new SvLogin("en-US", "ben@mail.example", ServiceManager.ToMD5Hash("wrong"));
                        // A raw login request with a wrong hash gets
                        // LoopbackServer.WrongCredentials as its code.
                        Assert.Equal(LoopbackServer.WrongCredentials, Send(login).ResponseCode);
                        // ServiceManager.Login yields false last for a refused login and, as the
                        // next line checks, dispatches no MKUserDoLogin.
                        Assert.Equal(false, Run(ServiceManager.Instance.Login("ben@mail.example", ServiceManager.ToMD5Hash("wrong"))));
                        Assert.Empty(store.seen.OfType<MKUserDoLogin>());

                        Assert.Equal(true, Run(ServiceManager.Instance.Login("ben@mail.example", ServiceManager.ToMD5Hash("pass1"))));
                        // Assert.Single: the successful login dispatches exactly one
                        // MKUserDoLogin.
                        var doLogin = Assert.Single(store.seen.OfType<MKUserDoLogin>());
                        Assert.Equal("ben@mail.example", doLogin.UserInfo.email);
                        // The register screen reads the new account's id as the first number of the reply.
                        Assert.Equal(System.Text.RegularExpressions.Regex.Match(register.Body, @"(\d+)").Value, doLogin.UserInfo.avatar_settings.id);
                        // The user keeps the MD5 hash, not the plain password.
                        Assert.Equal(ServiceManager.ToMD5Hash("pass1"), doLogin.UserInfo.password);
                        Assert.Equal(doLogin.UserInfo.token, ServiceManager.Instance.UserToken);
                        // The single child avatar is "Leo" from RegisterBody.
                        Assert.Equal("Leo", Assert.Single(doLogin.AvatarSettings.avatars_settings).name);
                    }
                }
                finally { MKDispatcher.Instance.UnregisterStore(store); }
            });
        }

        [Fact]
        public void SyncOfALoggedInUserFetchesInfoAvatarsNotificationsSettingsAndLists()
        {
            UnityMain.Run(() =>
            {
                using (StartServer())
                {
                    Send(new SvRegister("en-US", RegisterBody("cai@mail.example", "pw")));
                    Assert.Equal(true, Run(ServiceManager.Instance.Login("cai@mail.example", ServiceManager.ToMD5Hash("pw"))));

                    // Each callback stores its reply under its own key, so a count of 4 means all
                    // four answered, in whatever order.
                    var replies = new Dictionary<string, IServiceRequest>();
                    ServiceManager.Instance.GetUserInfoAsync("en-US", r => replies["info"] = r);
                    ServiceManager.Instance.GetUserAvatarsAsync("en-US", r => replies["avatars"] = r);
                    ServiceManager.Instance.GetUserNotificationsAsync("en-US", r => replies["notifications"] = r);
                    ServiceManager.Instance.GetChildSettingsAsync("en-US", r => replies["settings"] = r);
                    // The Async calls report through callbacks rather than a yielded value, so the
                    // wait is on the dictionary instead of Run.
                    RunUntil(() => replies.Count == 4);

                    Assert.All(replies.Values, r => Assert.Equal(200, r.ResponseCode));
                    // The country comes back as sent in RegisterBody; the notification flag and
                    // the value 10 come from the server's data, not from the register body.
                    Assert.Equal("526151", UserInfo.CreateFromJSON(replies["info"].Body).country);
                    Assert.Single(AvatarSettings.CreateFromJSON(replies["avatars"].Body).avatars_settings);
                    Assert.True(UserNotifications.CreateFromJSON(replies["notifications"].Body).mk_events);
                    Assert.Equal(10, UserParentalSettings.CreateFromJSON(replies["settings"].Body).physical_activity_repeat_time);

                    var countries = Send(new SvCountryList());
                    Assert.Equal(200, countries.ResponseCode);
                    Assert.Contains("\"countries\"", countries.Body);
                }
            });
        }

        [Fact]
        public void PasswordRecoveryEmailValidationTermsAndAbout()
        {
            UnityMain.Run(() =>
            {
                using (StartServer())
                {
                    // Before registering, the reply contains "false"; after it, "true": validation
                    // reports whether an account has the address.
                    Assert.Contains("false", Send(new SvEmailValidation("dan@mail.example")).Body);
                    Send(new SvRegister("en-US", RegisterBody("dan@mail.example", "pw")));
                    Assert.Contains("true", Send(new SvEmailValidation("dan@mail.example")).Body);

                    Assert.Equal(200, Send(new SvPasswordRecovery("en-US", "dan@mail.example")).ResponseCode);
                    // Recovery for an address with no account answers LoopbackServer.EmailNotValid
                    // instead of 200.
                    Assert.Equal(LoopbackServer.EmailNotValid, Send(new SvPasswordRecovery("en-US", "nobody@mail.example")).ResponseCode);

                    var terms = Send(new SvTerms("en-US", 526151));
                    // The test expects two accepted terms in the parsed reply.
                    Assert.Equal(2, Terms.CreateFromJSON(terms.Body, true).terms_conds.Count(t => t.accepted));
                    var about = Send(new SvAbout("en-US"));
                    Assert.Equal(200, about.ResponseCode);
                    Assert.Contains("PeldaNor", about.Body);
                }
            });
        }

        [Fact]
        public void ContentManagerVersionsParseIntoRemoteContent()
        {
            UnityMain.Run(() =>
            {
                using (StartServer())
                {
                    var request = Send(new SvGetContentManager());
                    Assert.Equal(200, request.ResponseCode);
                    var content = JsonUtility.FromJson<RemoteContent>(request.Body);
                    // The parsed content list has 18 entries.
                    Assert.Equal(18, content.RemoteContentList.Count);
                }
            });
        }

        [Fact]
        public void TimedOutRequestIsRetriedAsItAsksAndEndsTimedOut()
        {
            UnityMain.Run(() =>
            {
                // A listener that accepts connections and never answers.
                var silent = new TcpListener(IPAddress.Loopback, 0);
                // Port 0 lets the system pick a free port, read back from LocalEndpoint when the
                // links file is written.
                silent.Start();
                // Incremented by the accept thread and read by the test thread, hence Interlocked.
                int connections = 0;
                // Keeps each accepted client referenced until finally closes it, so connections
                // stay open without an answer.
                var held = new List<TcpClient>();
                // The loop ends when silent.Stop makes AcceptTcpClient throw, which is caught; as
                // a background thread it cannot keep the process alive.
                new Thread(() => { try { while (true) { held.Add(silent.AcceptTcpClient()); Interlocked.Increment(ref connections); } } catch (Exception) { } }) { IsBackground = true }.Start();
                try
                {
                    // A 0.3 timeout and the silent listener's address make every attempt time out
                    // quickly.
                    using (StartServer("0.3", "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port))
                    {
                        var qr = new SvValidateQR("en-US", "SUP1", 5, "526151");
                        // -2 is the code a request ends with after its last timeout.
                        Assert.Equal(-2, Send(qr).ResponseCode);
                        // Gives the accept thread time to count the last connection.
                        Thread.Sleep(200);
                        // One first attempt plus MaximumTimeoutRetries retries, each a new
                        // connection; with 2 retries the listener would count 3.
                        Assert.Equal(1 + qr.MaximumTimeoutRetries, connections);
                    }
                }
                finally { silent.Stop(); held.ForEach(c => c.Close()); }
            });
        }

        [Fact]
        public void MissingTokenUnknownAddressAndStoppedServerAreErrors()
        {
            UnityMain.Run(() =>
            {
                using (var server = StartServer())
                {
                    // No login has happened, so no user token is sent and the server answers 401.
                    Assert.Equal(401, Send(new SvGetUserInfo("en-US")).ResponseCode);

                    // Rewrites the ABOUT link in place; {0} is a format placeholder for the
                    // locale, and the path is one the server does not know.
                    ServiceManager.Instance.LinkList[APIEndpoint.ABOUT] = server.BaseUrl + "/api/nowhere?locale={0}";
                    Assert.Equal(404, Send(new SvAbout("en-US")).ResponseCode);

                    server.Stop();
                    // With the server stopped, the request fails with -3 instead of an HTTP code.
                    Assert.Equal(-3, Send(new SvCountryList()).ResponseCode);
                }
            });
        }

        [Fact]
        public void InternetCheckerFollowsWhetherTheServerAnswers()
        {
            UnityMain.Run(() =>
            {
                var store = new RecordingStore();
                MKDispatcher.Instance.RegisterStore(store);
                try
                {
                    using (var server = StartServer())
                    {
                        InternetChecker.Instance.Start();
                        // Waits until InternetChecker's polling reaches the server; the country
                        // code "US" comes from its reply.
                        RunUntil(() => InternetChecker.Instance.HasInternet);
                        Assert.Equal("US", InternetChecker.Instance.CountryCode);
                        // Exactly one action so far: the change to online.
                        Assert.IsType<MKInternetAvailabilityChanged>(Assert.Single(store.seen));

                        server.Stop();
                        // Up to 20 seconds for the checker to notice the stopped server.
                        RunUntil(() => !InternetChecker.Instance.HasInternet, 20);
                        // The second action is the change back to offline.
                        Assert.Equal(2, store.seen.Count);
                    }
                }
                finally { MKDispatcher.Instance.UnregisterStore(store); }
            });
        }
            [Fact]
        public void LoginAndSyncReachTheUserManagerStore()
        {
            UnityMain.Run(() =>
            {
                StartScenes.Register();
                using (StartServer())
                {
                    var store = UserManagerStore.Instance;
                    // Before login the store's current user is a guest.
                    Assert.True(store.CurrentUser.IsGuest);
                    Send(new SvRegister("en-US", RegisterBody("eva@mail.example", "pw")));
                    Assert.Equal(true, Run(ServiceManager.Instance.Login("eva@mail.example", ServiceManager.ToMD5Hash("pw"))));

                    // The login reached UserManagerStore: the user is no longer a guest, and the
                    // email and the child avatar "Leo" match RegisterBody.
                    Assert.False(store.CurrentUser.IsGuest);
                    Assert.Equal("eva@mail.example", store.CurrentUser.Email);
                    Assert.Equal("Leo", store.CurrentChild.Avatar.Name);

                    // Sync starts from a dispatched action, not a direct call, and the store
                    // reports its result through SyncResult.
                    MKDispatcher.Instance.Dispatch(new MK_USR_SYNC_DATA());
                    // Waits while SyncResult is Loading; any other value ends the wait.
                    RunUntil(() => store.SyncResult != Flux.SyncResult.Loading);
                    Assert.Equal(Flux.SyncResult.OK, store.SyncResult);
                    // Country and avatar list counts come from the server's data.
                    Assert.Equal(5, store.CountryList.Count);
                    Assert.Equal(7, store.AvatarList.Count);
                }
            });
        }

        [Fact]
        public void CatalogParsesIntoTheCatalog()
        {
            UnityMain.Run(() =>
            {
                using (StartServer())
                {
                    var request = Send(new SvGetCatalog(User.Default, 0));
                    Assert.Equal(200, request.ResponseCode);
                    var catalog = new Catalog(request.Body, User.Default.Locale);
                    // Expects the catalog's timestamp as served; the catalog is built with
                    // User.Default's locale.
                    Assert.Equal(1700000000, catalog.TimeStamp);
                    Assert.NotEmpty(catalog.CatalogItems);
                }
            });
        }

        [Fact]
        public void WithTheServerStoppedTheSyncFails()
        {
            UnityMain.Run(() =>
            {
                StartScenes.Register();
                using (var server = StartServer())
                {
                    var store = UserManagerStore.Instance;
                    Send(new SvRegister("en-US", RegisterBody("fay@mail.example", "pw")));
                    Assert.Equal(true, Run(ServiceManager.Instance.Login("fay@mail.example", ServiceManager.ToMD5Hash("pw"))));
                    // Stopped after login, so the user is logged in but every sync request fails.
                    server.Stop();
                    MKDispatcher.Instance.Dispatch(new MK_USR_SYNC_DATA());
                    RunUntil(() => store.SyncResult != Flux.SyncResult.Loading);
                    // A sync with no answering server ends Failed rather than staying Loading.
                    Assert.Equal(Flux.SyncResult.Failed, store.SyncResult);
                }
            });
        }
    }
}
