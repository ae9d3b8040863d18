/*
 * An asset describing one emoji: its name, its button and unlocked sprites, its mouth-open audio,
 * the QR codes and star price that unlock it, and the mask prefab spawned for it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Emoji {
    [CreateAssetMenu(fileName = "New Emoji", menuName = "Emoji/New Emoji", order = 2)]

    public class EmojiScriptable : ScriptableObject {
        /// <summary>
        /// 'new' hides Object.name, so this field, not the asset name, is what EmojiScroller's name
        /// lookup compares.
        /// </summary>
        public new string name;
        public bool isLocked;
        /// <summary>
        /// A runtime property separate from the serialized isLocked field; cards read Locked for
        /// the overlay and for the click action.
        /// </summary>
        public bool Locked {
            get;
            set;
        }
        public Sprite UnlockedSprite {
            get {
                return unlockedSprite;
            }
        }
        public AudioClip OpenMouthAudio {
            get {
                return openMouthAudio;
            }
        }
        public Sprite buttonSprite;
        [SerializeField]
        private Sprite unlockedSprite;
        [SerializeField]
        private AudioClip openMouthAudio;
        /// <summary>
        /// qr code to unlock
        /// </summary>
        public List<string> qrCode = new List<string>();
        /// <summary>
        /// stars to unlock
        /// </summary>
        public int price = 10;
        public GameObject Prefab;
    }

}
