/*
 * Effect that switches each listed GameObject on or off by comparing its threshold Value with the
 * interpolation, using the entry's chosen condition.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace PeldaNor.Utils
{
    [ExecuteInEditMode]
    public class GameObjectStateController : EffectController
    {
        [Serializable]
        public class GameObjectStateEntry
        {
            [Range(0.0f, 1.0f)]
            public float Value;
            public Condition Condition;
            public GameObject Target;
        }

        /// <summary>
        /// Read as "Value &lt;condition&gt; interpolation": Less with a Value of 0.3 activates the
        /// target when the interpolation is above 0.3, for example 0.5.
        /// </summary>
        public enum Condition
        {
            Less = 0,
            Equal = 1,
            Bigger = 2,
            LessOrEqual = 3,
            BiggerOrEqual = 4
        }
        public List<GameObjectStateEntry> GameObjestsList = new List<GameObjectStateEntry>();

        public override void ApplyChanges(float interpolation)
        {
            foreach (var go in GameObjestsList)
            {
                // Each entry is set on every call, so this controller both turns targets on and
                // turns them off.
                switch (go.Condition)
                {
                    case Condition.Less:
                        go.Target.gameObject.SetActive(go.Value < interpolation);
                        break;
                    case Condition.Equal:
                        // An exact float comparison: the target is active only when the
                        // interpolation equals Value exactly.
                        go.Target.gameObject.SetActive(go.Value == interpolation);
                        break;
                    case Condition.Bigger:
                        go.Target.gameObject.SetActive(go.Value > interpolation);
                        break;
                    case Condition.LessOrEqual:
                        go.Target.gameObject.SetActive(go.Value <= interpolation);
                        break;
                    case Condition.BiggerOrEqual:
                        go.Target.gameObject.SetActive(go.Value >= interpolation);
                        break;
                }
            }
        }
    }
}
