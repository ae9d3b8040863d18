/*
 * Holds one blendshape target for a binding: renderer, blendshape index and a weight that defaults
 * to 1.
 */
using System;
using UnityEngine;

namespace PeldaNor
{
    [Serializable]
    public class ActionUnitBindingTarget
    {
        [HideInInspector]
        public string Name;
        public SkinnedMeshRenderer Renderer;
        public int BlendshapeIndex;
        public float Weight = 1;
    }
}
