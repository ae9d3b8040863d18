using FlyAngry;
using UnityEngine;

namespace PeldaNorPlayer
{
    /// <summary>
    /// What the FlyAngry content's start menu scene holds, built as Unity would load it: the main
    /// camera, and the menu renderer with its canvas, the bird collection (two birds, each with its
    /// lock) and the localisation hub. The configuration store makes itself when the menu starts.
    /// </summary>
    public static class FlyAngryScenes
    {
        public static void Register()
        {
            EngineHost.RegisterScene(GameScene.MainMenuSceneName, () => StartMenu());
        }

        public static StartMenuRenderer StartMenu()
        {
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            var go = new GameObject("StartMenu");
            go.SetActive(false);
            var menu = go.AddComponent<StartMenuRenderer>();
            menu.Root = Child(go, "Root");
            menu.GameCanvas = Child(go, "Canvas").AddComponent<Canvas>();
            menu.BirdContainer = Child(menu.Root, "Birds").transform;
            foreach (var type in new[] { FlierType.Hatchling, FlierType.Red })
            {
                var bird = Child(menu.BirdContainer.gameObject, type.ToString()).AddComponent<FlierCollectionControl>();
                bird.FlierType = type;
                bird.LockedObject = Child(bird.gameObject, "Lock");
            }
            menu.LocalizationHub = ScriptableObject.CreateInstance<LocalizationHub>();
            menu.LocalizationHub.LocalizationData["EN"] = new FlyAngry.LocalizationData { { "PLAY", "Play" } };
            menu.LocalizationHub.LocalizationData["PT"] = new FlyAngry.LocalizationData { { "PLAY", "Jogar" } };
            go.SetActive(true);
            return menu;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
