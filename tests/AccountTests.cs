/*
 * End-to-end account tests that drive the app's user-manager screens with simulated taps, typing
 * and drags, against a loopback server that runs in the test process. Every test calls Run, which
 * does the following in order: StartServer, then StartApp, then the test body, then a return to
 * the hub, and finally CloseAll. StartServer writes a copy of the links file whose base URL points
 * at the server. StartApp boots the app to the hub with the server stopped, then restarts the
 * server on the same port. RunUntil steps engine frames until a condition holds, and fails after a
 * wall-clock limit. Several singletons are shared between tests: the store, DBManager, the
 * dispatcher and the navigation store.
 */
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
        /// <summary>
        /// Not cached in a field, so each read goes through Instance again; after a test destroys
        /// the store's game object, the next read gets whatever instance the property gives then.
        /// </summary>
        static UserManagerStore Store { get { return UserManagerStore.Instance; } }

        /// <summary>
        /// Starts the server on a free port, its records kept in the test's data folder, and points a copy of
        /// the links file at it.
        /// </summary>
        static LoopbackServer StartServer()
        {
            // The project's own links file is only read here; the app is later pointed at a
            // rewritten copy.
            string links = Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", "ServerLinks.txt");
            // The records file sits in persistentDataPath; the restart test builds a second server
            // with this same path, so both servers share the records.
            var server = new LoopbackServer(links, LoopbackServer.DefaultDataFolder(EngineHost.ProjectRoot), Path.Combine(Application.persistentDataPath, "ServerRecords.json"));
            server.Start();
            string folder = Path.Combine(Application.persistentDataPath, "StreamingAssets");
            Directory.CreateDirectory(folder);
            // Only lines beginning with "BASE_URL " (with the space) are rewritten, and all other
            // lines are copied unchanged. For example, "BASE_URL x" becomes "BASE_URL " followed
            // by server.BaseUrl.
            File.WriteAllLines(Path.Combine(folder, "ServerLinks.txt"), File.ReadAllLines(links).Select(l => l.StartsWith("BASE_URL ") ? "BASE_URL " + server.BaseUrl : l));
            // Set after the copy exists and before StartApp boots, so the app's first read of the
            // links sees the loopback address.
            Application.streamingAssetsPath = folder;
            return server;
        }

        /// <summary>Steps frames (the server answers in wall-clock time) until done.</summary>
        static void RunUntil(Func<bool> done, int seconds = 20)
        {
            // The deadline is fixed once at the start, so time spent in callers before the call
            // does not count; the default limit is 20 seconds.
            var until = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                // The failure message names the active scene and the last fifteen dispatched
                // actions at most. With 40 actions, Skip(Max(0, 25)) drops the first 25; with 10,
                // Skip(0) keeps all of them.
                Assert.True(DateTime.Now < until, "timed out in " + SceneManager.GetActiveScene().name + " after " + string.Join(",", ActionLog.Dispatched.Skip(Math.Max(0, ActionLog.Dispatched.Count - 15))));
                // The condition is checked before any step, so a condition that already holds
                // returns without stepping a frame.
                EngineHost.Step();
                // Gives up a little wall time on each pass so the server, which answers in real
                // time, can reply.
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
            // The port is read before stopping, because the links copy already names it and the
            // restart must reuse it.
            int port = new Uri(server.BaseUrl).Port;
            server.Stop();
            StartScenes.Register();
            // These settings go into the database before the bootstrap scene loads, so they are
            // already there when the start reads them.
            DBManager.Instance.AddSetting("AcceptedARWarning", true);
            DBManager.Instance.AddSetting("number_of_sessions", 1);
            SceneManager.LoadScene(MKConstants.BootstrapSceneName);
            // Waits for both the hub scene and the end of the transition, so later taps land on
            // the finished hub.
            RunUntil(() => SceneManager.GetActiveScene().name == StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning);
            StartScenes.FinishCameraIntro();
            // FinishCameraIntro must come first; the wait then holds until the hub records that
            // the intro was seen.
            RunUntil(() => HubNavigatorStore.IntroAlreadySeen);
            // Restarts on the same port, so the URL written into the links copy stays valid.
            server.Start(port);
        }

        /// <summary>Opens the user manager from the hub through the parental gate, and waits for the screen the sync leads to.</summary>
        static void OpenUserManager(UserManagerRenderState state)
        {
            // Passing the parental gate takes two taps: the gate button, then the gate's answer.
            UserInput.Tap("Back Layer/ParentGateButton");
            UserInput.Tap("ParentGate(Clone)/Root/Answer");
            // The expected state is whatever the sync leads to: Login for a guest, AvatarList for
            // a logged-in user. All three conditions must hold at the same time.
            RunUntil(() => SceneManager.GetActiveScene().name == MKConstants.UserManagerScene && Store.RenderState == state && !AppNavigationStore.Instance.IsTransitioning);
            // Settles input after the scene change before the caller's next tap.
            UserInput.Idle();
        }

        /// <summary>An account on the server, made as the register screen makes one.</summary>
        static void Register(string email, string password, string children = "{\"name\": \"Leo\" }")
        {
            // The body is built by concatenation. The password is hashed with
            // ServiceManager.ToMD5Hash, and children is inserted as the body of the child_avatars
            // array, by default one child object.
            var request = new SvRegister("en-US", "{\"pincode\": \"1234\",\"avatar\": {\"name\": \"Ana\" },\"password\": \"" + ServiceManager.ToMD5Hash(password) +
                "\",\"gender\": \"F\",\"terms_conds\": [],\"email\": \"" + email + "\",\"child_avatars\": [" + children + "],\"country\": \"526151\",\"date_of_birth\": 500000000}");
            bool done = false;
            // The request runs as a coroutine on ServiceManager; its end callback sets done, which
            // RunUntil polls while stepping frames so the coroutine can advance.
            ServiceManager.Instance.StartCoroutine(Send(request, () => done = true));
            RunUntil(() => done);
            // Registration must succeed with HTTP 200; any other code fails the test here, before
            // the account is used.
            Assert.Equal(200, request.ResponseCode);
        }

        /// <summary>
        /// end runs only when the coroutine resumes past the yielded service call.
        /// </summary>
        static System.Collections.IEnumerator Send(IServiceRequest request, Action end)
        {
            yield return ServiceManager.Instance.GetService(request);
            end();
        }

        /// <summary>Types the email and password on the login screen and taps its login button.</summary>
        static void TypeLogin(string email, string password)
        {
            // Email first, then password, then the login tap; the tap reads both fields.
            UserInput.Type("LoginPanel/EmailInput Row/EmailInput", email);
            UserInput.Type("LoginPanel/PasswordInput Row/PasswordInput", password);
            UserInput.Tap("LoginPanel/Login");
        }

        static void Login(string email, string password)
        {
            OpenUserManager(UserManagerRenderState.Login);
            TypeLogin(email, password);
            // Waits only for the user to stop being a guest, not for the scene change that
            // follows; LoggedIn waits for the hub separately.
            RunUntil(() => !Store.CurrentUser.IsGuest);
        }

        /// <summary>Waits for the message box and taps its OK button; gives the message it showed.</summary>
        static string PressOk()
        {
            RunUntil(() => StartScenes.ShownMessageBox() != null);
            // The text is read before the OK tap, because the box goes away after it.
            string message = StartScenes.ShownMessageBox().TextMessage.text;
            UserInput.Tap("MessageBox(Clone)/Box/OK");
            // Waiting for the box to close keeps the next PressOk from seeing the same box again.
            RunUntil(() => StartScenes.ShownMessageBox() == null);
            return message;
        }
        /// <summary>
        /// Assertions compare against localized text by key, so they hold in any language the
        /// manager loads.
        /// </summary>
        static string Text(string key) { return MKLanguageManager.Instance.GetTextValue(key); }

        /// <summary>Logs in and opens the user manager again on the children's list.</summary>
        static void LoggedIn(string email, params string[] children)
        {
            // Each child name becomes one JSON object joined by commas. For example, ("Leo",
            // "Zoe") becomes {"name": "Leo" },{"name": "Zoe" }. The password "secret1" is what
            // later steps type.
            Register(email, "secret1", string.Join(",", children.Select(c => "{\"name\": \"" + c + "\" }")));
            Login(email, "secret1");
            // After login the app returns to the hub; the user manager is opened again from there.
            RunUntil(() => SceneManager.GetActiveScene().name == StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning);
            UserInput.Idle();
            OpenUserManager(UserManagerRenderState.AvatarList);
        }

        /// <summary>Taps the list's cell of the child, once the list has drawn its cells.</summary>
        static void TapCell(string name)
        {
            AvatarCell cell = null;
            // The assignment inside the lambda keeps the found cell for use after the wait. Only
            // active cells with a child are matched, and FirstOrDefault takes the first of any
            // cells with the same name.
            RunUntil(() => (cell = Object.FindObjectsOfType<AvatarCell>().FirstOrDefault(c => c.isActiveAndEnabled && c.Child != null && c.Child.Avatar.Name == name)) != null);
            // EngineHost.Step is passed as the frame step the pointer tap uses.
            UnityEngine.EventSystems.PointerInput.Tap(cell.gameObject, EngineHost.Step);
            UserInput.Idle();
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
                    // The server is disposed when the block ends, whether the body passed or
                    // threw.
                    using (var server = StartServer())
                    {
                        StartApp(server);
                        // The body sits in its own try so the return to the hub runs even after a
                        // failed assertion.
                        try { body(server); }
                        finally
                        {
                            // Leaving in the middle of a transition could meet a half-loaded
                            // scene, so the scene check waits for the transition to end.
                            RunUntil(() => !AppNavigationStore.Instance.IsTransitioning);
                            if (SceneManager.GetActiveScene().name != StartScenes.HubScene)
                            {
                                // A box still open is cancelled before the content is closed.
                                if (StartScenes.ShownMessageBox() != null)
                                    MessageBox.Instance.Cancel();
                                ContentManager.CloseExternalContent();
                                // The next test's StartApp expects the app to be back in the hub
                                // and settled.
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
                // The account is made directly through the service request, not through the
                // screens, so this test starts from login.
                Register("ana@mail.test", "secret1");
                // A wrong password leaves the guest.
                OpenUserManager(UserManagerRenderState.Login);
                TypeLogin("ana@mail.test", "wrong1");
                // The wait ends when the request arrives at the server, not when its answer is
                // handled. EngineHost.Run(30) then lets the app go on before the guest state is
                // checked.
                RunUntil(() => server.Received.Any(r => r.StartsWith("LOGIN")));
                EngineHost.Run(30);
                Assert.True(Store.CurrentUser.IsGuest);
                Assert.Equal(UserManagerRenderState.Login, Store.RenderState);
                // A message box may or may not follow the refused login; it is dismissed only when
                // shown.
                if (StartScenes.ShownMessageBox() != null) PressOk();

                // A forgotten password is sent to the account's email.
                UserInput.Tap("LoginPanel/ForgotPassword");
                UserInput.Type("ForgotW1Panel/RecoveryEmail", "ana@mail.test");
                // Both the recovery request and the second recovery panel must be present before
                // leaving.
                RunUntil(() => server.Received.Any(r => r.StartsWith("PASSWORDRECOVERY")) && Object.FindObjectOfType<LoginRenderer>().ForgotW2Panel.activeSelf);
                // Backs out of the recovery panels before the login panel's fields are typed
                // again.
                UserInput.Back();

                TypeLogin("ana@mail.test", "secret1");
                RunUntil(() => !Store.CurrentUser.IsGuest);
                Assert.Equal("ana@mail.test", Store.CurrentUser.Email);
                Assert.Equal("Leo", Store.CurrentChild.Avatar.Name);
                // A successful login stores the email under the LastUser setting.
                Assert.Equal("ana@mail.test", DBManager.Instance.GetSetting("LastUser", ""));

                // The next start: a new store reads what the database kept.
                MKDispatcher.Instance.UnregisterStore(Store);
                // The store is unregistered first, then its object is destroyed, so the next Store
                // read gives an instance built after this point.
                Object.DestroyImmediate(Store.gameObject);
                Assert.False(Store.CurrentUser.IsGuest);
                Assert.Equal("Leo", Store.CurrentChild.Avatar.Name);

                // Logging out from the menu bar: the guest is back, and stays after the next start.
                RunUntil(() => SceneManager.GetActiveScene().name == StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning);
                UserInput.Idle();
                OpenUserManager(UserManagerRenderState.AvatarList);
                UserInput.Tap("MenubarRenderer/Placeholder/LogoutButton");
                // PressOk returns the box's text, which must be the localized logout question.
                Assert.Equal(Text("logout_question"), PressOk());
                RunUntil(() => Store.CurrentUser.IsGuest && SceneManager.GetActiveScene().name == StartScenes.HubScene);
                Assert.Contains(server.Received, r => r.StartsWith("LOGOUT"));
                // The same destroy as before; this time the new instance must find the guest.
                MKDispatcher.Instance.UnregisterStore(Store);
                Object.DestroyImmediate(Store.gameObject);
                Assert.True(Store.CurrentUser.IsGuest);
            });
        }

        [Fact]
        public void RegisterWizardChecksTheFieldsThenTheNewAccountLogsIn()
        {
            Run(server =>
            {
                OpenUserManager(UserManagerRenderState.Login);
                UserInput.Tap("LoginPanel/Register");
                RunUntil(() => Store.RenderState == UserManagerRenderState.Register);
                // The input panel is captured once; its fields are checked directly after typing.
                var input = Object.FindObjectOfType<RegisterRenderer>().InputPanel;

                // A malformed email is refused before anything is sent.
                UserInput.Type("InputPanel/LoginInput Row/LoginInput", "eve-at-mail");
                UserInput.Type("InputPanel/PasswordInput Row/PasswordInput", "pass12");
                // The validator already marks the field invalid before Continue is tapped.
                Assert.False(input.LoginInput.GetComponent<FieldValidator>().IsValid);
                UserInput.Tap("InputPanel/ContinueButton Row/ContinueButton");
                Assert.Equal(Text("REGISTRATION_USER_INFO_EMAIL_FORMALLY_INVALID"), PressOk());
                // A malformed email is refused on the client, so no email-validation request
                // reaches the server.
                Assert.DoesNotContain(server.Received, r => r.StartsWith("EMAILVALIDATION"));

                UserInput.Type("InputPanel/LoginInput Row/LoginInput", "eve@mail.test");
                Assert.True(input.LoginInput.GetComponent<FieldValidator>().IsValid);
                UserInput.Tap("InputPanel/ContinueButton Row/ContinueButton");
                var terms = Object.FindObjectOfType<RegisterRenderer>().TermsPanel;
                RunUntil(() => terms.isActiveAndEnabled);
                UserInput.Idle();
                // Register stays disabled until every term is accepted. The loop taps each
                // TermsItem's toggle, and the button then becomes interactable.
                Assert.False(terms.RegisterButton.interactable);
                foreach (var term in terms.GetComponentsInChildren<TermsItem>())
                    UnityEngine.EventSystems.PointerInput.Tap(term.AcceptToggle.gameObject, EngineHost.Step);
                Assert.True(terms.RegisterButton.interactable);

                UserInput.Tap("TermsPanel/RegisterButton Row/RegisterButton");
                // Waits for the register request carrying this email, not just any register
                // request.
                RunUntil(() => server.Received.Any(r => r.StartsWith("REGISTER ") && r.Contains("\"email\": \"eve@mail.test\"")));
                var success = Object.FindObjectOfType<RegisterRenderer>().RegistrationSuccessPanel;
                // Its stars fly in for ten seconds before the button answers.
                RunUntil(() => success.isActiveAndEnabled && success.ContinueButton.interactable);
                // Offline the login fails: its message shows and the screen lock is gone again.
                UserInput.Network(false);
                UserInput.Tap("RegistrationSuccessPanel/ContinueButton Row/ContinueButton");
                Assert.Equal(Text("ERROR_MESSAGE_EMAIL_NOT_VERIFIED"), PressOk());
                // After the failure message, the screen lock must no longer be active.
                Assert.False(AssetSingleton<ScreenlockHelper>.Instance.Active);
                // Back online, the same Continue tap logs in.
                UserInput.Network(true);
                UserInput.Tap("RegistrationSuccessPanel/ContinueButton Row/ContinueButton");
                RunUntil(() => !Store.CurrentUser.IsGuest);
                Assert.Equal("eve@mail.test", Store.CurrentUser.Email);
                // The new account's only child still has the default name: its editor opens, with
                // no way to cancel.
                RunUntil(() => Store.RenderState == UserManagerRenderState.AvatarEdit);
                // Without cancel, the default-named child has to be edited before leaving.
                Assert.False(Store.AvatarEditCanCancel);
            });
        }

        [Fact]
        public void AddEditAndDeleteAChild()
        {
            Run(server =>
            {
                LoggedIn("cy@mail.test", "Leo");

                UserInput.Tap("AvatarListRenderer/Placeholder/AddChild");
                // The avatar list must also be loaded before the editor can be used.
                RunUntil(() => Store.RenderState == UserManagerRenderState.AvatarEdit && Store.AvatarList != null);
                var edit = Object.FindObjectOfType<AvatarEditRenderer>();
                // Typing waits until the scroller has selected an avatar.
                RunUntil(() => edit.AvatarScroller.SelectedAvatarInfo != null);
                UserInput.Type("AvatarEditRenderer/Placeholder/NameField Row/NameField", "Mia");
                UserInput.Tap("AvatarEditRenderer/Placeholder/ApplyChanges");
                Assert.Equal(Text("CREATED_AVATAR_MESSAGE"), PressOk());
                Assert.Equal(UserManagerRenderState.AvatarList, Store.RenderState);
                // Single fails if no child, or more than one, is named Mia.
                var mia = Store.CurrentUser.Children.Values.Single(c => c.Avatar.Name == "Mia");

                TapCell("Mia");
                // ChildEdit must be the same child object the list holds, not a copy with the same
                // name.
                RunUntil(() => Store.RenderState == UserManagerRenderState.AvatarEdit && Store.ChildEdit == mia);
                RunUntil(() => edit.AvatarScroller.SelectedAvatarInfo != null);
                UserInput.Type("AvatarEditRenderer/Placeholder/NameField Row/NameField", "Maya");
                // Another free picture: the server keeps it, so the next sync (the user manager opened again) leaves it.
                AvatarListCell other = null;
                // The cell must be active, unlocked for this child, and show a portrait other than
                // the child's current one, so the change can be seen.
                RunUntil(() => (other = Object.FindObjectsOfType<AvatarListCell>().FirstOrDefault(c => c.isActiveAndEnabled && c.AvatarInfo != null
                    && mia.CurrentProgress.IsAvatarUnlocked(c.AvatarInfo) && c.AvatarInfo.AvatarPortrait != mia.Avatar.ImgPortrait)) != null);
                UnityEngine.EventSystems.PointerInput.Tap(other.Button.gameObject, EngineHost.Step);
                UserInput.Idle();
                UserInput.Tap("AvatarEditRenderer/Placeholder/ApplyChanges");
                RunUntil(() => Store.RenderState == UserManagerRenderState.AvatarList);
                Assert.Equal("Maya", mia.Avatar.Name);
                Assert.Contains(server.Received, r => r.StartsWith("UPDATE_AVATAR") && r.Contains("Maya"));
                // Leaving and reopening the user manager runs the sync the check below depends on.
                UserInput.Back();
                RunUntil(() => SceneManager.GetActiveScene().name == StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning);
                UserInput.Idle();
                OpenUserManager(UserManagerRenderState.AvatarList);
                // After the sync, the renamed child keeps the portrait picked in the editor.
                Assert.Equal(other.AvatarInfo.AvatarPortrait, Store.CurrentUser.Children.Values.Single(c => c.Avatar.Name == "Maya").Avatar.ImgPortrait);

                // Deleting asks for the parent's password; a wrong one deletes nothing.
                UserInput.Tap("AvatarListRenderer/Placeholder/DeleteMode");
                TapCell("Maya");
                // The password box is captured before typing, because its error text is read after
                // OK.
                var box = StartScenes.ShownMessageBox();
                UserInput.Type("Box/Confirmation/Password", "wrong1");
                UserInput.Tap("MessageBox(Clone)/Box/OK");
                // A wrong password leaves the box open with the error text and sends no delete
                // request.
                Assert.Equal(Text("SETTINGS_PERSONAL_ACCOUNT_MESSAGE_WRONG_PASSWORD"), box.ConfirmationErrorText.text);
                Assert.DoesNotContain(server.Received, r => r.StartsWith("DELETE_AVATAR"));

                // The right one: the server deletes the child, the box says so, and OK drops it.
                UserInput.Type("Box/Confirmation/Password", "secret1");
                UserInput.Tap("MessageBox(Clone)/Box/OK");
                Assert.Equal(Text("SETTINGS_CONTACTS_MESSAGE_AVATAR_DELETED"), PressOk());
                Assert.Contains(server.Received, r => r.StartsWith("DELETE_AVATAR"));
                // The deleted child is gone from both the store's user and the user kept in the
                // database.
                Assert.Equal(new[] { "Leo" }, Store.CurrentUser.Children.Values.Select(c => c.Avatar.Name));
                Assert.Equal(new[] { "Leo" }, DBManager.Instance.GetUser("cy@mail.test").Children.Values.Select(c => c.Avatar.Name));
            });
        }

        [Fact]
        public void InTheHubTheParentsPortraitPicksAnotherChildAndItsEditorUnlocksAStarPricedAvatar()
        {
            Run(server =>
            {
                LoggedIn("di@mail.test", "Leo", "Zoe");
                UserInput.Back();
                RunUntil(() => SceneManager.GetActiveScene().name == StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning);
                UserInput.Idle();

                // The portrait lists the other children; a tap on one makes it the active child.
                UserInput.Tap("Back Layer/AvatarPortaitButton");
                TapCell("Zoe");
                Assert.Equal("Zoe", Store.CurrentChild.Avatar.Name);
                // The active child's ChildID, as a string, is kept under the LastChild setting.
                Assert.Equal(Store.CurrentChild.ChildID.ToString(), DBManager.Instance.GetSetting("LastChild", ""));

                // With the picker open, the edit button opens the avatar editor.
                UserInput.Tap("Back Layer/AvatarPortaitButton");
                UserInput.Tap("Back Layer/AvatarEditButton");
                var progress = Store.CurrentChild.CurrentProgress;
                AvatarListCell priced = null;
                // The first active cell whose avatar this child has not unlocked; the wait ends
                // once such a cell is drawn.
                RunUntil(() => (priced = Object.FindObjectsOfType<AvatarListCell>().FirstOrDefault(c => c.isActiveAndEnabled && c.AvatarInfo != null && !progress.IsAvatarUnlocked(c.AvatarInfo))) != null);
                UnityEngine.EventSystems.PointerInput.Tap(priced.gameObject, EngineHost.Step);
                UserInput.Tap("Avatar Edit/Lock");
                // With no stars to pay, the lock tap leaves the avatar locked.
                Assert.False(progress.IsAvatarUnlocked(priced.AvatarInfo));

                // Stars a content paid: now the lock takes nine of them.
                progress.AddStars(9 - progress.CurrentStarCount, "test");
                UserInput.Tap("Avatar Edit/Lock");
                Assert.True(progress.IsAvatarUnlocked(priced.AvatarInfo));
                // Unlocking spends all nine, so the count falls to zero.
                RunUntil(() => progress.CurrentStarCount == 0);
            });
        }

        [Fact]
        public void OnlineTheNewContentButtonListsTheNewItemsAndATapOutsideClosesIt()
        {
            Run(server =>
            {
                // Back in the hub once the app is online, the hub shows the new-content button.
                OpenUserManager(UserManagerRenderState.Login);
                UserInput.Back();
                RunUntil(() => SceneManager.GetActiveScene().name == StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning);
                UserInput.Idle();
                UserInput.Tap("Back Layer/NewContentButton");
                // The tap sets the hub screen state at once, without waiting for the list.
                Assert.Equal(HubScreenState.NewContent, HubNavigatorStore.Instance.CurrentHubScreenState);
                RunUntil(() => Object.FindObjectsOfType<PeldaNor.NewContent.HubUINewContentItemRenderer>().Any(i => i.gameObject.activeInHierarchy));
                // The front layer's blocker is the outside area; a tap on it closes the list.
                UserInput.Tap("Front Layer/Block");
                Assert.Equal(HubScreenState.None, HubNavigatorStore.Instance.CurrentHubScreenState);
            });
        }

        [Fact]
        public void UnsavedSettingsAskBeforeLeavingAndAreSaved()
        {
            Run(server =>
            {
                LoggedIn("ed@mail.test", "Leo");
                UserInput.Tap("MenubarRenderer/Placeholder/ShowSettings");
                Assert.Equal(UserManagerRenderState.Settings, Store.RenderState);
                UserInput.Type("SettingsRenderer/Placeholder/NameField Row/NameField", "Edna");
                // Typing alone marks the section as changed, before anything is saved.
                Assert.Equal(SectionStatus.Changed, Store.SectionStatus);
                UserInput.Tap("SettingsRenderer/Placeholder/SetGender");
                UserInput.Tap("GenderPicker/FemaleButton Row/FemaleButton");
                // Each picker is closed with its box's OK, which keeps the value picked.
                PressOk();
                // The pickers open on the account's birthday (1985-11-05) and country (Spain, the third by name); a tap centres a row.
                UserInput.Tap("SettingsRenderer/Placeholder/SetBirthday");
                UserInput.Tap("DatePicker/YearPicker Row/YearPicker/Container/Cell 60/Button Row/Button");
                PressOk();
                UserInput.Tap("SettingsRenderer/Placeholder/SetCountry");
                UserInput.Tap("CountryPicker/Container/Cell 3/Button Row/Button");
                PressOk();
                UserInput.Tap("SettingsRenderer/Placeholder/AllowNotifField Row/AllowNotifField");
                UserInput.Tap("SettingsRenderer/Placeholder/SetStorage");
                // The slider's slide area: 140 px across the box's middle for 100 to 1000 MB.
                UserInput.Drag("Slider Row/Slider", 960, 540, 921.12f, 540);
                PressOk();
                Assert.Equal("300MB", Object.FindObjectOfType<SettingsRenderer>().StorageField.text);

                UserInput.Tap("MenubarRenderer/Placeholder/ShowAvatarList");
                // Leaving with unsaved changes moves the section into Confirmation, which asks
                // before it saves.
                Assert.Equal(SectionStatus.Confirmation, Store.SectionStatus);
                Assert.Equal(Text("SETTINGS_SAVE_CHANGE"), PressOk());
                RunUntil(() => Store.RenderState == UserManagerRenderState.AvatarList);

                Assert.Equal(SectionStatus.OK, Store.SectionStatus);
                Assert.Equal("Edna", DBManager.Instance.GetUser("ed@mail.test").FirstName);
                // One settings request must carry the name, the gender and the picked date and
                // country values together.
                Assert.Contains(server.Received, r => r.StartsWith("UPDATE_SETTINGS") && r.Contains("\"firstname\": \"Edna\"") && r.Contains("\"gender\": \"F\"")
                    && r.Contains("\"date_of_birth\": 531532800,") && r.Contains("\"country\": \"526152\""));
                Assert.Equal(300, PeldaNor.Cache.CacheManager.Instance.GetStorage());
                // Turning notifications off is sent as a separate request, with mk_events set to
                // 0.
                Assert.Contains(server.Received, r => r.StartsWith("UPDATE_NOTIFICATIONS") && r.Contains("\"mk_events\": 0"));
                Assert.False(DBManager.Instance.GetUser("ed@mail.test").AllowNotifications);

                // Child play time, set on its screen, is saved before leaving it.
                UserInput.Tap("MenubarRenderer/Placeholder/ShowChildSettings");
                // Its slide area: 140 px across the screen's origin (no canvas above it) for 0 to 120 minutes.
                UserInput.Drag("ChildSettingsRenderer/Placeholder/Slider Row/Slider", 0, 0, 35, 0);
                Assert.Equal("1h 30m", Object.FindObjectOfType<ChildSettingsRenderer>().TimeField.text);
                UserInput.Tap("MenubarRenderer/Placeholder/ShowAbout");
                Assert.Equal(Text("SETTINGS_SAVE_CHANGE"), PressOk());
                RunUntil(() => Store.RenderState == UserManagerRenderState.About);
                // Confirming saves the 90 minutes both locally and to the server before the About
                // screen opens.
                Assert.Equal(90, DBManager.Instance.GetUser("ed@mail.test").MaxChildTime);
                Assert.Contains(server.Received, r => r.StartsWith("SET_CHILD_SETTINGS") && r.Contains("\"hours_per_day\":90"));
            });
        }

        [Fact]
        public void ANameWithQuotesIsSavedFromTheSettings()
        {
            Run(server =>
            {
                LoggedIn("di@mail.test", "Leo");
                UserInput.Tap("MenubarRenderer/Placeholder/ShowSettings");
                // The quotes have to survive both the request and the database.
                UserInput.Type("SettingsRenderer/Placeholder/NameField Row/NameField", "Di \"Didi\"");
                UserInput.Tap("MenubarRenderer/Placeholder/ShowAvatarList");
                Assert.Equal(Text("SETTINGS_SAVE_CHANGE"), PressOk());
                RunUntil(() => Store.RenderState == UserManagerRenderState.AvatarList);
                Assert.Equal("Di \"Didi\"", DBManager.Instance.GetUser("di@mail.test").FirstName);
            });
        }

        [Fact]
        public void AfterTheServersRestartItsRecordsSyncAndLogInTheSameAccount()
        {
            Run(server =>
            {
                LoggedIn("flo@mail.test", "Leo");
                // The child ids are captured before the restart, to be compared after both the
                // sync and the new login.
                var ids = Store.CurrentUser.Children.Keys.ToList();
                int port = new Uri(server.BaseUrl).Port;
                // The first server stops; the next one starts on the same port with the same
                // records file, so the app's links stay valid.
                server.Stop();
                string links = Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", "ServerLinks.txt");
                using (var next = new LoopbackServer(links, LoopbackServer.DefaultDataFolder(EngineHost.ProjectRoot), Path.Combine(Application.persistentDataPath, "ServerRecords.json")))
                {
                    next.Start(port);
                    // The sync with the kept token: the same children, with the same ids.
                    UserInput.Back();
                    RunUntil(() => SceneManager.GetActiveScene().name == StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning);
                    UserInput.Idle();
                    OpenUserManager(UserManagerRenderState.AvatarList);
                    // The sync with the token the app kept succeeds against the restarted server.
                    Assert.Equal(SyncResult.OK, Store.SyncResult);
                    Assert.Equal(ids, Store.CurrentUser.Children.Keys.ToList());
                    // Logged out, the same email and password log in again.
                    UserInput.Tap("MenubarRenderer/Placeholder/LogoutButton");
                    PressOk();
                    RunUntil(() => Store.CurrentUser.IsGuest && SceneManager.GetActiveScene().name == StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning);
                    UserInput.Idle();
                    Login("flo@mail.test", "secret1");
                    // The new login brings back the same child ids, read from the kept records.
                    Assert.Equal(ids, Store.CurrentUser.Children.Keys.ToList());
                }
            });
        }

        [Fact]
        public void SyncFailsOfflineAndTheRetrySyncsOnceTheDeviceIsOnline()
        {
            Run(server =>
            {
                LoggedIn("gus@mail.test", "Leo");
                UserInput.Back();
                RunUntil(() => SceneManager.GetActiveScene().name == StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning);
                UserInput.Idle();

                // Offline, opening the user manager syncs; nothing reaches the server, and the sync screen offers a retry.
                UserInput.Network(false);
                // The request count before going offline; everything after it is checked through
                // Skip(sent).
                int sent = server.Received.Count;
                UserInput.Tap("Back Layer/ParentGateButton");
                UserInput.Tap("ParentGate(Clone)/Root/Answer");
                // The failed sync shows a box; the wait needs both the failed result and the box.
                RunUntil(() => Store.SyncResult == SyncResult.Failed && StartScenes.ShownMessageBox() != null);
                // While offline, no request reaches the server.
                Assert.Equal(sent, server.Received.Count);
                // Coming back online before OK means the retry that OK starts can reach the
                // server.
                UserInput.Network(true);
                // The box text is the service error and the retry label, joined by ", ".
                Assert.Equal(Text("ERROR_MESSAGE_SERVICE_UNAVAILABLE") + ", " + Text("ALERT_VIEW_BUTTON_RETRY"), PressOk());
                RunUntil(() => Store.SyncResult == SyncResult.OK && Store.RenderState == UserManagerRenderState.AvatarList);
                // Only requests after the offline point are searched, so a user-info request from
                // before cannot satisfy this check.
                Assert.Contains(server.Received.Skip(sent), r => r.StartsWith("USER_INFO"));
            });
        }
    }
}
