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
    /// (family tabs from a tab prefab, the scroller of two-surprise cells, the item view, the
    /// renderer over them) and the machine (its view, the surprise sprite, the button and machine
    /// animators).
    /// </summary>
    public static class SurpriseryScenes
    {
        public static void Register()
        {
            EngineHost.RegisterScene(MKConstants.SurpriseryScene, () => Collection());
            EngineHost.RegisterScene(MKConstants.MachineScene, () => Machine());
        }

        static GameObject Node(string name, Transform parent = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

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
            new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            var prefabs = Node("Prefabs");
            prefabs.SetActive(false);
            var tab = Node("Tab", prefabs.transform);
            var button = tab.AddComponent<TabButton>();
            button.CollectionImage = Node("Logo", tab.transform).AddComponent<RawImage>();
            button.ColorCircle = Node("Circle", tab.transform).AddComponent<Image>();
            button.Animator = tab.AddComponent<Animator>();
            var cell = Node("Cell", prefabs.transform).AddComponent<SurpriseCell>();
            cell.Top = CellItem(cell.transform, "Top");
            cell.Bottom = CellItem(cell.transform, "Bottom");

            var root = Node("Collection");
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
            scroller.AddComponent<EnhancedScroller>();
            renderer.Scroller = scroller.AddComponent<SurpriseScroller>();
            renderer.Scroller.CanvasRect = root.GetComponent<RectTransform>();
            renderer.Scroller.CellPrefab = cell;

            var view = Node("ItemView", root.transform).AddComponent<SurpriseItemView>();
            view.RTransform = view.GetComponent<RectTransform>();
            view.BoxAnimator = view.gameObject.AddComponent<Animator>();
            view.SupriseAnimator = Node("Toy", view.transform).AddComponent<Animator>();
            view.SupriseImage = view.SupriseAnimator.gameObject.AddComponent<Image>();
            view.PlayButtons = new[] { Node("Play", view.transform).AddComponent<Button>() };
            view.PlayContentButton = Node("PlayContent", view.transform).AddComponent<Button>();
            view.PlayContentContainer = Node("ContentButtons", view.transform);
            view.PlayButtonsContainer = Node("GameButtons", view.transform);
            view.BlockPanel = Node("Block", view.transform);
            view.StarList = Enumerable.Range(0, 3).Select(i => Node("Star" + i, view.transform).AddComponent<Animator>()).ToList();
            renderer.SurpriseItemView = view;

            renderer.CollectionView = Node("View", root.transform);
            renderer.CameraObject = Node("CollectionCamera", root.transform);
            renderer.Title = Node("Title", root.transform).AddComponent<Text>();
            renderer.BackgroundList = new List<GameObject>();
            root.SetActive(true);
            return renderer;
        }

        public static MachineRenderer Machine()
        {
            new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            var root = new GameObject("MachineScene");
            root.SetActive(false);
            var machine = root.AddComponent<MachineRenderer>();
            machine.MachineView = new GameObject("MachineView");
            machine.Machine = new GameObject("Machine");
            machine.SupSprite = new GameObject("Surprise").AddComponent<SpriteRenderer>();
            machine.ButtonAnim = new GameObject("Button").AddComponent<Animator>();
            machine.MachineAnim = machine.Machine.AddComponent<Animator>();
            machine.MachineView.SetActive(false);
            root.SetActive(true);
            return machine;
        }
    }
}
