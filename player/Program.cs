using System;
using System.IO;
using PeldaNor;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PeldaNorPlayer
{
    /// <summary>
    /// The Unity player's part: starts the app's server stand-in, loads the start scene and steps the frame loop until the hub scene
    /// is open, tapping OK on a message box that waits for the user, then runs the user's input from
    /// standard input, one command a line (UserInput), and quits at its end. The log goes to the console.
    /// </summary>
    public static class Program
    {
        const int MaxFrames = 3000;

        public static int Main(string[] args)
        {
            Application.persistentDataPath = Path.Combine(EngineHost.ProjectRoot, "player", "data");
            StartScenes.Register();
            StoryPlayerScenes.Register();
            VideoScenes.Register();
            BubblezorScenes.Register();
            SurpriseryScenes.Register();
            MinigamesScenes.Register();
            FlyAngryScenes.Register();
            GarneLiaScenes.Register();
            PlanetScenes.Register();
            IxraDorScenes.Register();
            EmojiScenes.Register();
            EmojiMusicScenes.Register();
            DrawingsScenes.Register();
            PaintingScenes.Register();
            StoryMakerScenes.Register();
            // The app's server and the music server (their stand-ins) on free ports; the app reads the links file and
            // the music server's setting from the player's StreamingAssets, a copy of the app's pointing at them.
            Application.streamingAssetsPath = Path.Combine(Application.persistentDataPath, "StreamingAssets");
            using var server = PeldaNorServer.LoopbackServer.StartForApp(EngineHost.ProjectRoot, Application.streamingAssetsPath);
            using var musicServer = EmojiMusicServer.MusicServer.StartForApp(EngineHost.ProjectRoot, Application.streamingAssetsPath);
            SceneManager.LoadScene(MKConstants.BootstrapSceneName);

            int boxShownAt = -1;
            for (int frame = 0; frame < MaxFrames; frame++)
            {
                EngineHost.Step();
                // The frames take time, as on the device, while the server's replies arrive.
                System.Threading.Thread.Sleep(1);
                UserInput.PrintMessageBox();

                // The user reads the box for a moment, then taps OK.
                var box = StartScenes.ShownMessageBox();
                if (box == null)
                {
                    boxShownAt = -1;
                }
                else if (boxShownAt < 0)
                {
                    boxShownAt = frame;
                }
                else if (frame == boxShownAt + 10)
                {
                    Console.WriteLine("[Player] tapping OK");
                    StartScenes.PressOk(box);
                }

                if (SceneManager.GetActiveScene().name == StartScenes.HubScene)
                {
                    Console.WriteLine("[Player] hub scene '" + StartScenes.HubScene + "' opened at frame " + Time.frameCount
                        + "; active content: " + AppNavigationStore.Instance.ActiveContent.ContentType
                        + "; sessions counted: " + DBManager.Instance.GetSetting("number_of_sessions", 0));
                    bool shown = ShowHub();
                    string line;
                    while ((line = Console.In.ReadLine()) != null) UserInput.Execute(line);
                    Application.Quit();
                    // The player closes: the scenes' objects go, with their OnDisable and OnDestroy.
                    EngineHost.Reset();
                    return shown ? 0 : 1;
                }
            }

            Console.WriteLine("[Player] the hub scene was not opened within " + MaxFrames + " frames");
            return 1;
        }

        /// <summary>Steps the hub until its islands are built from the catalog, and prints them.</summary>
        static bool ShowHub()
        {
            bool built = EngineHost.RunUntil(() => HubNavigatorStore.InstanceExists && HubNavigatorStore.Instance.Islands != null, 600);
            if (built)
            {
                foreach (var island in HubNavigatorStore.Instance.Islands)
                    Console.WriteLine("[Player] island " + island.RenderIndex + ": " + island.Item.EnglishTitle + " (" + island.Item.ItemType + ")");
                StartScenes.FinishCameraIntro();
                EngineHost.RunUntil(() => HubNavigatorStore.IntroAlreadySeen, 600);
                EngineHost.Run(10);
                Console.WriteLine("[Player] intro finished; focused island: " + HubNavigatorStore.Instance.FocusedIsland.Item.EnglishTitle);
                var portrait = UnityEngine.Object.FindObjectOfType<HubUIAvatarPortraitRenderer>();
                Console.WriteLine("[Player] portrait: " + portrait.transform.Find("Name").GetComponent<UnityEngine.UI.Text>().text
                    + ", stars: " + portrait.transform.Find("Stars/Count").GetComponent<UnityEngine.UI.Text>().text);
            }
            else
            {
                Console.WriteLine("[Player] the hub built no islands");
            }
            return built;
        }
    }
}
