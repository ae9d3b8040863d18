/*
 * Lazily created singleton holding one AudioSource that other components play through. The first
 * read of Instance builds a GameObject with both components. Awake, which runs during
 * AddComponent, records it as the instance.
 */
using UnityEngine;

namespace PeldaNor
{
    public class SharedAudioSource : MonoBehaviour
    {
        static SharedAudioSource instance;
        static bool isInstantiated = false;

        public static SharedAudioSource Instance
        {
            get
            {
                if (!isInstantiated)
                {
                    // AddComponent runs Awake at once, so instance is already set when the getter
                    // returns.
                    Instantiate();
                }

                return instance;
            }
        }

        static void Instantiate()
        {
            GameObject sharedAudioSource = new GameObject("Shared AudioSource");
            sharedAudioSource.AddComponent<SharedAudioSource>();
            sharedAudioSource.AddComponent<AudioSource>();
        }

        void Awake()
        {
            SharedAudioSource.isInstantiated = true;
            SharedAudioSource.instance = this;
        }

        void OnDestroy()
        {
            // Only the registered instance resets the statics, so the next Instance read after it
            // is destroyed builds a fresh object.
            if (SharedAudioSource.isInstantiated && SharedAudioSource.instance == this)
            {
                SharedAudioSource.isInstantiated = false;
                SharedAudioSource.instance = null;
            }
        }
    }
}
