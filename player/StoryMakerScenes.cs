/*
 * Builds the Story Makers entry scene in code, registered with EngineHost by name so that loading
 * it runs StoryMakerScene. That builder creates the library store, the surprise image loader and
 * the canvas with its StoryMakersScene and three renderers: the shelf, the avatar picker and story
 * creation. Each object is kept inactive while its fields are set and only then activated. Item
 * templates sit under an inactive Prefabs child. Buttons on objects that may be cloned are wired
 * through PersistentCall or PersistentEndEdit components rather than runtime listeners, because
 * Instantiate does not copy listeners added at runtime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PeldaNor;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNorPlayer
{
    /// <summary>
    /// The Story Makers content's entry scene, as Unity would load it: the library store, and
    /// StoryMakersScene with its shelf, avatar picker and story creation screens (surprise, its
    /// name, the story template and the cover), their buttons wired as the scene holds them.
    /// </summary>
    public static class StoryMakerScenes
    {
        /// <summary>The entry scene of ContentType.StoryMaker in the content database.</summary>
        public const string SceneName = "StoryMaker";

        /// <summary>The words the name fields refuse (an inspector list in the scene).</summary>
        public static readonly string[] ProfanityWords = { "stupid", "idiot", "ugly", "dumb", "shut" };

        public static void Register()
        {
            // Only the name and the builder delegate are stored here; StoryMakerScene runs when
            // the engine loads SceneName.
            EngineHost.RegisterScene(SceneName, StoryMakerScene);
        }

        /// <summary>The toys a child has from the start, beside the unlocked surprises (one blank picture each).</summary>
        public static StoryMakersLocalSurpriseDatabase LocalSurpriseDatabase()
        {
            // Each call makes a new database with its own blank sprites, so the image loader and
            // the surprise selection each hold a separate instance.
            var database = ScriptableObject.CreateInstance<StoryMakersLocalSurpriseDatabase>();
            var surprises = new List<StoryMakersLocalSurprise>();
            foreach (var id in new[] { "Robot", "Teddy", "Rocket" })
                surprises.Add(new StoryMakersLocalSurprise { ID = id, Image = Blank() });
            StartScenes.Set(database, "Surprises", surprises.ToArray());
            // Called by hand, as Unity would after reading serialized data, so that anything the
            // database derives from its Surprises array is ready before use.
            database.OnAfterDeserialize();
            return database;
        }

        /// <summary>The story templates a child picks from: story files of the project's StreamingAssets.</summary>
        public static StoryMakersCatalogStoryTemplate[] StoryTemplates()
        {
            var folder = Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", "StoryMakers");
            return new[]
            {
                new StoryMakersCatalogStoryTemplate { Name = "Forest", URL = new Uri(Path.Combine(folder, "forest", "story.json")).AbsoluteUri },
                new StoryMakersCatalogStoryTemplate { Name = "Playground", URL = new Uri(Path.Combine(folder, "playground", "story.json")).AbsoluteUri },
                new StoryMakersCatalogStoryTemplate { Name = "Castle", URL = new Uri(Path.Combine(folder, "castle", "story.json")).AbsoluteUri },
            };
        }

        static void StoryMakerScene()
        {
            var avatars = CustomizableStoryScenes.AvatarDatabase();
            var storeGO = new GameObject("StoryMakersLibraryStore");
            // Unity defers Awake on an inactive object, so the avatar database is set before the
            // store's Awake runs; activating it afterwards then triggers Awake.
            storeGO.SetActive(false);
            storeGO.AddComponent<StoryMakersLibraryStore>().AvatarDatabase = avatars;
            storeGO.SetActive(true);
            // The toys' picture loader, with the local toys it shows from the start.
            var loader = new GameObject("StoryMakersSurpriseImageLoader");
            loader.SetActive(false);
            loader.AddComponent<StoryMakersSurpriseImageLoader>().LocalSurpriseDatabase = LocalSurpriseDatabase();
            loader.SetActive(true);

            // The canvas stays inactive until every renderer is assigned, so StoryMakersScene and
            // the renderers under it wake with all their references already set.
            var canvas = new GameObject("StoryMakers Canvas", typeof(RectTransform), typeof(Canvas));
            canvas.SetActive(false);
            var prefabs = Child(canvas, "Prefabs");
            // Prefabs stays inactive so the item templates under it neither show nor wake; they
            // only serve as sources for copies.
            prefabs.SetActive(false);
            var scene = canvas.AddComponent<StoryMakersScene>();
            scene.BackgroundAnimator = canvas.AddComponent<Animator>();
            scene.AvatarDatabase = avatars;
            scene.CloseSceneButton = Add<Button>(canvas, "Close");
            // The close button leaves the content, back to where the child came from.
            scene.CloseSceneButton.onClick.AddListener(ContentManager.CloseExternalContent);
            scene.ShelfRenderer = Shelf(canvas, prefabs, scene, avatars);
            scene.AvatarRenderer = AvatarSelection(canvas, prefabs, avatars);
            scene.StoryCreationRenderer = StoryCreation(canvas, prefabs);
            canvas.SetActive(true);
        }

        static StoryMakersShelfRenderer Shelf(GameObject canvas, GameObject prefabs, StoryMakersScene scene, StoryMakersAvatarDatabase avatars)
        {
            var shelf = Add<StoryMakersShelfRenderer>(canvas, "Shelf");
            shelf.Animator = shelf.gameObject.AddComponent<Animator>();
            shelf.StoryMakersScene = scene;
            shelf.AvatarDatabase = avatars;
            shelf.AvatarImageRenderer = Add<Image>(shelf.gameObject, "Avatar");
            // Tapping the avatar picture calls the shelf's OnEditAvatarButtonClicked, while Create
            // Story calls the scene's ProcessClickCreateStory.
            Wire(shelf.AvatarImageRenderer.gameObject.AddComponent<Button>(), shelf, "OnEditAvatarButtonClicked");
            Wire(Add<Button>(shelf.gameObject, "Create Story"), scene, "ProcessClickCreateStory");
            shelf.CreateYourFirstStory = Child(shelf.gameObject, "Create Your First Story");
            shelf.ItemParent = Child(shelf.gameObject, "Books").GetComponent<RectTransform>();

            // The book template lives under Prefabs; its Wire targets point into the book's own
            // hierarchy, so a cloned book calls its own ProcessClick and ProcessRemoveClick.
            var book = Add<StoryMakersShelfItemRenderer>(prefabs, "Book");
            book.BookTitleCharacters = Add<Text>(book.gameObject, "Characters");
            book.BookTitleStoryName = Add<Text>(book.gameObject, "Story Name");
            book.BookByWho = Add<Text>(book.gameObject, "By");
            book.AvatarImageRenderer = Add<Image>(book.gameObject, "Avatar");
            book.SurpriseImageRenderer = Add<Image>(book.gameObject, "Surprise");
            Wire(book.gameObject.AddComponent<Button>(), book, "ProcessClick");
            Wire(Add<Button>(book.gameObject, "Remove"), book, "ProcessRemoveClick");
            shelf.BaseItemRenderer = book;
            return shelf;
        }

        static StoryMakersAvatarSelectionRenderer AvatarSelection(GameObject canvas, GameObject prefabs, StoryMakersAvatarDatabase avatars)
        {
            var picker = Add<StoryMakersAvatarSelectionRenderer>(canvas, "Avatar Selection");
            picker.AvatarDatabase = avatars;
            picker.Animator = picker.gameObject.AddComponent<Animator>();
            var close = Add<Button>(picker.gameObject, "Done");
            Wire(close, picker, "ProcessCloseButtonClick");
            // The renderer keeps the Done button's GameObject rather than the Button component.
            picker.CloseButton = close.gameObject;
            picker.AvatarItemsParent = Child(picker.gameObject, "Avatars").GetComponent<RectTransform>();
            picker.AvatarNameInputField = NameField(picker.gameObject);
            picker.ProfanityChecker = Profanity(picker.gameObject);
            // Like the name field and checker, this hint object belongs to the picker, which
            // decides when to show it.
            picker.ProfanityFailederroGameObject = Child(picker.gameObject, "Not that word");

            var item = Add<StoryMakersAvatarItemSelectionRenderer>(prefabs, "Avatar");
            item.AvatarImageRenderer = item.gameObject.AddComponent<Image>();
            item.SelectionAnimator = item.gameObject.AddComponent<Animator>();
            Wire(item.gameObject.AddComponent<Button>(), item, "ProcessButtonClick");
            picker.BaseItemSelectionRenderer = item;
            return picker;
        }

        static StoryMakersStoryCreationRenderer StoryCreation(GameObject canvas, GameObject prefabs)
        {
            var creation = Add<StoryMakersStoryCreationRenderer>(canvas, "Story Creation");
            creation.Animator = creation.gameObject.AddComponent<Animator>();
            creation.BackButton = Add<Button>(creation.gameObject, "Back");
            Wire(creation.BackButton, creation, "ReturnToPreviousStep");

            var surprises = Add<StoryMakersSurpriseSelectionRenderer>(creation.gameObject, "Surprise Selection");
            surprises.Animator = surprises.gameObject.AddComponent<Animator>();
            surprises.NextButton = Add<Button>(surprises.gameObject, "Next");
            surprises.NoToysWarning = Child(surprises.gameObject, "No Toys");
            surprises.LocalSurpriseDatabase = LocalSurpriseDatabase();
            var list = Child(surprises.gameObject, "Surprises");
            // The visible list area is 1600 by 900; the title cell below matches its width at 1600
            // by 120.
            list.GetComponent<RectTransform>().sizeDelta = new Vector2(1600, 900);
            // EnhancedScroller works through a ScrollRect on its own GameObject, so the ScrollRect
            // is added first.
            list.AddComponent<ScrollRect>();
            surprises.Scroller = list.AddComponent<EnhancedScroller>();
            surprises.Scroller.scrollDirection = EnhancedScroller.ScrollDirectionEnum.Vertical;
            surprises.SurpriseItemsParent = list.GetComponent<RectTransform>();
            surprises.TitleCellView = Add<EnhancedScrollerCellView>(prefabs, "Title");
            // The scroller picks and recycles cell views by cellIdentifier, so Title and Row must
            // stay distinct.
            surprises.TitleCellView.cellIdentifier = "Title";
            surprises.TitleCellView.GetComponent<RectTransform>().sizeDelta = new Vector2(1600, 120);
            var row = Add<StoryMakersSurpriseRowRenderer>(prefabs, "Row");
            row.cellIdentifier = "Row";
            // Each row holds three toy slots, named Toy 0 to Toy 2; with the three local toys, one
            // row would fill.
            row.ItemRenderers = new StoryMakersSurpriseItemSelectionRenderer[3];
            for (int i = 0; i < row.ItemRenderers.Length; i++)
            {
                var toy = Add<StoryMakersSurpriseItemSelectionRenderer>(row.gameObject, "Toy " + i);
                toy.SurpriseImageRenderer = toy.gameObject.AddComponent<Image>();
                toy.SelectionAnimator = toy.gameObject.AddComponent<Animator>();
                Wire(toy.gameObject.AddComponent<Button>(), toy, "ProcessButtonClick");
                row.ItemRenderers[i] = toy;
            }
            surprises.BaseSurpriseRowRenderer = row;
            creation.SurpriseSelectionRenderer = surprises;

            var naming = Add<StoryMakersSurpriseNameSelectionRenderer>(creation.gameObject, "Surprise Name");
            naming.Animator = naming.gameObject.AddComponent<Animator>();
            naming.SurpriseImageRenderer = Add<Image>(naming.gameObject, "Surprise");
            naming.NextButton = Add<Button>(naming.gameObject, "Next");
            naming.NameInputField = NameField(naming.gameObject);
            // Passing true makes the end-edit call hand the typed text to OnTextInputEndEdit.
            WireEndEdit(naming.NameInputField, naming, "OnTextInputEndEdit", true);
            naming.ProfanityChecker = Profanity(naming.gameObject);
            naming.ProfanityFailederroGameObject = Child(naming.gameObject, "Not that word");
            creation.SurpriseNameSelectionRenderer = naming;

            var stories = Add<StoryMakersStorySelectionRenderer>(creation.gameObject, "Story Selection");
            stories.Animator = stories.gameObject.AddComponent<Animator>();
            stories.NextButton = Add<Button>(stories.gameObject, "Next");
            stories.Stories = StoryTemplates();
            // One item per template, in the same order, so ItemRenderers[i] stands for Stories[i];
            // each item is named after its template.
            stories.ItemRenderers = new StoryMakersStorySelectionItemRenderer[stories.Stories.Length];
            for (int i = 0; i < stories.Stories.Length; i++)
            {
                var item = Add<StoryMakersStorySelectionItemRenderer>(stories.gameObject, stories.Stories[i].Name);
                item.Animator = item.gameObject.AddComponent<Animator>();
                Wire(item.gameObject.AddComponent<Button>(), item, "ProcessClicked");
                stories.ItemRenderers[i] = item;
            }
            creation.StorySelectionRenderer = stories;

            // Only the cover's parts are assigned here; its Next button gets no wiring in this
            // builder.
            var cover = Add<StoryMakersStoryCreationCoverRenderer>(creation.gameObject, "Cover");
            cover.Animator = cover.gameObject.AddComponent<Animator>();
            cover.AvatarImageRenderer = Add<Image>(cover.gameObject, "Avatar");
            cover.SurpriseImageRenderer = Add<Image>(cover.gameObject, "Surprise");
            cover.NamesTextRenderer = Add<Text>(cover.gameObject, "Names");
            cover.InTextRenderer = Add<Text>(cover.gameObject, "In");
            cover.ByTextRenderer = Add<Text>(cover.gameObject, "By");
            cover.NextButton = Add<Button>(cover.gameObject, "Next");
            creation.StoryCoverRenderer = cover;
            return creation;
        }

        /// <summary>
        /// The input field displays through the Text it is given as textComponent and shows the
        /// placeholder Text while empty, so both children are created with it.
        /// </summary>
        static InputField NameField(GameObject parent)
        {
            var field = Add<InputField>(parent, "Name");
            field.textComponent = Add<Text>(field.gameObject, "Text");
            field.placeholder = Add<Text>(field.gameObject, "Placeholder");
            return field;
        }

        static ProfanityChecker Profanity(GameObject parent)
        {
            // The checker sits on the parent itself, not on a child, and all checkers share the
            // one ProfanityWords array by reference, so changing its contents changes every
            // checker.
            var checker = parent.AddComponent<ProfanityChecker>();
            checker.words = ProfanityWords;
            return checker;
        }

        static Sprite Blank()
        {
            // An 8 by 8 sprite covering the whole texture, with its pivot at the centre.
            return Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(.5f, .5f));
        }

        /// <summary>A button's persistent call to a method of its prefab or scene, kept across Instantiate.</summary>
        public static void Wire(Button button, MonoBehaviour target, string method)
        {
            // A component rather than an onClick listener, because Instantiate copies components
            // with their fields, while runtime listeners are not serialized.
            var call = button.gameObject.AddComponent<PersistentCall>();
            call.Button = button;
            call.Target = target;
            call.Method = method;
        }

        /// <summary>An input field's persistent end-edit call, kept across Instantiate.</summary>
        public static void WireEndEdit(InputField field, MonoBehaviour target, string method, bool withText)
        {
            var call = field.gameObject.AddComponent<PersistentEndEdit>();
            call.Field = field;
            call.Target = target;
            call.Method = method;
            // The flag decides in Awake whether the text is passed on.
            call.WithText = withText;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // Passing false keeps the local position, rotation and scale, so the new RectTransform
            // keeps its default layout relative to the parent rather than holding a world
            // position.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        static T Add<T>(GameObject parent, string name) where T : Component
        {
            // Every component added this way gets its own child GameObject named after the given
            // name.
            return Child(parent, name).AddComponent<T>();
        }
    }

    /// <summary>
    /// An input field's persistent end-edit listener, as a scene or prefab file stores it: on load
    /// it calls the named method of its target, with the text when the method takes it.
    /// </summary>
    public class PersistentEndEdit : MonoBehaviour
    {
        public InputField Field;
        public MonoBehaviour Target;
        public string Method;
        public bool WithText;

        void Awake()
        {
            // Registered in Awake, so every instance, clones included, adds its own listener when
            // it wakes.
            Field.onEndEdit.AddListener(text =>
            {
                // SendMessage calls the named method on every MonoBehaviour of the target's
                // GameObject, not only on Target, and Unity logs an error when none of them has
                // it.
                if (WithText) Target.SendMessage(Method, text);
                else Target.SendMessage(Method);
            });
        }
    }
}
