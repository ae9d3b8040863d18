/*
 * Editor-creatable asset bundling an audio clip with loop, volume and pitch settings, defaulting
 * to volume 1 and pitch 1.
 */
using UnityEngine;

namespace PeldaNor {
    [CreateAssetMenu(fileName = "AudioClipSetting", menuName = "AudioClipSetting", order = 1)]
    public class AudioClipSetting : ScriptableObject {
        public AudioClip Clip;
        public bool Loop;
        public float Volume = 1f;
        public float Pitch = 1f;
    }


}
