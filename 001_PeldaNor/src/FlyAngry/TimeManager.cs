/*
 * Keeps one instance that measures frame and fixed-step deltas from Time.time and stores a time
 * scale per ClockGroup, pushing scale changes to every IClock registered in that group. Clocks
 * register under their Group and read the static deltas, multiplying them by their own scale. The
 * negative execution order runs this Update before scripts with default order. SetGroupTimeScale
 * applies a scale at once or ramps it in 0.2-second steps through a coroutine. Pause and Resume
 * forward to every registered clock, and while paused, scale changes are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

namespace FlyAngry
{
    /// <summary>
    /// Handles all everything related to timing in planes, allows us to slow down specific components, because an uniform slowdown would be jarring on the eyes
    /// </summary>
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(-100)]
    public class TimeManager : MonoBehaviour
    {
        public static float TimeScale { get; private set; }
        public static float CurrentTime { get; private set; }
        /// <summary>
        /// Time.time follows Unity's Time.timeScale, so these deltas do too. The first Update
        /// measures from 0 because _Lastime starts at 0.
        /// </summary>
        public static float DeltaTime { get; private set; }
        public static float FixedDeltaTime { get; private set; }
        private float _LastFixedTime;
        private float _Lastime;

        private Dictionary<ClockGroup, List<IClock>> _ClockList;
        private Dictionary<ClockGroup, float> _GroupTimeScale;

        /// <summary>
        /// Only one ramp runs at a time; any SetGroupTimeScale call that gets past the pause check
        /// stops it.
        /// </summary>
        Coroutine _DelayedCR;

        protected static TimeManager _instance;

        protected static bool _instantiated;

        public bool Paused { get; private set; }
        /// <summary>
        /// The first instance claims the static slot; any later one destroys its GameObject and
        /// skips Initialize.
        /// </summary>
        public virtual void Awake()
        {
            if (!_instantiated)
            {
                _instance = this;
                _instantiated = true;
            }
            else
            {
                Destroy(gameObject);
                return;
            }

            Initialize();
        }


        protected virtual void Initialize()
        {
            _ClockList = new Dictionary<ClockGroup, List<IClock>>();
            _GroupTimeScale = new Dictionary<ClockGroup, float>();
            _GroupTimeScale.Add(ClockGroup.Flier, 1);
            _GroupTimeScale.Add(ClockGroup.World, 1);         
            TimeScale = 1;
        }

        /// <summary>
        /// Clears the static slot only if it belongs to this instance, so destroying a duplicate
        /// leaves the live one in place.
        /// </summary>
        void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
                _instantiated = false;
            }
        }

        public static bool InstanceExists
        {
            get
            {
                return _instantiated;
            }
        }

        /// <summary>
        /// Creates the manager on first use. AddComponent runs Awake immediately, so _instance is
        /// set by the time it is returned.
        /// </summary>
        public static TimeManager Instance
        {
            get
            {
                if (!_instantiated)
                {
                    GameObject obj = new GameObject(typeof(TimeManager).Name);
                    obj.AddComponent<TimeManager>();
                }
                return _instance;
            }
        }

        void Update()
        {
            DeltaTime = Time.time - _Lastime;
            _Lastime = Time.time;
        }

        void FixedUpdate()
        {
            // Inside FixedUpdate, Time.time returns the fixed-step time, so this is the interval
            // between fixed steps.
            FixedDeltaTime = Time.time - _LastFixedTime;
            _LastFixedTime = Time.time;
        }


        /// <summary>
        /// Ignored while paused; negative values clamp to 0.
        /// </summary>
        public void SetTimeScale(float tScale)
        {
            if (Paused)
                return;
            TimeScale = tScale;

            if (TimeScale < 0)
                TimeScale = 0;
        }



        /// <summary>
        /// Creates the group's list the first time a clock of that group registers.
        /// </summary>
        public void Register(IClock clock)
        {
            if (!_ClockList.ContainsKey(clock.Group))
            {
                _ClockList.Add(clock.Group, new List<IClock>());
            }
            _ClockList[clock.Group].Add(clock);
        }

        public void UnRegister(IClock clock)
        {
            if (clock == null)
                return;

            if (_ClockList.ContainsKey(clock.Group))
            {
                _ClockList[clock.Group].Remove(clock);
            }
        }


        /// <summary>
        /// A group not yet stored only has its scale recorded, and no clocks are notified. A stored
        /// group with no registered clocks keeps its old scale. Otherwise, a delay of 0 applies the
        /// scale immediately and any other delay starts a ramp.
        /// </summary>
        public void SetGroupTimeScale(ClockGroup group, float newScale, float delay = 0)
        {
            if (Paused)
                return;

            if (_DelayedCR != null)
            {
                StopCoroutine(_DelayedCR);
                _DelayedCR = null;
            }

            if (!_GroupTimeScale.ContainsKey(group))
            {
                _GroupTimeScale.Add(group, newScale);
            }
            else if (_ClockList.ContainsKey(group))
            {
                if (delay == 0)
                {
                    _GroupTimeScale[group] = newScale;
                    for (int i = 0; i < _ClockList[group].Count; i++)
                        _ClockList[group][i].SetClockScale(newScale);
                }
                else
                {
                    // The ramp starts from the stored scale, which may be a midway value left by a
                    // cancelled ramp.
                    _DelayedCR = StartCoroutine(DelayedSetGroupTimeScale(group, _GroupTimeScale[group], newScale, delay));
                }
            }
        }

        /// <summary>
        /// Each 0.2-second step moves an equal amount. For example, going from 1 to 0.5 over 1
        /// second takes 5 steps of 0.1: 0.9, 0.8, 0.7, 0.6, 0.5. When the two scales are equal, one
        /// pass sets the value and the loop ends.
        /// </summary>
        IEnumerator DelayedSetGroupTimeScale(ClockGroup group, float prevScale, float newScale, float delay)
        {
            var cScale = prevScale;

            var step = 0.2f;
            var steps = delay / step;

            float scaleStep = Mathf.Abs(newScale - prevScale) / steps;
            do
            {
                cScale = Mathf.MoveTowards(cScale, newScale, scaleStep);
                _GroupTimeScale[group] = cScale;
                for (int i = 0; i < _ClockList[group].Count; i++)
                    _ClockList[group][i].SetClockScale(cScale);
                // WaitForSeconds uses scaled time, so Unity's Time.timeScale stretches the ramp.
                yield return new WaitForSeconds(step);
            }
            while (cScale != newScale);
        }

        /// <summary>
        /// Returns 0 while paused, so a clock initialized during a pause starts stopped. An unknown
        /// group is stored at 1.
        /// </summary>
        public float GetGroupTimeScale(ClockGroup group)
        {
            if (Paused)
                return 0;

            if (!_GroupTimeScale.ContainsKey(group))
            {
                _GroupTimeScale.Add(group, 1);
            }
            return _GroupTimeScale[group];
        }

        [ShowInInspector]
        public void Pause()
        {
            if (Paused)
                return;

            Debug.LogError("Pausing clocks...");
            Paused = true;
            foreach (var kpair in _ClockList)
            {
                var list = kpair.Value;
                for (int i = 0; i < list.Count; i++)
                {
                    list[i].Pause();
                }
            }
        }

        [ShowInInspector]
        public void Resume()
        {
            if (!Paused)
                return;

            Paused = false;
            Debug.LogError("Resuming clocks...");
            foreach (var kpair in _ClockList)
            {
                var list = kpair.Value;
                for (int i = 0; i < list.Count; i++)
                {
                    list[i].Resume();
                }
            }
        }
    }
}
