/*
 * Base component for a face-tracked mask. It creates the mask's UI from a prefab, reads the
 * tracker each frame and turns one action unit into mouth-open or mouth-closed calls. Initialize
 * must run before Start, since Show parents the UI under _UiTransform and Update reads _Tracker.
 * OnMouthOpen and OnMouthClose record the state on the store's selected mask and drive the "Mouth"
 * animator bool; subclasses call base first, then add sound. OnDisable and OnDestroy stop audio
 * and hide or destroy the UI.
 */
using PeldaNor;
using UnityEngine;

namespace Cynero.MK.Ralvovik
{
    public class RalvovikBaseMask : MonoBehaviour
    {
        [SerializeField] protected AudioSource AudioSource;
        public AudioClip MaskSound;
        [SerializeField] private GameObject _UiPrefab;
        protected Animator Animator;

        private RalvovikStore _Store;

        protected GameObject UiGameObject;

        [HideInInspector]
        public GameObject FunFactGameObject;

        private VisageTrackerInitializer _Tracker;
        private Transform _UiTransform;

        public void Initialize(VisageTrackerInitializer tracker, Transform uiTransform)
        {
            _Tracker = tracker;
            _UiTransform = uiTransform;
        }

        public virtual void Start()
        {
            if(AudioSource != null && MaskSound != null)
                AudioSource.clip = MaskSound;

            // RalvovikStore must already exist, or OnMouthOpen/OnMouthClose fail when they reach
            // _Store.
            _Store = RalvovikStore.Instance;
            Show();
        }

        public virtual void OnEnable()
        {
        }

        private void Show()
        {
            gameObject.SetActive(true);

            //Instantiate ui gameobject
            UiGameObject = Instantiate(_UiPrefab, Vector3.zero, Quaternion.identity, _UiTransform);
            // The instantiate position is in world space; zeroing localPosition places the UI at
            // its parent's origin.
            UiGameObject.GetComponent<RectTransform>().localPosition = Vector3.zero;
            Animator = UiGameObject.GetComponent<Animator>();
        }

        private void Update()
        {
            // Nothing is sent while tracking is lost, so the last mouth state stays as it was.
            if (!_Tracker.CurrentTracker.IsTracking)
                return;

            // The threshold is strict: a value of 0.7 calls OnMouthOpen, while 0.65 or less calls
            // OnMouthClose. One of the two runs on every tracked frame, so overrides must tolerate
            // repeated calls.
            if (_Tracker.CurrentTracker.ActionUnits[4].Value > .65f)
            {
                OnMouthOpen();
            }
            else
            {
                OnMouthClose();
            }
        }

        public virtual void OnMouthOpen()
        {
            _Store.SelectedMask.MouthIsOpen = true;
            Animator.SetBool("Mouth", true);
        }

        public virtual void OnMouthClose()
        {
            _Store.SelectedMask.MouthIsOpen = false;
            Animator.SetBool("Mouth", false);
        }

        private void OnDestroy()
        {
            Destroy(UiGameObject);
            Destroy(FunFactGameObject);
        }

        /// <summary>
        /// After a disable the source holds no clip until a subclass assigns one again.
        /// </summary>
        private void OnDisable()
        {
            if (AudioSource != null)
            {
                AudioSource.Pause();
                AudioSource.Stop();
                AudioSource.clip = null;
            }
            if (UiGameObject != null)
                UiGameObject.SetActive(false);
        }

        public void SetMute(bool isMute)
        {
            // Only muting has an effect; SetMute(false) does not restart audio.
            if (isMute && AudioSource != null)
            {
                AudioSource.Stop();
            }
        }
    }
}
