/*
 * Drives a face mask's animation and sound from the first blend shape weight of a skinned mesh.
 * Start caches the AudioSource and calls Show, which activates the object, copies a texture and
 * alpha from an attached ModelProperties onto the face material, and finds an Animator if none is
 * assigned. Each frame, Update compares the weight with a scaled global threshold, sets the
 * Animator's "Play" bool and calls OnMouthOpen or OnMouthClosed, which start or stop the mask
 * sound. SetMute and OnDisable also stop audio.
 */
using UnityEngine;

namespace Emoji
{
    public class EmojiBaseMask : MonoBehaviour
    {
        public Material faceMaterial;
        public TextAsset Bindings;
        public AudioClip MaskSound;
        public string modelName;

        /// <summary>
        /// Scales the global mouth threshold: with 2 here and a global value of 10, the cutoff is a
        /// blend shape weight of 20.
        /// </summary>
        [Range(1, 20)] 
        public float thresholdAnimMultiplier = 1f;
        [Space(20)]
        public Animator anim;
        public SkinnedMeshRenderer skinnedMeshRend;
        /// <summary>
        /// When true, weights above the cutoff trigger the open branch instead of weights below it.
        /// </summary>
        [SerializeField] private bool invertAnimationCondition;

        private AudioSource _AudioSource;
        private bool _IsMute;

        public void Start()
        {
            _AudioSource = GetComponent<AudioSource>();
            Show();
        }
        public void Show()
        {
            gameObject.SetActive(true);
            var mp = GetComponent<ModelProperties>();
            if (mp != null)
            {
                var tex = mp.texture;
                if (tex != null)
                {
                    // Writes to the Material object itself, so any renderer sharing it shows the
                    // new texture and alpha.
                    faceMaterial.mainTexture = tex;
                    var color = faceMaterial.color;
                    color.a = mp.faceAlpha;
                    faceMaterial.color = color;
                }
            }

            if (anim == null)
            {
                anim = GetComponentInChildren<Animator>();
            }
        }
        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void OnDisable()
        {
            if (_AudioSource != null)
            {
                _AudioSource.Pause();
                _AudioSource.Stop();
                _AudioSource.clip = null;
            }
        }

        void Update()
        {
            if (skinnedMeshRend != null && anim != null)
            {
                if (invertAnimationCondition == false)
                {
                    if (skinnedMeshRend.GetBlendShapeWeight(0) < thresholdAnimMultiplier * Globals.VisageAuConfigs.thresholdAnimationMouth)
                    {
                        // Reading first means the parameter is only written when the state
                        // actually changes.
                        if (anim.GetBool("Play") == false) anim.SetBool("Play", true);
                        OnMouthOpen();
                    }
                    else
                    {
                        if (anim.GetBool("Play")) anim.SetBool("Play", false);
                        OnMouthClosed();
                    }
                }
                else
                {
                    if (skinnedMeshRend.GetBlendShapeWeight(0) > thresholdAnimMultiplier * Globals.VisageAuConfigs.thresholdAnimationMouth)
                    {
                        if (anim.GetBool("Play") == false) anim.SetBool("Play", true);
                        OnMouthOpen();
                    }
                    else
                    {
                        if (anim.GetBool("Play")) anim.SetBool("Play", false);
                        OnMouthClosed();
                    }
                }
            }
        }

        public void SetMute(bool isMute)
        {
            _IsMute = isMute;
            // Unmuting does not resume playback; the clip starts again on the next OnMouthOpen.
            if (isMute && _AudioSource != null) _AudioSource.Stop();
        }

        public virtual void OnMouthOpen()
        {
            // The isPlaying check keeps the clip from restarting every frame while the mouth stays
            // open.
            if (_AudioSource != null && _AudioSource.isPlaying == false && MaskSound != null && !_IsMute)
            {
                _AudioSource.clip = MaskSound;
                _AudioSource.Play();
            }
        }

        public virtual void OnMouthClosed()
        {
            if (_AudioSource != null)
            {
                _AudioSource.Stop();
            }
        }
    }
}
