/*
 * Registers builders for two scenes, the surprise collection and the machine, under the names in
 * MKConstants. Collection first creates an inactive holder for two templates: a tab button and a
 * cell of two surprise items. It then builds an inactive collection root whose CollectionRenderer
 * is linked to the tab manager, the scroller, the item view, the QR button and the QR reader, and
 * switches the root on only at the end. Node creates RectTransform objects, and Listen adds click
 * listeners and hands the button back, so buttons can be created, wired and assigned in one
 * expression. Machine follows the same pattern for the machine renderer.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaNor;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNorPlayer
{
    /// <summary>
    /// What the surprise content's scenes hold, built as Unity would load them: the collection
    /// (family tabs from a tab prefab, the scroller of two-surprise cells, the item view with a Play
    /// button per game kind, the renderer over them, the QR button and the QR reader) and the machine
    /// (its view, the surprise sprite, the button and machine animators).
    /// </summary>
    public static class SurpriseryScenes
    {
        public static void Register()
        {
            // Collection and Machine are public and return their renderers, so they can also be
            // called directly as well as through the host.
            EngineHost.RegisterScene(MKConstants.SurpriseryScene, () => Collection());
            EngineHost.RegisterScene(MKConstants.MachineScene, () => Machine());
        }

        /// <summary>
        /// With no parent, the node is placed at the scene's top level.
        /// </summary>
        static GameObject Node(string name, Transform parent = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// One surprise slot: a button object with a picture image, a lock image on top, an
        /// animator and an empty star list.
        /// </summary>
        static SurpriseCellItem CellItem(Transform cell, string name)
        {
            var go = Node(name, cell);
            go.AddComponent<Button>();
            var item = go.AddComponent<SurpriseCellItem>();
            item.SurpriseImage = Node("Picture", go.transform).AddComponent<Image>();
            item.LockedImage = Node("Lock", go.transform).AddComponent<Image>();
            item.Animator = go.AddComponent<Animator>();
            item.StarList = new List<Image>();
            return item;
        }

        public static CollectionRenderer Collection()
        {
            // Here the camera is only created and tagged; it keeps its default settings.
            new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            var prefabs = Node("Prefabs");
            // The holder is inactive, so the tab and cell templates under it never show and never
            // wake. TabManager.ButtonPrefab and Scroller.CellPrefab point at them.
            prefabs.SetActive(false);
            var tab = Node("Tab", prefabs.transform);
            var button = tab.AddComponent<TabButton>();
            button.CollectionImage = Node("Logo", tab.transform).AddComponent<RawImage>();
            button.ColorCircle = Node("Circle", tab.transform).AddComponent<Image>();
            button.Animator = tab.AddComponent<Animator>();
            // A tap on the tab picks its family (the prefab's persistent call).
            var call = tab.AddComponent<PersistentCall>();
            // The persistent call links the tab's Button to the TabButton on the same object
            // through the method name "Click".
            call.Button = tab.AddComponent<Button>();
            call.Target = button;
            call.Method = "Click";
            // Each cell holds two surprises, Top and Bottom, both built by CellItem.
            var cell = Node("Cell", prefabs.transform).AddComponent<SurpriseCell>();
            cell.Top = CellItem(cell.transform, "Top");
            cell.Bottom = CellItem(cell.transform, "Bottom");

            var root = Node("Collection");
            // The canvas is 1200 by 800 and the scroller is 1200 by 600 inside it; the scroller
            // reads the canvas size through CanvasRect.
            root.GetComponent<RectTransform>().sizeDelta = new Vector2(1200, 800);
            root.SetActive(false);
            var renderer = root.AddComponent<CollectionRenderer>();
            var tabs = Node("Tabs", root.transform);
            Node("Container", tabs.transform).AddComponent<LayoutElement>();
            renderer.TabManager = tabs.AddComponent<TabManager>();
            renderer.TabManager.ButtonPrefab = tab;
            renderer.TabManager.Container = tabs.transform.GetChild(0);
            var scroller = Node("Scroller", root.transform);
            scroller.GetComponent<RectTransform>().sizeDelta = new Vector2(1200, 600);
            scroller.AddComponent<ScrollRect>();
            // SurpriseScroller sits on the same object as the ScrollRect and the EnhancedScroller.
            scroller.AddComponent<EnhancedScroller>();
            renderer.Scroller = scroller.AddComponent<SurpriseScroller>();
            renderer.Scroller.CanvasRect = root.GetComponent<RectTransform>();
            renderer.Scroller.CellPrefab = cell;

            var view = Node("ItemView", root.transform).AddComponent<SurpriseItemView>();
            // The view's RTransform is the RectTransform that Node gave its own object.
            view.RTransform = view.GetComponent<RectTransform>();
            view.BoxAnimator = view.gameObject.AddComponent<Animator>();
            view.SupriseAnimator = Node("Toy", view.transform).AddComponent<Animator>();
            // The toy's image sits on the same object as the toy animator, so both refer to one
            // node.
            view.SupriseImage = view.SupriseAnimator.gameObject.AddComponent<Image>();
            view.PlayContentContainer = Node("ContentButtons", view.transform);
            view.PlayButtonsContainer = Node("GameButtons", view.transform);
            // One Play button for each surprise game kind, its listener passing the kind.
            view.PlayButtons = new[] { SurpriseryMiniGameType.Arkanoid, SurpriseryMiniGameType.Bubblezor, SurpriseryMiniGameType.Bucket, SurpriseryMiniGameType.Memory }
                .Select(kind => Listen(Node("Play " + kind, view.PlayButtonsContainer.transform).AddComponent<Button>(), () => view.PlaySurpriseGame((int)kind))).ToArray();
            view.PlayContentButton = Listen(Node("PlayContent", view.PlayContentContainer.transform).AddComponent<Button>(), view.PlayContent);
            // Hidden until an item opens (the view shows them once it has flown in).
            foreach (var play in view.PlayButtons.Append(view.PlayContentButton)) play.gameObject.SetActive(false);
            // The panel behind the open item: a tap on it closes the item.
            view.BlockPanel = Listen(Node("Block", view.transform).AddComponent<Button>(), view.Close).gameObject;
            // Three star animators, named Star0, Star1 and Star2.
            view.StarList = Enumerable.Range(0, 3).Select(i => Node("Star" + i, view.transform).AddComponent<Animator>()).ToList();
            renderer.SurpriseItemView = view;

            // View and CollectionCamera are empty nodes, and the background list starts empty.
            renderer.CollectionView = Node("View", root.transform);
            renderer.CameraObject = Node("CollectionCamera", root.transform);
            renderer.Title = Node("Title", root.transform).AddComponent<Text>();
            renderer.BackgroundList = new List<GameObject>();
            // The QR button is not stored on the renderer; its listener opens the reader that
            // QRCode builds under the same root.
            Listen(Node("QRButton", root.transform).AddComponent<Button>(), renderer.OpenQRReader);
            QRCode(root.transform);
            root.SetActive(true);
            return renderer;
        }

        /// <summary>
        /// Returning the button lets the caller assign it, or take its gameObject, within the same
        /// expression.
        /// </summary>
        static Button Listen(Button button, UnityEngine.Events.UnityAction listener)
        {
            button.onClick.AddListener(listener);
            return button;
        }

        /// <summary>
        /// The QR reader over the collection: the scanner reading the camera's frame into its image
        /// (shown with the reader's root), the canvas with the back button, crosshair and help window.
        /// </summary>
        static QRCodeRenderer QRCode(Transform parent)
        {
            var go = Node("QRCode", parent);
            var renderer = go.AddComponent<QRCodeRenderer>();
            renderer.Root = Node("Reader", go.transform);
            // The reader root starts hidden, which takes the scanner and its camera image down
            // with it.
            renderer.Root.SetActive(false);
            var scanner = renderer.Root.AddComponent<PeldaNor.QRScanner>();
            scanner.CamImage = Node("Cam", renderer.Root.transform).AddComponent<RawImage>();
            scanner.CamImage.gameObject.AddComponent<AspectRatioFitter>();
            // The renderer's scanner link is set by the name "_Scanner" through StartScenes.Set
            // rather than by assigning a member.
            StartScenes.Set(renderer, "_Scanner", scanner);
            renderer.QRCanvas = Node("QRCanvas", go.transform).AddComponent<Canvas>();
            // The QR canvas, holding the back button, crosshair and tutorial, also starts hidden,
            // separately from the reader root.
            renderer.QRCanvas.gameObject.SetActive(false);
            // Tapping Back calls ProcessBackButton; the renderer keeps the button's GameObject.
            renderer.BackButton = Listen(Node("Back", renderer.QRCanvas.transform).AddComponent<Button>(), renderer.ProcessBackButton).gameObject;
            renderer.CrossairAnimator = Node("Crossair", renderer.QRCanvas.transform).AddComponent<Animator>();
            renderer.TutorialWindow = Node("Tutorial", renderer.QRCanvas.transform).AddComponent<CamTutorialHandler>();
            renderer.TutorialWindow.gameObject.AddComponent<Animator>();
            return renderer;
        }

        public static MachineRenderer Machine()
        {
            new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            var root = new GameObject("MachineScene");
            root.SetActive(false);
            var machine = root.AddComponent<MachineRenderer>();
            // These objects are created without a parent, so they sit at the scene's top level
            // rather than under MachineScene and are active from the moment they are created.
            machine.MachineView = new GameObject("MachineView");
            machine.Machine = new GameObject("Machine");
            machine.SupSprite = new GameObject("Surprise").AddComponent<SpriteRenderer>();
            machine.ButtonAnim = new GameObject("Button").AddComponent<Animator>();
            // The machine's button carries both the button animator and the Button whose click
            // calls ButtonClick.
            Listen(machine.ButtonAnim.gameObject.AddComponent<Button>(), machine.ButtonClick);
            machine.MachineAnim = machine.Machine.AddComponent<Animator>();
            machine.MachineView.SetActive(false);
            root.SetActive(true);
            return machine;
        }
    }
}
