using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using FluxUnity;
using PeldaNor.StoryPlayer;
using PeldaNorPlayer;
using StoryPlayer;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The story mini-games: a game page instantiates its game from the player's prefabs, hands it the
    /// page's parameters and starts it; a win moves the story on, a loss runs the game's lost action.
    /// </summary>
    public class StoryGamesTests
    {
        class Player
        {
            public StoryPlayerContentRenderer Content;
            public string BaseUrl;
            public StoryNavigationStore Nav { get { return StoryNavigationStore.Instance; } }

            public void WaitForPage(int index)
            {
                Assert.True(EngineHost.RunUntil(() => Nav.CurrentState == StoryNavigationStore.State.Page && Nav.CurrentPageIndex == index, 900), "page " + index + " not shown, state " + Nav.CurrentState);
                EngineHost.Run(3);
            }

            /// <summary>Writes an image bundle where the resolver sends "/img/{name}.png".</summary>
            public string Image(string name, int width = 64, int height = 64)
            {
                var dir = Path.Combine(new Uri(BaseUrl).LocalPath, "android");
                Directory.CreateDirectory(dir);
                var bytes = new Texture2D(width, height).EncodeToPNG();
                var path = Path.Combine(dir, "img" + name + ".png");
                if (!File.Exists(path))
                    using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                    using (var s = zip.CreateEntry(name + ".png").Open())
                        s.Write(bytes, 0, bytes.Length);
                return "{\"URL\":\"/img/" + name + ".png\",\"AssetName\":\"" + name + ".png\"}";
            }

            /// <summary>Plays a story whose first page is a game of the kind and whose second page is plain.</summary>
            public Story PlayGame(StoryGameKind kind, string field, string game)
            {
                var json = "{\"Name\":\"Games\",\"ExportSettings\":{\"Version\":1},\"CloseButton\":" + Image("close") + ",\"Pages\":[" +
                    "{\"Name\":\"game\",\"Type\":1,\"GameType\":" + (int)kind + ",\"" + field + "\":" + game + "},{\"Name\":\"after\"}]}";
                var story = JsonUtility.FromJson<Story>(json);
                Content.StoryBaseURL = BaseUrl;
                Content.Render(story, new StoryPlaySettings { Language = StoryLanguage.English }, new StoryProgress());
                WaitForPage(0);
                return story;
            }
        }

        static Player BuildScene()
        {
            var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            camera.GetComponent<Camera>().orthographic = true;
            camera.GetComponent<Camera>().orthographicSize = 5;
            var root = new GameObject("StoryPlayer", typeof(RectTransform));
            root.SetActive(false);
            var content = StoryPlayerScenes.BuildPlayer(root);
            root.SetActive(true);
            EngineHost.Step();
            var baseDir = Path.Combine(Application.persistentDataPath, "story");
            Directory.CreateDirectory(baseDir);
            return new Player { Content = content, BaseUrl = new Uri(baseDir).AbsoluteUri };
        }

        static void Dispatch(IFluxAction action)
        {
            FluxDispatcher<SPDispatcher>.Instance.Dispatch(action);
        }

        static string Text(string s) { return "{\"String\":\"" + s + "\"}"; }

        [Fact]
        public void QuizRightAnswersAdvanceAWrongOneIsMarkedTheLastWins()
        {
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                var question = "{\"Question\":" + Text("Q") + ",\"CorrectAnswer\":" + Text("yes") + ",\"OtherAnswers\":[" + Text("no") + "],\"ExtraInfo\":{}}";
                player.PlayGame(StoryGameKind.Quizz, "QuizzGame", "{\"AnswerImage\":" + player.Image("answer") + ",\"QuizzTitle\":" + Text("Quiz") +
                    ",\"Questions\":[" + question + "," + question + "]}");

                var store = QuizGameStore.Instance;
                Assert.Equal(MiniGameState.Playing, store.GameState);
                Assert.Equal("Quiz", store.QuizTitle);
                Assert.Equal(2, store.Quiz.Count);
                var wrong = 0;
                store.OnWrongAnswer.AddListener(() => wrong++);
                Dispatch(new QUIZ_WRONG_ANSWER());
                Assert.Equal(1, wrong);
                Dispatch(new QUIZ_CORRECT_ANSWER());
                Dispatch(new QUIZ_NEXT_QUESTION());
                Assert.Equal(1, store.CurrentQuiz);
                Dispatch(new QUIZ_NEXT_QUESTION());
                Assert.Equal(MiniGameState.Closed, store.GameState);
                player.WaitForPage(1);
            });
        }
    }
}
