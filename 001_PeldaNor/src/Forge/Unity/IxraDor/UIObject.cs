/*
 * Base for UI elements that appear and disappear through Animator triggers when an Animator is
 * present, or by setting CanvasGroup alpha and the active state directly when not. Canvas,
 * CanvasGroup and Animator are fetched lazily and cached, and IsVisible is mirrored into an
 * animator bool when the controller defines one. OnEnable zeroes alpha on every enable, so an
 * element stays invisible until Show or an animation raises it. Completion goes up the hierarchy
 * by SendMessageUpwards unless a subclass overrides it.
 */
using System.Linq;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// Base class for any UI Object. All animations are here.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class UIObject : MonoBehaviour
    {
        protected Canvas _myCanvas;
        protected CanvasGroup _myCanvasGroup;
        protected Animator _myAnimator;
        protected bool _isVisible = false;

        protected const string TRIGGER_SHOW_NAME = "TriggerShow";
        protected const string TRIGGER_HIDE_NAME = "TriggerHide";
        protected const string BOOL_ISVISIBLE_NAME = "IsVisible";

        public Canvas Canvas
        {
            get
            {
                if (_myCanvas == null)
                {
                    // GetComponentInParent checks this object first, then its ancestors.
                    _myCanvas = this.GetComponentInParent<Canvas>();
                }
                return _myCanvas;
            }
        }

        public RectTransform RectTransform { get => this.transform as RectTransform; }

        public CanvasGroup CanvasGroup
        {
            get
            {
                if (_myCanvasGroup == null)
                {
                    _myCanvasGroup = GetComponent<CanvasGroup>();
                }

                if (_myCanvasGroup == null)
                {
                    Debug.LogWarningFormat("Canvas Group missing on UI Object {0}. Addding one to it.", name);
                    _myCanvasGroup = gameObject.AddComponent<CanvasGroup>();
                }

                return _myCanvasGroup;
            }
        }

        /// <summary>
        /// When no Animator exists the cache stays null and every access queries again.
        /// </summary>
        public Animator Animator => (_myAnimator == null) ? _myAnimator = GetComponent<Animator>() : _myAnimator;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value != _isVisible)
                {
                    _isVisible = value;
                }

                // Reads the cached field, so the bool is written only after the Animator property
                // has filled that cache.
                if (null != _myAnimator)
                {
                    if (_myAnimator.parameters.Any(acp => acp.name == BOOL_ISVISIBLE_NAME))
                    {
                        _myAnimator.SetBool(BOOL_ISVISIBLE_NAME, _isVisible);
                    }
                }
            }
        }

        private void OnEnable()
        {
            CanvasGroup.alpha = 0;
        }

        public virtual void Show()
        {
            IsVisible = true;

            // Activating first matters, because OnEnable zeroes alpha, which the else branch then
            // sets to 1.
            gameObject.SetActive(true);
            if (Animator != null)
            {
                TriggerAnimation(TRIGGER_SHOW_NAME);
            }
            else
            {
                CanvasGroup.alpha = 1;
            }
        }

        public virtual void Hide()
        {
            IsVisible = false;

            // With an Animator, this method neither deactivates the object nor changes alpha.
            if (Animator != null)
            {
                TriggerAnimation(TRIGGER_HIDE_NAME);
            }
            else
            {
                CanvasGroup.alpha = 0;
                gameObject.SetActive(false);
            }
        }

        public void TriggerAnimation(string triggerName)
        {
            // Unlike Show and Hide, this does not check for a missing Animator.
            this.gameObject.SetActive(true);
            Animator.ResetTrigger(triggerName);
            Animator.SetTrigger(triggerName);
        }

        protected virtual void OnAnimationCompleted()
        {
            try
            {
                // A root object has no parent, and the resulting exception is caught and ignored,
                // as is any other exception.
                this.transform.parent.SendMessageUpwards("OnAnimationCompleted", SendMessageOptions.DontRequireReceiver);
            }
            catch
            {
            }
        }

        private void PlaySFX(AudioClipEnum sfxValue)
        {
            AudioManager.Instance.PlayAndDestroySFX(sfxValue);
        }
    }
}
