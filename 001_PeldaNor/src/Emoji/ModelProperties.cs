/*
 * Inspector settings for one model: a depth-mask flag, a texture and a face alpha value.
 */
using UnityEngine;

namespace Emoji {
    public class ModelProperties : MonoBehaviour {
        public bool hasDepthMask;
        public Texture texture;
        public float faceAlpha;

    }
}
