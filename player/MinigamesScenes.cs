/*
 * Builds the Minigames scene when EngineHost runs the builder that Register hands it. The builder
 * makes an orthographic main camera and an inactive root. The root first gets a
 * StoryGameReferenceContainer filled by StoryGamePrefabs, and the three handlers take their game
 * prefabs from it. Memory and block-breaker settings go in through public fields, and the bucket's
 * through StartScenes.Set by private field name. The SurpriseryMinigamesRenderer is added last,
 * and only then is the root activated, so no component wakes before its references are set.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaNor;
using StoryPlayer;
using UnityEngine;

namespace PeldaNorPlayer
{
    /// <summary>
    /// What the Minigames content's scene holds, built as Unity would load it: the screen that starts
    /// the surprise game its payload names, over one handler per game kind (memory, block breaker,
    /// bucket) with its game prefab, sprites and settings, and the surprise's picture.
    /// The game prefabs are the story games' (StoryGamePrefabs); the sprites are blank placeholders.
    /// </summary>
    public static class MinigamesScenes
    {
        /// <summary>The scene of ContentType.Minigames in the content database.</summary>
        public const string SceneName = "Minigames";

        /// <summary>
        /// Only records the builder under the scene name; nothing is created until EngineHost runs
        /// it.
        /// </summary>
        public static void Register()
        {
            EngineHost.RegisterScene(SceneName, MinigamesScene);
        }

        static Sprite Picture(string name)
        {
            // A new 8x8 texture used whole, with its pivot at the centre; the name is set so the
            // sprites of one list can be told apart.
            var sprite = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }

        static List<Sprite> Pictures(string name, int count)
        {
            // Names run from name0 upward, so Pictures("card", 7) gives card0 to card6.
            return Enumerable.Range(0, count).Select(i => Picture(name + i)).ToList();
        }

        static T Handler<T>(Transform parent, string name) where T : BaseMinigameHandler
        {
            // The object is made inactive before the component is added, so the handler's Awake
            // waits. Because its own active flag is false, it stays inactive even after the root
            // is activated.
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        static void MinigamesScene()
        {
            // the 2D games' orthographic camera, as the story player's
            new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" }.GetComponent<Camera>().orthographic = true;
            var root = new GameObject("Minigames");
            root.SetActive(false);
            var games = root.AddComponent<StoryGameReferenceContainer>();
            StoryGamePrefabs.AddTo(games, root.transform);

            var memory = Handler<MemGameHandler>(root.transform, "Memory");
            memory.GamePrefab = games.GetGamePrefab(StoryGameType.Memory).GetComponent<StoryPlayer.MemoryGame.MemGameAsset>();
            memory.CardImages = Pictures("card", 7);
            memory.PowerUpBackSprite = Pictures("power", 1);
            // Level i gets square cells of side 2 - 0.2i, which is 2, 1.8, 1.6, 1.4 and 1.2 for
            // the five levels.
            memory.CellSizesPerLevel = Enumerable.Range(0, 5).Select(i => new Vector2(2 - i * 0.2f, 2 - i * 0.2f)).ToArray();

            var arkanoid = Handler<ArkanoidHandler>(root.transform, "Arkanoid");
            arkanoid.GamePrefab = games.GetGamePrefab(StoryGameType.Arkanoid).GetComponent<StoryPlayer.Arkanoid.ArkanoidGameAsset>();
            // Three block kinds, each taking one hit (Health 1).
            arkanoid.BlockSpriteList = Pictures("block", 3).Select(p => new ArkanoidBlockInfo { BlockImage = p, Health = 1 }).ToList();
            arkanoid.PaddleImages = Pictures("paddle", 1);
            arkanoid.BallImages = Pictures("ball", 1);
            arkanoid.ProjectileSprite = Picture("projectile");
            arkanoid.Lives = 3;
            arkanoid.ItemScore = 10;

            var bucket = Handler<BucketGameHandler>(root.transform, "Bucket");
            // The bucket handler's settings are private, so they are written by field name, and
            // each name must match a field of BucketGameHandler.
            StartScenes.Set(bucket, "m_GamePrefab", games.GetGamePrefab(StoryGameType.Bucket).GetComponent<StoryPlayer.BucketGame.BucketGameAsset>());
            StartScenes.Set(bucket, "m_TargetScore", 10);
            StartScenes.Set(bucket, "m_GoodItemScore", 1);
            StartScenes.Set(bucket, "m_BadItemScore", 1);
            StartScenes.Set(bucket, "m_PaddleImages", Pictures("paddle", 1));
            StartScenes.Set(bucket, "m_GoodImages", Pictures("good", 3));
            StartScenes.Set(bucket, "m_BadImages", Pictures("bad", 2));
            StartScenes.Set(bucket, "m_PowerBackSprite", Pictures("power", 1));
            StartScenes.Set(bucket, "m_BackItemRotationSpeed", new RandomValue());
            StartScenes.Set(bucket, "m_MovimentFuzzyness", new RandomValue());

            var screen = root.AddComponent<SurpriseryMinigamesRenderer>();
            // The screen's handlers are in this order: block breaker, bucket, memory.
            screen.Handlers = new List<BaseMinigameHandler> { arkanoid, bucket, memory };
            screen.SurpriseSprite = new GameObject("Surprise").AddComponent<SpriteRenderer>();
            screen.SurpriseSprite.transform.SetParent(root.transform, false);
            root.SetActive(true);
        }
    }
}
