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

        static void Register(string email, string password, string children = "{\"name\": \"Leo\" }")
        {
            var request = new SvRegister("en-US", "{\"pincode\": \"1234\",\"avatar\": {\"name\": \"Ana\" },\"password\": \"" + ServiceManager.ToMD5Hash(password) +
                "\",\"gender\": \"F\",\"terms_conds\": [],\"email\": \"" + email + "\",\"child_avatars\": [" + children + "],\"country\": \"526151\",\"date_of_birth\": 500000000}");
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

        /// <summary>Waits for the message box and taps its OK button; gives the message it showed.</summary>
        static string PressOk()
        {
            RunUntil(() => StartScenes.ShownMessageBox() != null);
            var box = StartScenes.ShownMessageBox();
            string message = box.TextMessage.text;
            StartScenes.PressOk(box);
            RunUntil(() => StartScenes.ShownMessageBox() == null);
            return message;
        }
        static string Text(string key) { return MKLanguageManager.Instance.GetTextValue(key); }

        /// <summary>Logs in and opens the user manager again on the children's list.</summary>
        static AvatarListRenderer LoggedIn(string email, params string[] children)
        {
            Register(email, "secret1", string.Join(",", children.Select(c => "{\"name\": \"" + c + "\" }")));
            Login(email, "secret1");
            RunUntil(() => SceneManager.GetActiveScene().name == StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning);
            return OpenUserManager<AvatarListRenderer>(UserManagerRenderState.AvatarList);
        }

        /// <summary>The list's cell of the child, once the list has drawn its cells.</summary>
        static AvatarCell Cell(string name)
        {
            EngineHost.Run(3);
            AvatarCell cell = null;
            RunUntil(() => (cell = Object.FindObjectsOfType<AvatarCell>().FirstOrDefault(c => c.isActiveAndEnabled && c.Child != null && c.Child.Avatar.Name == name)) != null);
            return cell;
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

        /// <summary>
        /// Runs the body on a started app; the app goes back to the hub at the end, as the
        /// navigation store lives on to the next test.
        /// </summary>
        static void Run(Action<LoopbackServer> body)
        {
            UnityMain.Run(() =>
            {
                try
                {
                    using (var server = StartServer())
                    {
                        StartApp(server);
                        try { body(server); }
                        finally
                        {
                            RunUntil(() => !AppNavigationStore.Instance.IsTransitioning);
                            if (SceneManager.GetActiveScene().name != StartScenes.HubScene)
                            {
                                if (StartScenes.ShownMessageBox() != null)
                                    MessageBox.Instance.Cancel();
                                ContentManager.CloseExternalContent();
                                RunUntil(() => SceneManager.GetActiveScene().name == StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning);
                            }
                        }
                    }
                }
                finally { CloseAll(); }
            });
        }

        [Fact]
        public void LoginAndLogoutAreRememberedForTheNextStart()
        {
            Run(server =>
            {
                Register("ana@mail.test", "secret1");
                Login("ana@mail.test", "secret1");

                Assert.Equal("ana@mail.test", Store.CurrentUser.Email);
                Assert.Equal("Leo", Store.CurrentChild.Avatar.Name);
                Assert.Equal("ana@mail.test", DBManager.Instance.GetSetting("LastUser", ""));

                // The next start: a new store reads what the database kept.
                MKDispatcher.Instance.UnregisterStore(Store);
                Object.DestroyImmediate(Store.gameObject);
                Assert.False(Store.CurrentUser.IsGuest);
                Assert.Equal("ana@mail.test", Store.CurrentUser.Email);
                Assert.Equal("Leo", Store.CurrentChild.Avatar.Name);

                // Logging out from the menu bar: the guest is back, and stays after the next start.
                RunUntil(() => !AppNavigationStore.Instance.IsTransitioning);
                OpenUserManager<MenubarRenderer>(UserManagerRenderState.AvatarList).Logout();
                PressOk();
                RunUntil(() => Store.CurrentUser.IsGuest && SceneManager.GetActiveScene().name == StartScenes.HubScene);
                Assert.Contains(server.Received, r => r.StartsWith("LOGOUT"));
                MKDispatcher.Instance.UnregisterStore(Store);
                Object.DestroyImmediate(Store.gameObject);
                Assert.True(Store.CurrentUser.IsGuest);
            });
        }
        [Fact]
        public void AWrongPasswordLeavesTheGuest()
        {
            Run(server =>
            {
                Register("bo@mail.test", "secret1");
                var login = OpenUserManager<LoginRenderer>(UserManagerRenderState.Login);
                login.EmailInput.text = "bo@mail.test";
                login.PasswordInput.text = "wrong1";
                int logins = ActionLog.Dispatched.Count(a => a == "MKUserDoLogin");
                login.Login();
                RunUntil(() => server.Received.Any(r => r.StartsWith("LOGIN")));
                EngineHost.Run(30);

                Assert.True(Store.CurrentUser.IsGuest);
                Assert.Equal(UserManagerRenderState.Login, Store.RenderState);
                Assert.Equal(logins, ActionLog.Dispatched.Count(a => a == "MKUserDoLogin"));
            });
        }

        [Fact]
        public void RegisterWizardChecksTheFieldsThenTheNewAccountLogsIn()
        {
            Run(server =>
            {
                OpenUserManager<LoginRenderer>(UserManagerRenderState.Login).Register();
                RunUntil(() => Store.RenderState == UserManagerRenderState.Register);
                var register = Object.FindObjectOfType<RegisterRenderer>();
                var input = register.InputPanel;
                Assert.True(input.isActiveAndEnabled);

                // A malformed email is refused before anything is sent.
                input.LoginInput.text = "eve-at-mail";
                input.PasswordInput.text = "pass12";
                input.Continue();
                Assert.Equal(Text("REGISTRATION_USER_INFO_EMAIL_FORMALLY_INVALID"), PressOk());
                Assert.DoesNotContain(server.Received, r => r.StartsWith("EMAILVALIDATION"));

                input.LoginInput.text = "eve@mail.test";
                input.Continue();
                RunUntil(() => register.TermsPanel.isActiveAndEnabled);
                EngineHost.Run(2);
                var terms = register.TermsPanel.GetComponentsInChildren<TermsItem>();
                Assert.NotEmpty(terms);
                Assert.False(register.TermsPanel.RegisterButton.interactable);
                foreach (var term in terms)
                    term.AcceptToggle.isOn = true;
                Assert.True(register.TermsPanel.RegisterButton.interactable);

                register.TermsPanel.Register();
                RunUntil(() => register.RegistrationSuccessPanel.isActiveAndEnabled);
                Assert.Contains(server.Received, r => r.StartsWith("REGISTER ") && r.Contains("\"email\": \"eve@mail.test\""));

                register.RegistrationSuccessPanel.Login();
                RunUntil(() => !Store.CurrentUser.IsGuest);
                Assert.Equal("eve@mail.test", Store.CurrentUser.Email);
                // The new account's only child still has the default name: its editor opens, with
                // no way to cancel.
                RunUntil(() => Store.RenderState == UserManagerRenderState.AvatarEdit);
                Assert.False(Store.AvatarEditCanCancel);
            });
        }

        [Fact]
        public void AddEditAndDeleteAChild()
        {
            Run(server =>
            {
                var list = LoggedIn("cy@mail.test", "Leo");

                list.AddChild();
                RunUntil(() => Store.RenderState == UserManagerRenderState.AvatarEdit && Store.AvatarList != null);
                var edit = Object.FindObjectOfType<AvatarEditRenderer>();
                RunUntil(() => edit.AvatarScroller.SelectedAvatarInfo != null);
                edit.NameField.text = "Mia";
                edit.ApplyChanges();
                Assert.Equal(Text("CREATED_AVATAR_MESSAGE"), PressOk());
                Assert.Equal(UserManagerRenderState.AvatarList, Store.RenderState);
                var mia = Store.CurrentUser.Children.Values.Single(c => c.Avatar.Name == "Mia");

                Cell("Mia").OnClick();
                RunUntil(() => Store.RenderState == UserManagerRenderState.AvatarEdit && Store.ChildEdit == mia);
                RunUntil(() => edit.AvatarScroller.SelectedAvatarInfo != null);
                edit.NameField.text = "Maya";
                edit.ApplyChanges();
                RunUntil(() => Store.RenderState == UserManagerRenderState.AvatarList);
                Assert.Equal("Maya", mia.Avatar.Name);
                Assert.Contains(server.Received, r => r.StartsWith("UPDATE_AVATAR") && r.Contains("Maya"));

                // Deleting asks for the parent's password; a wrong one deletes nothing.
                list.ToggleDeleteMode();
                Cell("Maya").OnClick();
                var box = StartScenes.ShownMessageBox();
                box.PasswordField.text = "wrong1";
                StartScenes.PressOk(box);
                Assert.Equal(Text("SETTINGS_PERSONAL_ACCOUNT_MESSAGE_WRONG_PASSWORD"), box.ConfirmationErrorText.text);
                Assert.True(box.Active);
                Assert.DoesNotContain(server.Received, r => r.StartsWith("DELETE_AVATAR"));
                MessageBox.Instance.Cancel();

                // What the cell dispatches once the server confirms the deletion (its reply comes
                // within the frame here, while the confirmation box still shows, and its message
                // would be dropped).
                MKDispatcher.Instance.Dispatch(new MK_USR_DEL_AVATAR { Child = mia });
                Assert.Equal(new[] { "Leo" }, Store.CurrentUser.Children.Values.Select(c => c.Avatar.Name));
                Assert.Equal(new[] { "Leo" }, DBManager.Instance.GetUser("cy@mail.test").Children.Values.Select(c => c.Avatar.Name));
            });
        }

        [Fact]
        public void TheActiveChildIsSetAndKept()
        {
            Run(server =>
            {
                LoggedIn("di@mail.test", "Leo", "Zoe");
                var zoe = Store.CurrentUser.Children.Values.Single(c => c.Avatar.Name == "Zoe");

                MKDispatcher.Instance.Dispatch(new MK_USR_SET_ACTIVE_CHILD { ChildID = zoe.ChildID });

                Assert.Same(zoe, Store.CurrentChild);
                Assert.Equal(zoe.ChildID.ToString(), DBManager.Instance.GetSetting("LastChild", ""));
                Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => MKDispatcher.Instance.Dispatch(new MK_USR_SET_ACTIVE_CHILD { ChildID = 999 }));
            });
        }

        [Fact]
        public void UnsavedSettingsAskBeforeLeavingAndAreSaved()
        {
            Run(server =>
            {
                LoggedIn("ed@mail.test", "Leo");
                var menubar = Object.FindObjectOfType<MenubarRenderer>();
                menubar.ShowSettings();
                Assert.Equal(UserManagerRenderState.Settings, Store.RenderState);
                var settings = Object.FindObjectOfType<SettingsRenderer>();
                settings.NameField.text = "Edna";
                Assert.Equal(SectionStatus.Changed, Store.SectionStatus);
                settings.SetGender();
                MessageBox.Instance.GenderControl.MaleButton.isOn = true;
                PressOk();
                settings.SetStorage();
                MessageBox.Instance.SliderControl.Slider.value = 300;
                PressOk();
                Assert.Equal("300MB", settings.StorageField.text);

                menubar.ShowAvatarList();
                Assert.Equal(SectionStatus.Confirmation, Store.SectionStatus);
                Assert.Equal(Text("SETTINGS_SAVE_CHANGE"), PressOk());
                RunUntil(() => Store.RenderState == UserManagerRenderState.AvatarList);

                Assert.Equal(SectionStatus.OK, Store.SectionStatus);
                Assert.Equal("Edna", Store.CurrentUser.FirstName);
                Assert.Equal("Edna", DBManager.Instance.GetUser("ed@mail.test").FirstName);
                Assert.Contains(server.Received, r => r.StartsWith("UPDATE_SETTINGS") && r.Contains("\"firstname\": \"Edna\"") && r.Contains("\"gender\": \"M\""));
                Assert.Equal("M", Store.CurrentUser.Gender);
                Assert.Equal(300, PeldaNor.Cache.CacheManager.Instance.GetStorage());
                Assert.Contains(server.Received, r => r.StartsWith("UPDATE_NOTIFICATIONS"));

                // The locale changes the language of the screens.
                MKDispatcher.Instance.Dispatch(new MK_USR_UPD_LOCALE { Locale = new Locale("es", "ES") });
                Assert.Equal("es-ES", Store.CurrentUser.Locale.ToString());
                Assert.Equal("¿Quieres guardar los cambios?", Text("SETTINGS_SAVE_CHANGE"));
            });
        }

        [Fact]
        public void ChildPlayTimeIsSavedBeforeLeaving()
        {
            Run(server =>
            {
                LoggedIn("fay@mail.test", "Leo");
                var menubar = Object.FindObjectOfType<MenubarRenderer>();
                menubar.ShowChildSettings();
                Assert.Equal(UserManagerRenderState.ChildSettings, Store.RenderState);
                var childSettings = Object.FindObjectOfType<ChildSettingsRenderer>();
                childSettings.Slider.value = 90;
                Assert.Equal("1h 30m", childSettings.TimeField.text);

                menubar.ShowAbout();
                Assert.Equal(Text("SETTINGS_SAVE_CHANGE"), PressOk());
                RunUntil(() => Store.RenderState == UserManagerRenderState.About);

                Assert.Equal(90, Store.CurrentUser.MaxChildTime);
                Assert.Equal(90, DBManager.Instance.GetUser("fay@mail.test").MaxChildTime);
                Assert.Contains(server.Received, r => r.StartsWith("SET_CHILD_SETTINGS") && r.Contains("\"hours_per_day\":90"));
            });
        }

        [Fact]
        public void SyncFailsOfflineAndTheRetrySyncsOnceTheServerAnswers()
        {
            Run(server =>
            {
                LoggedIn("gus@mail.test", "Leo");
                int port = new Uri(server.BaseUrl).Port;

                server.Stop();
                MKDispatcher.Instance.Dispatch(new MK_USR_SYNC_DATA());
                RunUntil(() => Store.SyncResult == SyncResult.Failed);
                Assert.Equal(UserManagerRenderState.Synch, Store.RenderState);

                // The sync screen offers a retry.
                RunUntil(() => StartScenes.ShownMessageBox() != null);
                server.Start(port);
                PressOk();
                RunUntil(() => Store.SyncResult == SyncResult.OK);
                Assert.Equal(UserManagerRenderState.AvatarList, Store.RenderState);
            });
        }
    }
}