/*
 * Describes one story page as serialized data: its identity, background, elements and navigation
 * buttons, plus one description per game kind for game pages. Type says whether the page is a
 * game, and GameType says which kind; the Game property uses both to return the matching
 * description. The Is… properties are named in the Inspect attributes beside the game fields.
 * Story, Index and SharedElements are filled at runtime and not saved.
 */
using AdvancedInspector;
using ArabicSupport;
using System;
using UnityEngine;
using StoryPlayer;

namespace PeldaNor.StoryPlayer
{
    [Serializable]
    public class StoryPage
    {
        /// <summary>
        /// One static size shared by every page, 1920 × 1080, read by the move animations and for
        /// sizing backgrounds; changing it affects all pages.
        /// </summary>
        [HideInInspector] public static StoryElementSize Size = new StoryElementSize {Width = 1920, Height = 1080};

        public string Name;

        public string Id;

        [NonSerialized] public Story Story;

        /// <summary>
        /// Not serialized, so it stays zero until set at runtime; ToString shows it when the page
        /// has no name.
        /// </summary>
        [NonSerialized] public int Index;

        public StoryPageKind Type;

        [Inspect("IsGame")] public StoryGameKind GameType;

        public StoryImageResource BackgroundImage;

        public StoryImageFitMode BackgroundImageFit;

        public StoryAudioResource BackgroundMusic;

        /// <summary>
        /// Starts empty rather than null, so the page renderer can loop over it without a check.
        /// </summary>
        [NonSerialized] public StoryElement[] SharedElements = new StoryElement[0];

        [SerializeField] public StoryElement[] Elements;

        /// <summary>
        /// A milestone page is recorded in the reader's progress when reached, and reading resumes there.
        /// </summary>
        public bool IsMilestone;

        /// <summary>
        /// The three navigation buttons are shown unless turned off.
        /// </summary>
        public bool ShowNextButton = true;

        public bool ShowPreviousButton = true;

        public bool ShowCloseButton = true;

        [Inspect("IsBucketGame")] public StoryBucketGame BucketGame;

        [Inspect("IsMemoryGame")] public StoryMemoryGame MemoryGame;

        [Inspect("IsPaintingGame")] public StoryPaintingActivity PaintingGame;

        [Inspect("IsQuizzGame")] public StoryQuizGame QuizzGame;

        [Inspect("IsWhackGame")] public StoryWhacGame WhacGame;

        [Inspect("IsArkanoidGame")] public StoryArkanoidGame ArkanoidGame;

        [Inspect("IsPaintingGame")] public StoryDrawingActivityGame DrawingActivityGame;

        [Inspect("IsJigsawPuzzleGame")] public StoryJigsawPuzzleGame JigsawPuzzleGame;

        [Inspect("IsSlidePuzzleGame")] public StorySlidePuzzleGame SlidePuzzleGame;

        /// <summary>
        /// The game description that GameType names; null on a page that is not a game.
        /// </summary>
        public IStoryGame Game
        {
            get
            {
                // A page whose Type is not Game returns null, even when GameType and its game
                // field are set.
                if (!IsGame) return null;
                switch (GameType)
                {
                    case StoryGameKind.Bucket: return BucketGame;
                    case StoryGameKind.Memory: return MemoryGame;
                    case StoryGameKind.Quizz: return QuizzGame;
                    case StoryGameKind.Arkanoid: return ArkanoidGame;
                    case StoryGameKind.JigsawPuzzle: return JigsawPuzzleGame;
                    case StoryGameKind.SlidePuzzle: return SlidePuzzleGame;
                    case StoryGameKind.DrawingActivity: return DrawingActivityGame;
                    case StoryGameKind.Whac: return WhacGame;
                    // Kinds without a case here return null.
                    default: return null;
                }
            }
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Name))
            {
                return Name;
            }
            // An unnamed page falls back to its index and both kinds, so pages can still be told
            // apart in logs.
            return $"[StoryPage: Index={Index}, Kind={Type}, GameKind={GameType}]";
        }

        public bool IsGame
        {
            // Only the page kind decides this; the Is… game checks below compare GameType alone
            // and do not require IsGame.
            get { return Type == StoryPageKind.Game; }
        }

        public bool IsBucketGame
        {
            get { return GameType == StoryGameKind.Bucket; }
        }

        public bool IsMemoryGame
        {
            get { return GameType == StoryGameKind.Memory; }
        }

        public bool IsPaintingGame
        {
            get { return GameType == StoryGameKind.DrawingActivity; }
        }

        public bool IsWhackGame
        {
            get { return GameType == StoryGameKind.Whac; }
        }

        public bool IsArkanoidGame
        {
            get { return GameType == StoryGameKind.Arkanoid; }
        }

        public bool IsQuizzGame
        {
            get { return GameType == StoryGameKind.Quizz; }
        }
    }
}
