using System;
using System.Reflection;
using StoryPlayer;
using StoryPlayer.Arkanoid;
using StoryPlayer.BucketGame;
using StoryPlayer.DrawingActivity;
using StoryPlayer.JigsawPuzzle;
using StoryPlayer.MemoryGame;
using StoryPlayer.OnBoarding;
using StoryPlayer.SlidePuzzle;
using StoryPlayer.WhacGame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeldaNorPlayer
{
    /// <summary>
    /// The game prefabs of the story player's StoryGameReferenceContainer, one per game type, as the
    /// prefab files hold them: the game's asset and store on the root with the canvas and audio source
    /// they link, and the renderers the game's jobs run through. They hold no art: the story page's
    /// game description hands the game its sprites and sounds.
    /// </summary>
    public static class StoryGamePrefabs
    {
        /// <summary>Builds the prefabs under an inactive holder below parent and lists them in container.</summary>
        public static void AddTo(StoryGameReferenceContainer container, Transform parent)
        {
            var holder = new GameObject("Game Prefabs");
            holder.SetActive(false);
            holder.transform.SetParent(parent, false);
            var h = holder.transform;
            container.Games = new[]
            {
                Reference(StoryGameType.Quizz, Game<QuizGameAsset, QuizGameStore>(h, "Quiz Game")),
                Reference(StoryGameType.Memory, Game<MemGameAsset, MemGameStore>(h, "Memory Game")),
                Reference(StoryGameType.Bucket, Game<BucketGameAsset, BucketGameStore>(h, "Bucket Game")),
                Reference(StoryGameType.Arkanoid, Game<ArkanoidGameAsset, ArkanoidStore>(h, "Arkanoid Game")),
                Reference(StoryGameType.JigsawPuzzle, Game<JigsawPuzzleGameAsset, JigsawPuzzleStore>(h, "Jigsaw Puzzle Game")),
                Reference(StoryGameType.SlidePuzzle, Game<SlidePuzzleGameAsset, SlidePuzzleStore>(h, "Slide Puzzle Game")),
                Reference(StoryGameType.DrawingActivity, Game<DAGameAsset, DAStore>(h, "Drawing Activity Game")),
                Reference(StoryGameType.Whac, Game<WhacGameAsset, WhacGameStore>(h, "Whac Game")),
            };
        }

        static StoryGameReferenceContainer.GameReference Reference(StoryGameType type, GameObject prefab)
        {
            return new StoryGameReferenceContainer.GameReference { GameType = type, Prefab = prefab };
        }

        /// <summary>
        /// The root: asset and store, a canvas and an audio source; the store's canvas, audio and
        /// event fields are set as the prefab file holds them.
        /// </summary>
        static GameObject Game<TAsset, TStore>(Transform holder, string name) where TAsset : Component where TStore : Component
        {
            var root = new GameObject(name, typeof(RectTransform));
            root.transform.SetParent(holder, false);
            root.AddComponent<AudioSource>();
            root.AddComponent<Canvas>();
            var store = root.AddComponent<TStore>();
            var asset = root.AddComponent<TAsset>();
            Fill(store, root);
            StartScenes.Set(asset, "Store", store);
            return root;
        }

        /// <summary>Serialized fields a prefab file never leaves empty: events, and the root's canvas and audio source.</summary>
        static void Fill(Component component, GameObject root)
        {
            for (var t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.GetValue(component) != null)
                        continue;
                    if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType))
                        f.SetValue(component, Activator.CreateInstance(f.FieldType));
                    else if (f.FieldType == typeof(Canvas))
                        f.SetValue(component, root.GetComponent<Canvas>());
                    else if (f.FieldType == typeof(AudioSource))
                        f.SetValue(component, root.GetComponent<AudioSource>());
                }
            }
        }

        static GameObject Child(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }
    }
}
