/*
 * Drives a set of effects and animator parameters from one interpolation value. When Interpolation
 * changes by more than 0.001, UpdateEffects passes it to every effect and sets each listed
 * animator float to the curve evaluated at Interpolation times Time. A change of Time instead
 * reshapes the curve so its last key sits at the new time. Because it runs in edit mode, inspector
 * edits take effect outside play mode.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace PeldaNor.Utils
{
    [ExecuteInEditMode]
    public class MasterEffectsController : MonoBehaviour
    {

        public List<EffectController> Effects;
        [Range(0.0f, 1.0f)]
        public float Interpolation = 1.0f;
        public float Time = 2.0f;
        public AnimationCurve Curve;
        public List<AnimatorParameterController> AnimatorController;
        private float m_OldInterpolation, m_OldTime;

        void Start()
        {
            m_OldInterpolation = Interpolation;
            m_OldTime = Time;
            // The curve is reshaped before the initial animator values are taken from it.
            SetTimeCurve();

            foreach (var animController in AnimatorController)
            {
                var animator = animController.gameObject.GetComponent<Animator>();
                if (animator != null)
                    foreach (var parameter in animController.Parameters)
                    {
                        // Start sets only the animators; effects keep their own state until the
                        // first change.
                        animator.SetFloat(parameter, Curve.Evaluate(Interpolation * Time));
                    }
            }
        }

        void Update()
        {
            if (System.Math.Abs(Interpolation - m_OldInterpolation) > 0.001f)
                UpdateEffects();

            if (System.Math.Abs(Time - m_OldTime) > 0.001f)
            {
                SetTimeCurve();
                m_OldTime = Time;
            }

        }

        public void UpdateEffects()
        {

            foreach (var e in Effects)
            {
                // Every effect is called, whatever its OverrideMaster flag.
                e.ApplyChanges(Interpolation);
            }

            foreach (var animController in AnimatorController)
            {
                var animator = animController.gameObject.GetComponent<Animator>();
                if (animator != null)
                    foreach (var parameter in animController.Parameters)
                    {
                        // For example, Interpolation 0.5 with Time 2 evaluates the curve at 1.0.
                        float value = Curve.Evaluate(Interpolation * Time);
                        animator.SetFloat(parameter, value);
                    }
            }
            // Stored after applying, so Update calls this only once per change.
            m_OldInterpolation = Interpolation;
        }

        void SetTimeCurve()
        {
            var keys = Curve.keys;

            if (keys.Length > 1)
            {
                // Moves the last key to time Time and gives it the second key's value; with
                // exactly two keys, that is the last key's own value. A curve with one key or none
                // is left unchanged.
                keys[keys.Length - 1] = new Keyframe(Time, keys[1].value);
                Curve = new AnimationCurve(keys);
            }
        }
    }
}
