using System;
using System.IO;
using System.Linq;
using System.Threading;
using FluxUnity;
using PeldaNor;
using PeldaNorPlayer;
using PeldaNorServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using UserManagerRenderState = Flux.UserManagerRenderState;
using SectionStatus = Flux.SectionStatus;
using SyncResult = Flux.SyncResult;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// The account jobs: the user-manager content opened from the hub against the loopback server,
    /// driven through its screens' handlers and UserManagerStore.
    /// </summary>
    public class AccountTests
    {
        static UserManagerStore Store { get { return UserManagerStore.Instance; } }

        /// <summary>Starts the server on a free port and points a copy of the links file at it.</summary>
        static LoopbackServer StartServer()
        {
            string links = Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", "ServerLinks.txt");
            var server = new LoopbackServer(links, LoopbackServer.DefaultDataFolder(EngineHost.ProjectRoot));
            server.Start();
            string folder = Path.Combine(Application.persistentDataPath, "StreamingAssets");
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "ServerLinks.txt"), File.ReadAllLines(links).Select(l => l.StartsWith("BASE_URL ") ? "BASE_URL " + server.BaseUrl : l));
            Application.streamingAssetsPath = folder;
            return server;
        }

        /// <summary>Steps frames (the server answers in wall-clock time) until done.</summary>
        static void RunUntil(Func<bool> done, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.Now < until, "timed out in " + SceneManager.GetActiveScene().name + " after " + string.Join(",", ActionLog.Dispatched.Skip(Math.Max(0, ActionLog.Dispatched.Count - 15))));
                EngineHost.Step();
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Runs the app's start to the hub, as the player does; the server comes up once the hub is
        /// open (a start that finds it at once fetches the catalog before the content manager has
        /// its database).
        /// </summary>
        static void StartApp(LoopbackServer server)
        {
            int port = new Uri(server.BaseUrl).Port;
            server.Stop();
            StartScenes.Register();
            DBManager.Instance.AddSetting("AcceptedARWarning", true);
            DBManager.Instance.AddSetting("number_of_sessions", 1);
            SceneManager.LoadScene(MKConstants.BootstrapSceneName);
            RunUntil(() => SceneManager.GetActiveScene().name == StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning);
            server.Start(port);
        }

        /// <summary>Opens the user manager from the hub and waits for the screen the sync leads to.</summary>
        static T OpenUserManager<T>(UserManagerRenderState state) where T : Object
        {
            ContentManager.OpenUserSettings();
            RunUntil(() => SceneManager.GetActiveScene().name == MKConstants.UserManagerScene && Store.RenderState == state && !AppNavigationStore.Instance.IsTransitioning);
            return Object.FindObjectOfType<T>();
        }

        static void Register(string email, string password)
        {
            var request = new SvRegister("en-US", "{\"pincode\": \"1234\",\"avatar\": {\"name\": \"Ana\" },\"password\": \"" + ServiceManager.ToMD5Hash(password) +
                "\",\"gender\": \"F\",\"terms_conds\": [],\"email\": \"" + email + "\",\"child_avatars\": [{\"name\": \"Leo\" }],\"country\": \"526151\",\"date_of_birth\": 500000000}");
            bool done = false;
            ServiceManager.Instance.StartCoroutine(Send(request, () => done = true));
            RunUntil(() => done);
            Assert.Equal(200, request.ResponseCode);
        }

        static System.Collections.IEnumerator Send(IServiceRequest request, Action end)
        {
            yield return ServiceManager.Instance.GetService(request);
            end();
        }

        static void Login(string email, string password)
        {
            var login = OpenUserManager<LoginRenderer>(UserManagerRenderState.Login);
            login.EmailInput.text = email;
            login.PasswordInput.text = password;
            login.Login();
            RunUntil(() => !Store.CurrentUser.IsGuest);
        }

        static void CloseAll()
        {
            // Scene stores stay registered after the engine reset destroys them.
            for (int id = 0; id <= ActionLog.StoreID; id++)
            {
                var store = MKDispatcher.Instance.GetStore(id);
                if (store is MonoBehaviour || store is ActionLog)
                    MKDispatcher.Instance.UnregisterStore(store);
            }
        }

        static void Run(Action<LoopbackServer> body)
        {
            UnityMain.Run(() =>
            {
                try
                {
                    using (var server = StartServer())
                    {
                        StartApp(server);
                        body(server);
                    }
                }
                finally { CloseAll(); }
            });
        }

        [Fact]
        public void LoginRemembersTheUserAndChildForTheNextStart()
        {
            Run(server =>
            {
                Register("ana@mail.example", "secret1");
                Login("ana@mail.example", "secret1");

                Assert.Equal("ana@mail.example", Store.CurrentUser.Email);
                Assert.Equal("Leo", Store.CurrentChild.Avatar.Name);
                Assert.Equal("ana@mail.example", DBManager.Instance.GetSetting("LastUser", ""));

                // The next start: a new store reads what the database kept.
                MKDispatcher.Instance.UnregisterStore(Store);
                Object.DestroyImmediate(Store.gameObject);
                Assert.False(Store.CurrentUser.IsGuest);
                Assert.Equal("ana@mail.example", Store.CurrentUser.Email);
                Assert.Equal("Leo", Store.CurrentChild.Avatar.Name);
            });
        }
    }
}
