/*
 * Drives the avatar picker screen: it builds one tile per image in the avatar database, tracks the
 * highlighted tile, checks the typed name with the profanity checker and reveals the close button
 * only once both a tile and a non-empty name are present. Pressing close hands the chosen image
 * index and name to the callback from the last Show call. Show has to run before anything indexes
 * the tile list, because tiles are created there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class StoryMakersAvatarSelectionRenderer : MonoBehaviour
    {
        public StoryMakersAvatarDatabase AvatarDatabase;
        public Animator Animator;
        public string BoolAnimatorParamString = "Avatar_Selection";
        public GameObject CloseButton;
        public StoryMakersAvatarItemSelectionRenderer BaseItemSelectionRenderer;
        public RectTransform AvatarItemsParent;
        public InputField AvatarNameInputField;
        public ProfanityChecker ProfanityChecker;
        public GameObject ProfanityFailederroGameObject;

        private Action<int, string> OnAvatarSelected = delegate(int a, string b) {  };
        
        /// <summary>
        /// Tiles are kept and reused across shows; a tile's position in this list matches its image
        /// index in the database.
        /// </summary>
        readonly List<StoryMakersAvatarItemSelectionRenderer> _avatarItemSelectionRenderers = new List<StoryMakersAvatarItemSelectionRenderer>();

        private StoryMakersAvatarItemSelectionRenderer currentItemRendererSelected;

        private void Awake()
        {
            // Name validation runs when editing ends, not on every keystroke.
            AvatarNameInputField.onEndEdit.AddListener(OnAvatarNameEndEdit);
        }

        public void HideNow()
        {
            gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Only starts the hide animation; unlike HideNow, the GameObject stays active.
        /// </summary>
        public void Hide()
        {
            Animator.SetBool(BoolAnimatorParamString, false);
        }
        
        public void Show(StoryMakersAvatar currentAvatar, Action<int, string> OnAvatarSelected)
        {
            ProfanityFailederroGameObject.gameObject.SetActive(false);
            // The stored name is put in the input before showing; the tile lookup after Show
            // relies on ShowItems having created the tiles, so ImageDatabaseIndex must lie between
            // 0 and the image count minus one.
            AvatarNameInputField.text = currentAvatar.Name;
            Show(OnAvatarSelected);
            StoryMakersAvatarItemSelectionRenderer itemRenderer = _avatarItemSelectionRenderers[currentAvatar.ImageDatabaseIndex];
            itemRenderer.Select();
            currentItemRendererSelected = itemRenderer;
            UpdateCloseButtonState();
        }

        public void Show(Action<int, string> OnAvatarSelected)
        {
            this.OnAvatarSelected = OnAvatarSelected;
            CloseButton.SetActive(false);
            gameObject.SetActive(true);
            Animator.SetBool(BoolAnimatorParamString, true);
            ShowItems();
        }

        void OnEnable()
        {
            CloseButton.SetActive(false);
        }

        void ShowItems()
        {
            // Creates only the missing tiles: with 3 images and 1 existing tile it adds two,
            // rendering Images[1] then Images[2], since Count - 1 is the new tile's position right
            // after Add.
            while (_avatarItemSelectionRenderers.Count < AvatarDatabase.Images.Count)
            {
                var itemRenderer = Instantiate(BaseItemSelectionRenderer.gameObject, AvatarItemsParent).GetComponent<StoryMakersAvatarItemSelectionRenderer>();
                _avatarItemSelectionRenderers.Add(itemRenderer);
                itemRenderer.Render(AvatarDatabase.Images[_avatarItemSelectionRenderers.Count - 1], OnAvatarItemSelected);
            }
        }

        public void OnAvatarItemSelected(StoryMakersAvatarItemSelectionRenderer avatarItemRenderer)
        {
            // Unhighlights the previous tile unless the same tile was clicked again, so reclicking
            // a tile leaves it selected.
            if (currentItemRendererSelected != null && currentItemRendererSelected != avatarItemRenderer)
            {
                currentItemRendererSelected.UnSelect();
            }
            currentItemRendererSelected = avatarItemRenderer;
            currentItemRendererSelected.Select();
            UpdateCloseButtonState();
        }

        void OnAvatarNameEndEdit(string arg0)
        {
            ValidateNameInput();
            UpdateCloseButtonState();
        }

        void ValidateNameInput()
        {
            if (!ProfanityChecker.IsPhraseValid(SelectedName))
            {
                // Clearing the text makes IsNameSet false, so the UpdateCloseButtonState call that
                // follows hides the close button.
                AvatarNameInputField.text = null;
                StartCoroutine(this.ShowProfanityInfo());
            }
        }

        IEnumerator ShowProfanityInfo()
        {
            this.ProfanityFailederroGameObject.gameObject.SetActive(true);
            yield return new WaitForSeconds(4f);
            this.ProfanityFailederroGameObject.gameObject.SetActive(false);
        }

        void UpdateCloseButtonState()
        {
            CloseButton.SetActive(IsImageSelected() && IsNameSet());    
        }

        bool IsImageSelected()
        {
            return currentItemRendererSelected != null;
        }

        bool IsNameSet()
        {
            return !string.IsNullOrEmpty(SelectedName);
        }

        string SelectedName => AvatarNameInputField.text;

        public void ProcessCloseButtonClick()
        {
            // Reports the highlighted tile's database index with the current input text, then
            // hides the button until a new selection or name edit enables it again.
            OnAvatarSelected.Invoke(currentItemRendererSelected.AvatarDatabaseIndex, SelectedName);
            CloseButton.SetActive(false);
        }
    }
}
