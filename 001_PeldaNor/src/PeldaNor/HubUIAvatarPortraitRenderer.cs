/*
 * Shows the active child's portrait, name and star count, observing UserManagerStore for changes.
 * Start registers with the store, records the star count, and fades the star badge in after 1 s.
 * Refresh reloads only the portrait on ChildAvatarChanged; on other events it also resets the
 * name, showing the localized GUEST_NAME for guests, and updates the star text when the count has
 * changed.
 */
using System.Collections;
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class HubUIAvatarPortraitRenderer : FluxBaseRenderer
    {
        [SerializeField]
        private Image _ImgPortrait;

        [SerializeField]
        private Text _TextName;

        [SerializeField]
        private GameObject _StarCountView;

        [SerializeField]
        private Text _StarCountText;

        private bool _Unregistered;

        /// <summary>
        /// -1 until Start reads the real count.
        /// </summary>
        private int _CurStarCount = -1;

        private UserManagerStore _Store;

        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance;
            _Store.RegisterObserver(this);

            // The badge stays hidden until ShowStars fades it in.
            _StarCountView.gameObject.SetActive(false);
            _CurStarCount = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.CurrentStarCount;
            _StarCountText.text = _CurStarCount.ToString();

            StartCoroutine(ShowStars());
        }

        private IEnumerator ShowStars()
        {
            _StarCountText.gameObject.SetActive(false);

            yield return new WaitForSeconds(1f);
            
            _StarCountView.SetActive(true);

            UnityEngine.UI.Image img = _StarCountView.GetComponent<UnityEngine.UI.Image>();
            Color c = img.color;
            c.a = 0;
            img.color = c;

            // Alpha rises by 0.05 each frame from 0, so the fade takes about 20 frames; the text
            // appears only once it is done.
            while (c.a < 1) {
                c.a += .05f;
                img.color = c;

                yield return new WaitForEndOfFrame();
            }

            _StarCountText.gameObject.SetActive(true);
        }

        private void OnDestroy()
        {
            // Unregisters through the cached store, and only while a store instance still exists.
            if (!_Unregistered && FluxBaseMonoBehaviourStore<UserManagerStore>.InstanceExists)
            {
                _Store.UnregisterObserver(this);
            }
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if(refreshEvent is ChildAvatarChanged)
            {
                _ImgPortrait.LoadSpriteIntoImage(_Store.CurrentChild.Avatar.ImgPortrait);
                // An avatar change refreshes the portrait only and skips the name and star
                // updates.
                return;
            }
            else if (refreshEvent is MKHubRefreshPortrait) {
                // Re-reads the star count, then continues into the name and portrait refresh
                // below.
                _CurStarCount = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.CurrentStarCount;
                _StarCountText.text = _CurStarCount.ToString();
            }

            if (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest)
            {
                _ImgPortrait.LoadSpriteIntoImage(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.Avatar.ImgPortrait);
                _TextName.SetText(UnitySingleton<MKLanguageManager>.Instance.GetTextValue("GUEST_NAME"));
            }
            else
            {
                _TextName.text = _Store.CurrentChild.Avatar.Name.SetText();
                _ImgPortrait.LoadSpriteIntoImage(_Store.CurrentChild.Avatar.ImgPortrait);
            }

            // The text is rewritten only when the store's count differs from the cached one.
            if (_CurStarCount != FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.CurrentStarCount)
            {
                _CurStarCount = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.CurrentStarCount;
                _StarCountText.text = _CurStarCount.ToString();
            }
        }
    }
}
