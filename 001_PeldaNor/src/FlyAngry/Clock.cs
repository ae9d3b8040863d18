/*
 * Scales time for one game object. InitalizeClock registers the clock with TimeManager under a
 * group, wraps each Animator, ParticleSystem and AudioSource on this object and its children in a
 * clock component, and then pushes the group's current scale into them. Every frame the clock
 * multiplies TimeManager's deltas by its own scale, and it adds to ClockTime only in fixed steps.
 * Pause saves the current scale and drops it to zero, and Resume restores it.
 * ParticleClockComponent records the particle system's starting speed once and always rescales
 * from that value, so repeated scale changes don't stack.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlyAngry
{
    /// <summary>
    /// Determines how much of a class or gameobject is time dependent, this let slowdown individual objects
    /// </summary>
    public class Clock : MonoBehaviour, IClock
    {
        public float TimeScale { get { return _TimeScale; } private set { _TimeScale = value; } }
        public float _TimeScale;
        public bool AutoStart;
        public ClockGroup AutoStartGroup;

        /// <summary>
        /// Null until the first InitalizeClock call; SetClockScale checks for that before looping.
        /// </summary>
        private List<IClockComponent> _ClockComponents;
        private bool _Unregistered;
        /// <summary>
        /// Holds the scale saved by Pause so that Resume can restore it.
        /// </summary>
        private float _PreviousTimeScale;
        private bool _Paused;
        private bool _Registered;

        private void Start()
        {
            if (AutoStart)
                InitalizeClock(AutoStartGroup);
        }

        /// <summary>
        /// Does nothing while already registered. After Unregister, calling it again registers anew
        /// and rebuilds the component list from the object's current children. Group is set before
        /// Register because TimeManager files the clock under clock.Group.
        /// </summary>
        public void InitalizeClock(ClockGroup group)
        {
            if (_Registered)
                return;

            _Registered = true;
            DeltaTime = 0;
            FixedDeltaTime = 0;
            ClockTime = 0;
            Group = group;
            TimeManager.Instance.Register(this);
            if (_ClockComponents != null)
                _ClockComponents.Clear();
            else
                _ClockComponents = new List<IClockComponent>();

            // GetComponentsInChildren also returns components on this object itself and, by
            // default, only those on active objects.
            Animator[] animators = this.gameObject.GetComponentsInChildren<Animator>();

            for (int i = 0; i < animators.Length; i++)
            {
                _ClockComponents.Add(new AnimatorClockComponent(this, animators[i]));
            }

            ParticleSystem[] particles = this.gameObject.GetComponentsInChildren<ParticleSystem>();

            for (int i = 0; i < particles.Length; i++)
            {
                _ClockComponents.Add(new ParticleClockComponent(this, particles[i]));
            }

            AudioSource[] sources = this.gameObject.GetComponentsInChildren<AudioSource>();

            for (int i = 0; i < sources.Length; i++)
            {
                _ClockComponents.Add(new AudioSourceClockComponent(this, sources[i]));
            }
            // Applies the group's scale to the new components; TimeManager returns 0 for it while
            // paused.
            SetClockScale(TimeManager.Instance.GetGroupTimeScale(group));
        }

        /// <summary>
        /// Sets the scale back to 1 so that wrapped components run at normal speed once detached
        /// from their group.
        /// </summary>
        public void Unregister()
        {
            TimeManager.Instance.UnRegister(this);
            _Registered = false;
            SetClockScale(1);
        }

        /// <summary>
        /// Zeroes the counters and sets TimeScale to 1 without calling AdjustProperties, so wrapped
        /// components keep the last scale applied. Unity also calls a method with this name in the
        /// editor when the component is added or reset.
        /// </summary>
        public void Reset()
        {
            DeltaTime = 0;
            FixedDeltaTime = 0;
            ClockTime = 0;
            TimeScale = 1f;  
        }

        /// <summary>
        /// Negative input is clamped, e.g. SetClockScale(-2) leaves TimeScale at 0 and every
        /// component receives 0.
        /// </summary>
        public void SetClockScale(float cScale)
        {
            TimeScale = cScale;

            if (TimeScale < 0)
                TimeScale = 0;

            // scale values
            if (_ClockComponents != null && _ClockComponents.Count > 0)
            {
                for (int i=0;i<_ClockComponents.Count;i++)
                {
                    _ClockComponents[i].AdjustProperties(TimeScale);
                }
            }
        }  

        private void Update()
        {
            // For example, a TimeManager delta of 0.02 at scale 0.5 gives 0.01.
            DeltaTime = TimeManager.DeltaTime * this.TimeScale;              
        }

        void FixedUpdate()
        {
            // ClockTime grows by the scaled fixed step, so it advances at the physics rate, not
            // the frame rate.
            FixedDeltaTime = TimeManager.FixedDeltaTime * this.TimeScale;
            ClockTime += this.FixedDeltaTime;
        }

        void OnDestroy()
        {
            // Keeps a second OnDestroy from unregistering again.
            if (_Unregistered)
                return;
            _Unregistered = true;
            TimeManager.Instance.UnRegister(this);
        }

        public void Pause()
        {
            if (_Paused)
                return;

            _Paused = true;
            // The scale is saved before it becomes 0. Resume overwrites any SetClockScale call
            // made while paused.
            _PreviousTimeScale = TimeScale;
            SetClockScale(0);
        }

        public void Resume()
        {
            if (!_Paused)
                return;
            _Paused = false;
            SetClockScale(_PreviousTimeScale);
        }

        public ClockGroup Group { get; set; }
        public float DeltaTime { get; private set; }
        public float FixedDeltaTime { get; private set; }
        public float ClockTime { get; private set; }
      
    }

    /// <summary>
    /// Base for wrappers that pair a Clock with one Unity component; AdjustProperties does nothing
    /// unless a subclass overrides it.
    /// </summary>
    public abstract class ClockComponent<T> : IClockComponent where T : Component
    {
        public T Component { get; protected set; }
        public Clock Clock { get; protected set; }

        /// <summary>
        /// Exposes the wrapped component as a plain object through IClockComponent.
        /// </summary>
        object IClockComponent.Component
        {
            get
            {
                return this.Component;
            }
        }

        public ClockComponent(Clock clock, T component)
        {
            this.Clock = clock;
            this.Component = component;
        }      

        public virtual void AdjustProperties(float timeScale)
        {
        }
    }

    public class ParticleClockComponent : ClockComponent<ParticleSystem>
    {
        private float _Speed;

        public ParticleClockComponent(Clock clock, ParticleSystem component) : base(clock, component)
        {
            // Captured once at construction. With a base speed of 1, scale 0.5 followed by scale 2
            // gives a speed of 2, not 1.
            this._Speed = component.main.simulationSpeed;
        }

        public override void AdjustProperties(float timeScale)
        {
            // Unity objects that have been destroyed compare equal to null, so a removed particle
            // system is skipped.
            if (this.Component!=null)
            {
                // main is a module struct; setting a property on this copy still writes through to
                // the particle system.
                var main = this.Component.main;
                main.simulationSpeed = _Speed * timeScale;
            }
        }
    }
}
