using System;
using System.Linq;
using System.Reflection;
using PeldaNor;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace PeldaNorPlayer
{
    /// <summary>
    /// The user-manager content's scene (accounts, children, settings): each screen with the
    /// objects its prefab holds, and the screen lock the screens load as an asset singleton.
    /// </summary>
    public static partial class StartScenes
    {
        static Transform s_UserManagerPrefabs;

        static void RegisterUserManager()
        {
            EngineHost.RegisterScene(MKConstants.UserManagerScene, UserManagerScene);
        }

        static void UserManagerScene()
        {
            var holder = new GameObject("UserManager Prefabs");
            holder.SetActive(false);
            s_UserManagerPrefabs = holder.transform;

            // The message box's slider and gender pickers, as its prefab holds them.
            foreach (var box in new[] { MessageBox.HasInstance ? MessageBox.Instance : null, Resources.Load<GameObject>("Prefabs/MessageBox")?.GetComponent<MessageBox>() })
            {
                if (box == null) continue;
                Fill(box.SliderControl, 1);
                SlideArea(box.SliderControl.Slider);
                Fill(box.GenderControl, 1);
            }

            var root = new GameObject("UserManager");
            root.SetActive(false);
            if (Camera.main == null)
            {
                var camera = Child(root.transform, "Main Camera").AddComponent<Camera>();
                camera.tag = "MainCamera";
            }

            Screen<SyncRenderer>(root.transform);
            Screen<MenubarRenderer>(root.transform);
            Screen<LoginRenderer>(root.transform);
            Screen<AvatarListRenderer>(root.transform);
            Screen<AvatarEditRenderer>(root.transform);
            SlideArea(Screen<ChildSettingsRenderer>(root.transform).Slider);
            Screen<SettingsRenderer>(root.transform);
            Screen<AboutRenderer>(root.transform).gameObject.AddComponent<AboutFetcher>().AboutText = Child(root.transform, "AboutText").AddComponent<Text>();

            var register = Screen<RegisterRenderer>(root.transform);
            foreach (var input in new[] { register.InputPanel.LoginInput, register.InputPanel.PasswordInput, register.InputPanel.ValidationInput })
            {
                var validator = input.gameObject.AddComponent<FieldValidator>();
                validator.ValidationAnimator = input.gameObject.AddComponent<Animator>();
                validator.OnUpdate = new UnityEngine.Events.UnityEvent();
            }
            register.InputPanel.ContinueButton.gameObject.AddComponent<Animator>();
            register.InputPanel.BirthdayField.transform.parent.gameObject.AddComponent<Animator>();
            register.TermsPanel.RegisterButton.gameObject.AddComponent<Animator>();
            register.TermsPanel.TermsScroler.gameObject.AddComponent<ScrollRect>();
            WireUserManager(root.transform);

            root.SetActive(true);
        }

        /// <summary>
        /// Nests each screen's parts under the panels the screen shows and hides, and gives the screens
        /// their buttons with the prefab's persistent calls and their fields' listeners.
        /// </summary>
        static void WireUserManager(Transform root)
        {
            foreach (var screen in root.GetComponentsInChildren<FluxUnity.FluxBaseRenderer>(true))
            {
                var placeholder = screen.transform.Find("Placeholder");
                if (placeholder == null) continue;
                foreach (Transform part in screen.transform.Cast<Transform>().ToList())
                    if (part != placeholder) part.SetParent(placeholder, false);
            }

            var login = root.GetComponentInChildren<LoginRenderer>(true);
            foreach (var part in new Component[] { login.EmailInput, login.EmailPlaceholder, login.PasswordInput })
                part.transform.parent.SetParent(login.LoginPanel.transform, false);
            foreach (var method in new[] { "Login", "ForgotPassword", "Register", "About" })
                Tapped(login.LoginPanel.transform, method, login, method);
            // The forgotten-password step: the email, sent when its editing ends.
            Child(login.ForgotW1Panel.transform, "RecoveryEmail").AddComponent<InputField>().onEndEdit.AddListener(login.RecoverPassword);

            var menubar = root.GetComponentInChildren<MenubarRenderer>(true);
            foreach (var method in new[] { "ShowAvatarList", "ShowSettings", "ShowAbout", "ShowChildSettings" })
                Tapped(menubar.Placeholder.transform, method, menubar, method);
            Wire(menubar.LogoutButton.AddComponent<Button>(), menubar, "Logout");

            var list = root.GetComponentInChildren<AvatarListRenderer>(true);
            Tapped(list.Placeholder.transform, "AddChild", list, "AddChild");
            Tapped(list.Placeholder.transform, "DeleteMode", list, "ToggleDeleteMode");
            Wire(list.AvatarScroller.CellPrefab.gameObject.AddComponent<Button>(), list.AvatarScroller.CellPrefab, "OnClick");

            var edit = root.GetComponentInChildren<AvatarEditRenderer>(true);
            foreach (var method in new[] { "ApplyChanges", "PickGender", "SetBirthday" })
                Tapped(edit.Placeholder.transform, method, edit, method);
            Wire(edit.CancelButton, edit, "ProcessBackButton");
            edit.NameField.onValueChanged.AddListener(edit.OnNameChanged);

            var settings = root.GetComponentInChildren<SettingsRenderer>(true);
            foreach (var method in new[] { "SetBirthday", "SetGender", "SetCountry", "SetStorage" })
                Tapped(settings.Placeholder.transform, method, settings, method);

            var register = root.GetComponentInChildren<RegisterRenderer>(true);
            foreach (var part in new Component[] { register.InputPanel, register.TermsPanel, register.RegistrationSuccessPanel, register.CloseRegisterButton })
                part.transform.parent.SetParent(register.Canvas.transform, false);
            Wire(register.CloseRegisterButton, register, "Close");
            var input = register.InputPanel;
            Wire(input.ContinueButton, input, "Continue");
            Wire(input.ValidationButton, input, "RequestCode");
            foreach (var method in new[] { "SetBirthday", "SetCountry", "ShowInfoPassword" })
                Tapped(input.transform, method, input, method);
            foreach (var field in new[] { input.LoginInput, input.PasswordInput, input.ValidationInput })
                field.onValueChanged.AddListener(field.GetComponent<FieldValidator>().OnFieldChange);
            Wire(register.TermsPanel.RegisterButton, register.TermsPanel, "Register");
            Tapped(register.TermsPanel.transform, "Back", register.TermsPanel, "Back");
            Wire(register.RegistrationSuccessPanel.ContinueButton, register.RegistrationSuccessPanel, "Login");
        }

        /// <summary>A button on a panel, with the prefab's persistent call to a method of the screen.</summary>
        static void Tapped(Transform panel, string name, MonoBehaviour target, string method)
        {
            var button = Child(panel, name).AddComponent<Button>();
            Wire(button, target, method);
        }

        /// <summary>A screen of the content, its references filled as its prefab holds them.</summary>
        static T Screen<T>(Transform parent) where T : MonoBehaviour
        {
            var screen = Child(parent, typeof(T).Name).AddComponent<T>();
            Fill(screen, 5);
            return screen;
        }

        /// <summary>
        /// Gives every unset serialized reference of the component an object of its own: a child
        /// holding the referenced component (prefabs under the hidden prefab holder), with the
        /// project's own components filled in turn.
        /// </summary>
        static void Fill(Component component, int depth)
        {
            for (var t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsInitOnly || f.GetValue(component) as Object != null)
                        continue;
                    var parent = f.Name.Contains("Prefab") ? s_UserManagerPrefabs : component.transform;
                    if (f.FieldType == typeof(GameObject))
                    {
                        f.SetValue(component, Child(parent, f.Name));
                    }
                    else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && depth > 0)
                    {
                        // Each element sits in a row of its own, as the screens show and hide the rows.
                        var go = Child(parent == s_UserManagerPrefabs ? parent : Child(parent, f.Name + " Row").transform, f.Name);
                        if (f.FieldType == typeof(Transform))
                        {
                            f.SetValue(component, go.transform);
                            continue;
                        }
                        foreach (RequireComponent require in f.FieldType.GetCustomAttributes(typeof(RequireComponent), true))
                        {
                            if (go.GetComponent(require.m_Type0) == null)
                                go.AddComponent(require.m_Type0);
                        }
                        var value = go.GetComponent(f.FieldType) ?? go.AddComponent(f.FieldType);
                        if (value is EnhancedScroller || go.GetComponent<EnhancedScroller>() != null)
                        {
                            go.AddComponent<ScrollRect>();
                            ((RectTransform)go.transform).sizeDelta = new Vector2(1500f, 1500f);
                        }
                        f.SetValue(component, value);
                        if (value is MonoBehaviour && f.FieldType.Assembly == typeof(UserManagerStore).Assembly)
                            Fill(value, depth - 1);
                    }
                }
            }
        }
    }
}
