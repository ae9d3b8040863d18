using System;
using System.Collections.Generic;
using System.Reflection;
using EmojiMusic;
using EmojiMusic.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.ScrollSnaps;

namespace PeldaNorPlayer
{
    /// <summary>
    /// The EmojiMusic content's entry scene (content 201), built as Unity would load it: the data
    /// manager, message box, the scene switcher with the album menu (its carousel, play button, timer,
    /// unlock panels) and the player (track list, controls, background bars), each field and button
    /// listener set as the scene holds it. The music server's address is the content's setting file.
    /// </summary>
    public static class EmojiMusicScenes
    {
        public const string EntryScene = "EmojiMusic";

        /// <summary>The scene loaded last.</summary>
        public static EmojiMusicScene Last;

        public static void Register()
        {
            EngineHost.RegisterScene(EntryScene, () => Last = new EmojiMusicScene());
        }
    }

    public class EmojiMusicScene
    {
        public readonly GameObject Root, Menu, Player, UnlockSuccess;
        public readonly EmojiMusic_MainRenderer Main;
        public readonly EmojiMusic_PlayerRenderer PlayerRenderer;
        public readonly EmojiMusic_MessageBox Box;
        public readonly UnlockScreenController Unlock;
        public readonly TimerElem MenuTimer;

