using PeldaNor;
using StoryPlayer;
using StoryPlayer.CreateYourOwnStory;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNorPlayer
{
    /// <summary>
    /// The customizable story root of the story player's scene, as Unity would load it: the player,
    /// the customization store, the create-your-own-story delegate with its image, path and text
    /// choice screens, and the Story Makers host with its avatar and local surprise databases.
    /// </summary>
    public static class CustomizableStoryScenes
    {
        /// <summary>The words the typed-text option refuses (an inspector list in the scene).</summary>
        public static readonly string[] ProfanityFilterStrings = { "stupid", "idiot", "ugly", "dumb", "shut" };

        /// <summary>Fills root (inactive) with the Story Makers host over a customizable player.</summary>
        public static StoryMakerContentRenderer BuildStoryMakerHost(GameObject root)
        {
            var content = StoryPlayerScenes.BuildPlayer(root);
            var host = root.AddComponent<StoryMakerContentRenderer>();
            host.StoryPlayerContentRenderer = content;
            host.CreateYourOwnStoryDelegate = AddCustomization(root, content, ProfanityFilterStrings);
            host.AvatarDatabase = AvatarDatabase();
            host.LocalSurpriseDatabase = StoryMakerScenes.LocalSurpriseDatabase();
            // The library is in the scene too, so that a story finished here is saved to the shelf.
            root.AddComponent<StoryMakersLibraryStore>().AvatarDatabase = host.AvatarDatabase;
            return host;
        }

        /// <summary>The avatar pictures a child picks from (one blank picture per avatar here).</summary>
        public static StoryMakersAvatarDatabase AvatarDatabase()
        {
            var database = ScriptableObject.CreateInstance<StoryMakersAvatarDatabase>();
            database.Images = new System.Collections.Generic.List<StoryMakerAvatarImage>();
            for (int i = 0; i < 4; i++)
            {
                var texture = new Texture2D(8, 8);
                database.Images.Add(new StoryMakerAvatarImage { Sprite = Sprite.Create(texture, new Rect(0, 0, 8, 8), new Vector2(.5f, .5f)) });
            }
            ((ISerializationCallbackReceiver)database).OnAfterDeserialize();
            return database;
        }

        /// <summary>Adds the customization store and the CYOS delegate with its choice screens under root.</summary>
        public static CreateYourOwnStoryDelegate AddCustomization(GameObject root, StoryPlayerContentRenderer content, string[] profanityFilterStrings)
        {
            root.AddComponent<StoryCustomizationStore>();

            var canvas = Add<Canvas>(root, "Customization");
            var imageChoice = Add<StoryImageChoiceRenderer>(canvas.gameObject, "Image choice");
            imageChoice.NextImageButton = Add<Button>(imageChoice.gameObject, "Next");
            imageChoice.PreviousImageButton = Add<Button>(imageChoice.gameObject, "Previous");
            imageChoice.SelectImageButton = Add<Button>(imageChoice.gameObject, "Select");
            imageChoice.CurrentImage = Add<Image>(imageChoice.gameObject, "Image");
            imageChoice.Title = Add<Text>(imageChoice.gameObject, "Title");
            imageChoice.Root = imageChoice.GetComponent<RectTransform>();
            imageChoice.NextImageButton.onClick.AddListener(imageChoice.GoToNextImage);
            imageChoice.PreviousImageButton.onClick.AddListener(imageChoice.GoToPreviousImage);
            imageChoice.SelectImageButton.onClick.AddListener(imageChoice.ChooseCurrentImage);

            var pathChoice = Add<StoryPathBranchChoiceRenderer>(canvas.gameObject, "Path choice");
            pathChoice.TitleRenderer = Add<Text>(pathChoice.gameObject, "Title");
            pathChoice.Root = pathChoice.GetComponent<RectTransform>();
            pathChoice.Option1Renderer = Add<StoryPathBranchChoiceOptionRenderer>(pathChoice.gameObject, "Option 1");
            pathChoice.Option2Renderer = Add<StoryPathBranchChoiceOptionRenderer>(pathChoice.gameObject, "Option 2");
            foreach (var option in new[] { pathChoice.Option1Renderer, pathChoice.Option2Renderer })
            {
                option.TitleRenderer = Add<Text>(option.gameObject, "Title");
                option.OptionImageRenderer = Add<Image>(option.gameObject, "Image");
                option.gameObject.AddComponent<Button>().onClick.AddListener(option.SelectOption);
            }

            var textChoice = Add<StoryTextChoiceRenderer>(canvas.gameObject, "Text choice");
            textChoice.Container = textChoice.GetComponent<RectTransform>();
            textChoice.OptionIconSprites = new Sprite[3];
            textChoice.OptionIconTexts = new[] { "A", "B", "C" };
            textChoice.ProfanityFilterStrings = profanityFilterStrings;
            textChoice.DoneButton = Add<Button>(textChoice.gameObject, "Done");
            textChoice.DoneButton.targetGraphic = textChoice.DoneButton.gameObject.AddComponent<Image>();
            Add<Text>(textChoice.DoneButton.gameObject, "Label");
            var option0 = Add<StoryTextChoiceOptionRenderer>(Child(textChoice.gameObject, "Options"), "Option");
            option0.OptionDisplayTextRenderer = Add<Text>(option0.gameObject, "Text");
            option0.CustomTextInputField = Add<InputField>(option0.gameObject, "Input");
            option0.CustomTextInputField.placeholder = Add<Text>(option0.CustomTextInputField.gameObject, "Placeholder");
            option0.CustomTextInputField.textComponent = Add<Text>(option0.CustomTextInputField.gameObject, "Typed");
            // Persistent calls, so that each option cloned from this one calls itself.
            StoryMakerScenes.WireEndEdit(option0.CustomTextInputField, option0, "UserFinishedInputEdit", false);
            option0.OptionIconImageRenderer = Add<Image>(option0.gameObject, "Icon");
            option0.OptionIconTextRenderer = Add<Text>(option0.gameObject, "Icon text");
            option0.InputFieldLimitReminder = Add<Text>(option0.gameObject, "Limit");
            option0.InputFieldLimitStringFormat = "{0}/12";
            option0.ProfanityFilterRemainder = Child(option0.gameObject, "Not that word");
            StoryMakerScenes.Wire(option0.gameObject.AddComponent<Button>(), option0, "SelectOption");
            textChoice.BaseOptionRendererer = option0;

            var cyos = root.AddComponent<CreateYourOwnStoryDelegate>();
            cyos.StoryRenderer = root.GetComponent<StoryRenderer>();
            cyos.StoryCustomizationRootCanvas = canvas;
            cyos.StoryImageChoiceRenderer = imageChoice;
            cyos.StoryPathBranchChoiceRenderer = pathChoice;
            cyos.StoryTextChoiceRenderer = textChoice;
            content.CreateYourOwnStoryDelegate = cyos;
            return cyos;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        static T Add<T>(GameObject parent, string name) where T : Component
        {
            return Child(parent, name).AddComponent<T>();
        }
    }
}
