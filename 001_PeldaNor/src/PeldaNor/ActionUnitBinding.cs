using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// Drives the target blendshapes from one tracker action unit each frame: the value is mapped
    /// from Limits to 0..1, optionally inverted, smoothed over the last FilterWindowSize values,
    /// scaled by Weight and written on Unity's 0..100 blendshape scale.
    /// </summary>
    public class ActionUnitBinding : MonoBehaviour
    {
        public string Name;
        public VisageTracker Tracker;
        public string ActionUnitName;
        public Vector2 Limits = new Vector2(-1, 1);
        public bool Inverted;
        public float Weight = 1;
        public int FilterWindowSize = 6;
        public float FilterConstant = 0.3f;
        public ActionUnitBindingTarget[] Targets;

        private readonly Queue<float> _Window = new Queue<float>();
        private float _Filtered;

        private void Update()
        {
            if (Tracker == null || !Tracker.IsTracking || Tracker.ActionUnits == null || Targets == null)
                return;

            ActionUnitData actionUnit = Tracker.GetActionUnit(ActionUnitName);
            if (actionUnit == null)
                return;

            float value = Mathf.InverseLerp(Limits.x, Limits.y, actionUnit.Value);
            if (Inverted)
                value = 1f - value;

            // Moving average over the window, then blended with the last output by FilterConstant.
            _Window.Enqueue(value);
            while (_Window.Count > Mathf.Max(1, FilterWindowSize))
                _Window.Dequeue();
            float sum = 0;
            foreach (float v in _Window)
                sum += v;
            _Filtered = Mathf.Lerp(sum / _Window.Count, _Filtered, FilterConstant);

            foreach (ActionUnitBindingTarget target in Targets)
            {
                if (target != null && target.Renderer != null)
                    target.Renderer.SetBlendShapeWeight(target.BlendshapeIndex, _Filtered * Weight * target.Weight * 100f);
            }
        }
    }
}
