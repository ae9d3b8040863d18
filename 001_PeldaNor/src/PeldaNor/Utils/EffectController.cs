/*
 * Base for effects driven by an interpolation value from 0 to 1, normally pushed in by
 * MasterEffectsController through ApplyChanges.
 */
using System;
using UnityEngine;

namespace PeldaNor.Utils
{
    public abstract class EffectController : MonoBehaviour
    {
        [Range(0.0f, 1.0f)]
        public float Interpolation = 1.0f;
        public bool OverrideMaster;
        private float m_OldInterpolation;

        public abstract void ApplyChanges(float interpolation);

        void Start()
        {
            m_OldInterpolation = Interpolation;
        }

        void Update()
        {
            // Applies its own Interpolation only when OverrideMaster is set and the value has
            // moved by more than 0.001.
            if (Math.Abs(Interpolation - m_OldInterpolation) > 0.001f && OverrideMaster)
            {
                ApplyChanges(Interpolation);
                m_OldInterpolation = Interpolation;
            }
        }
    }
}
