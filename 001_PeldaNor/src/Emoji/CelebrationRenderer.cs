/*
 * Plays the unlock celebration while the emoji store is in its celebration view. Each store
 * refresh in that state turns on the root, sets the unlocked emoji's sprite and starts a two-stage
 * timed animation. About ten seconds later it dispatches CelebrationFinished, which the store
 * handles by returning to the main view with the new emoji selected.
 */
using DG.Tweening;
using FluxUnity;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Emoji
{
    public class CelebrationRenderer : FluxBaseRenderer
    {
        public GameObject Root;

        private EmojiStore _Store;
        /// <summary>
        /// Set on the first OnDestroy so the store is never asked to unregister this observer
        /// twice.
        /// </summary>
        private bool _Unregistered = false;

        [SerializeField] private Image _UnlockedImage;

        [SerializeField] private GameObject _FirstAnimation;
        [SerializeField] private GameObject _SecondAnimation;

        /// <summary>
        /// Cached on the first Play run and reused on later runs.
        /// </summary>
        private DOTweenAnimation[] _AnimList;

        private void Start()
        {
            _Store = EmojiStore.Instance;
            _Store.RegisterObserver(this);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            bool isViewActive = _Store.State == EmojiMenuState.CelebrationView;

            // Both the state and a non-null unlocked emoji are required. Every refresh that passes
            // this test starts another Play coroutine.
            if (isViewActive && _Store.UnlockedEmoji != null)
            {
                Root.SetActive(isViewActive);
                _UnlockedImage.sprite = _Store.UnlockedEmoji.UnlockedSprite;
                StartCoroutine(Play());
            }
            else
            {
                Root.SetActive(false);
            }
        }

        private IEnumerator Play()
        {
            _FirstAnimation.SetActive(true);
            _SecondAnimation.SetActive(false);

            // The first animation shows alone for three seconds.
            yield return new WaitForSeconds(3.0f);

            _FirstAnimation.SetActive(false);
            _SecondAnimation.SetActive(true);

            // The second animation is activated before the lookup because GetComponentsInChildren
            // skips inactive objects by default.
            if(_AnimList == null)
            {
                _AnimList = _SecondAnimation.GetComponentsInChildren<DOTweenAnimation>();
            }

            foreach(DOTweenAnimation anim in _AnimList)
            {
                anim.DORestart();
            }

            // Seven more seconds of the second stage, so ten seconds in all before the store is
            // told.
            yield return new WaitForSeconds(7.0f);

            EMDispatcher.Instance.Dispatch(new CelebrationFinished());
        }

        void OnDestroy()
        {
            if (!_Unregistered)
            {
                _Unregistered = true;

                // _Store stays null if Start never ran.
                if (_Store != null)
                {
                    _Store.UnregisterObserver(this);
                }
            }
        }
    }
}