        public EmojiMusicScene()
        {
            Root = new GameObject("EmojiMusicScene");
            Root.SetActive(false);
            var r = Root.transform;
            var assets = Node("Prefabs", r); assets.SetActive(false);
            Add<EmojiMusic_DataManager>("DataManager", r).defaultPlaylistArtwork = new List<Sprite>();

            Box = Add<EmojiMusic_MessageBox>("MessageBox", r);
            var box = Node("Box", Box.transform).transform;
            Box.TextTitle = Add<Text>("Title", box); Box.TextMessage = Add<Text>("Message", box);
            Box.ConfirmationErrorText = Add<Text>("Error", box); Box.ConfirmationBox = Node("Confirm", box);
            Box.BlockPanel = Add<Image>("Block", Box.transform); Box.Canvas = Add<Canvas>("Canvas", Box.transform);
            Box.CancelButton = Btn("Cancel", box, Box.Cancel).gameObject;
            Btn("OK", box, Box.Apply);
            Box.BoxAnimator = Box.gameObject.AddComponent<Animator>(); Box.ContentAnimator = Add<Animator>("Content", Box.transform);

            var scenes = Add<EmojiMusic_SceneManagmentRenderer>("SceneManagement", r);
            scenes.main_introLoading = Node("Intro", r); scenes.main_loading = Node("Loading", r);
            Menu = scenes.main_menu = Node("Menu", r);
            Main = Menu.AddComponent<EmojiMusic_MainRenderer>();
            var m = Main.transform;
            Main.scroller = Scroller(m, typeof(HorizontalLayoutGroup));
            Main.main_cameraContainer = Node("Camera", m); Main.main_bottomLabels = Node("Labels", m);
            Main.main_playlistList = Node("List", m); Main.main_background = Node("Background", m);
            Main.main_playButton = Btn("Play", m, Main.OnPlayButtonPressed).gameObject;
            Main.main_playButton.AddComponent<CanvasGroup>(); Main.main_playButton.AddComponent<Animator>();
            Main.main_timer = Node("TimerHolder", m); Main.main_timer.AddComponent<Animator>(); MenuTimer = Timer(Main.main_timer.transform);
            Btn("Close", m, Main.OnCloseButtonPressed);
            Unlock = Add<UnlockScreenController>("Unlock", m); Main.panel_unlock = Unlock.gameObject;
            Unlock.text_Name = Add<TextMeshProUGUI>("Name", Unlock.transform); Unlock.text_Error = Add<TextMeshProUGUI>("Error", Unlock.transform);
            Unlock.input_Code = Add<InputField>("Code", Unlock.transform);
            Btn("Stars", Unlock.transform, Unlock.OnStarsButtonPressed);
            Btn("Enter", Unlock.transform, Unlock.OnCodeButtonPressed);
            Btn("Close", Unlock.transform, Unlock.OnCloseButtonPressed);
            var success = Add<UnlockScreenSuccessController>("UnlockSuccess", m); Main.panel_unlockSuccess = UnlockSuccess = success.gameObject;
            success.text_Name = Add<TextMeshProUGUI>("Name", success.transform);
            Btn("Play", success.transform, success.OnPlayButtonPressed);
            Btn("Close", success.transform, success.OnCloseButtonPressed);
            var card = Add<PlaylistCardElem>("Card", assets.transform);
            card.gameObject.AddComponent<Animator>(); card.gameObject.AddComponent<Button>();
            card.thumbnail = Add<Image>("Thumb", card.transform); card.textSymerexIndex = Add<TextMeshProUGUI>("Index", card.transform);
            Add<Canvas>("Canvas", card.transform);
            Set(Main, "prefab_album", card.gameObject);

            Player = scenes.main_player = Node("Player", r);
            var p = PlayerRenderer = Player.AddComponent<EmojiMusic_PlayerRenderer>();
            var music = Add<MusicCardElem>("Track", assets.transform);
            var element = Node("Element", music.transform); element.AddComponent<Button>(); element.AddComponent<Animator>();
            music.text_Track = Add<TextMeshProUGUI>("Title", music.transform); music.text_Artist = Add<TextMeshProUGUI>("Artist", music.transform);
            Set(p, "musicPrefab", music.gameObject);
            p.scroller = Scroller(p.transform, typeof(VerticalLayoutGroup));
            p.player = EmojiMusic_Player.instance;
            p.text_AlbumName = Add<TextMeshProUGUI>("Album", p.transform); p.image_AlbumCover = Add<Image>("Cover", p.transform);
            p.button_Back = Add<Button>("Back", p.transform);
            p.button_PlayPause = Btn("PlayPause", p.transform, p.PlayPauseButtonPressed);
            p.button_PlayPause.gameObject.AddComponent<Animator>();
            p.button_Next = Btn("Next", p.transform, p.NextButtonPressed);
            p.button_Previous = Btn("Previous", p.transform, p.PreviousButtonPressed);
            p.button_Repeat = Btn("Repeat", p.transform, p.RepeatButtonPressed); p.button_Repeat.gameObject.AddComponent<Animator>();
            Btn("Download", p.transform, p.OnDownloadButton);
            p.slider_Progress = Add<Slider>("Progress", p.transform); p.timerElem = Timer(p.transform);
            var bars = Add<PlayerBackgroundController>("Bars", p.transform); p.backgroundBars = bars.gameObject;
            bars.barContainer = Node("BarContainer", bars.transform); bars.ballsContainer = Node("Balls", bars.transform);
            bars.prefab_yellow = bars.prefab_White = Add<TestBackgroundBar>("Bar", assets.transform).gameObject;
            bars.prefab_Ball = Add<Rigidbody>("Ball", assets.transform).gameObject; bars.prefab_Ball.AddComponent<MeshRenderer>();
            bars.ballTextures = new[] { new Texture2D(2, 2) };

            Root.SetActive(true);
        }

        static T Add<T>(string name, Transform parent) where T : Component { return Node(name, parent).AddComponent<T>(); }

        static GameObject Node(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>A button, its click listener set as the scene holds it.</summary>
        static Button Btn(string name, Transform parent, UnityAction onClick)
        {
            var button = Add<Button>(name, parent);
            button.onClick.AddListener(onClick);
            return button;
        }

        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        static TimerElem Timer(Transform parent)
        {
            var t = Add<TimerElem>("Timer", parent);
            t.gameObject.AddComponent<Animator>();
            t.fillTimer = Add<Image>("Fill", t.transform);
            t.text_days = Add<TextMeshProUGUI>("D", t.transform); t.text_hours = Add<TextMeshProUGUI>("H", t.transform);
            t.text_minutes = Add<TextMeshProUGUI>("M", t.transform); t.text_seconds = Add<TextMeshProUGUI>("S", t.transform);
            return t;
        }

        static DirectionalScrollSnap Scroller(Transform parent, Type layout)
        {
            var holder = Node("ScrollerHolder", parent);
            holder.AddComponent<Animator>();
            var s = Add<DirectionalScrollSnap>("Scroller", holder.transform);
            Node("Content", s.transform).AddComponent(layout);
            return s;
        }
    }
}
