/*
 * Holds four tunable float settings in one shared component, with no behavior of its own.
 */
using TaltaZo;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace EmojiMusic.UI {
    public class PlayListCardElemMacros : Singleton<PlayListCardElemMacros> {
        public float z_delta = 1000f;
        public float scale_delta = 1f;
        public float rotation_delta = 90f;
        public float center_threashold = 1.15f;
    }
}
