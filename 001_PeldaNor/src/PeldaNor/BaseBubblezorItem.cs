using System.Collections;
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// A bubble of the Bubblezor grid. Fired from the cannon it flies along the aimed ray, bouncing
    /// off "Border" walls, until it reaches a fixed item (OnAdd with that item) or anything else
    /// (added at the root where it stopped). Pops and falls play out before it goes back to the
    /// ObjectFactory pool.
    /// </summary>
    public abstract class BaseBubblezorItem : MonoBehaviour, IBubblezorItem
    {
        public AudioClip OnDestroyAudio;
        public AudioClip OnSpecialAudio;
        public float Speed = 20f;
        public float Radius = 0.5f;
        public float RecycleDelay = 0.5f;

        protected Animator m_Animator;
        protected AudioSource m_Audio;
        protected Collider2D m_Collider;
        /// <summary>
        /// Special bubbles keep their animator running once fixed; plain ones switch it off.
        /// </summary>
        protected bool m_IgnoreDisable;

        private RaycastHit2D m_Target;
        private Vector2 m_Direction;
        private int m_Bounces;

        public SpriteRenderer SRenderer { get; private set; }
        public BubbleState State { get; private set; }
        public Hex Hex { get; private set; }

        public abstract BubbleItemType Type { get; }

        protected abstract string TriggerName { get; }

        public virtual void Initialize()
        {
            if (m_Animator == null)
                m_Animator = GetComponent<Animator>();
            if (SRenderer == null)
                SRenderer = GetComponent<SpriteRenderer>();
            if (m_Audio == null)
                m_Audio = GetComponent<AudioSource>();
            if (m_Collider == null)
                m_Collider = GetComponent<Collider2D>();

            if (m_Animator != null)
                m_Animator.SetTrigger(TriggerName);
        }

        public void SetState(BubbleState state)
        {
            State = state;
            if (m_Animator != null)
                m_Animator.enabled = state != BubbleState.FIXED || m_IgnoreDisable;
            // Only a fixed bubble is a target for aiming and flight.
            if (m_Collider != null)
                m_Collider.enabled = state == BubbleState.FIXED;
        }

        /// <summary>
        /// Binds the item to a grid cell (or to none while it waits in the cannon) at the local
        /// position given.
        /// </summary>
        public void BindItemToHex(Hex parent, Vector2 pos)
        {
            Hex = parent;
            if (parent != null)
                parent.Item = this;
            transform.localPosition = pos;
        }

        public void PlayAudio(AudioClip clip)
        {
            if (clip != null && m_Audio != null)
                m_Audio.PlayOneShot(clip);
        }

        public abstract void OnAdd(IBubblezorItem item);

        public abstract void DoSpecial();

        /// <summary>
        /// Pops in place, or drops when it fell off the grid, then returns to the pool.
        /// </summary>
        public virtual void Recycle(ExplosionType exp)
        {
            PlayAudio(OnDestroyAudio);
            SetState(BubbleState.DESTROYED);
            if (exp == ExplosionType.DISCONNECT)
                m_Animator.SetTrigger("Fall");
            else
                m_Animator.SetTrigger("Burst");
            StartCoroutine(EndRecycle());
        }

        protected IEnumerator EndRecycle()
        {
            yield return new WaitForSeconds(RecycleDelay);
            Hex = null;
            if (ObjectFactory.Instance != null)
                ObjectFactory.Instance.Recycle(this, 0f);
            else
                Destroy(gameObject);
        }

        /// <summary>
        /// Starts the flight from pos toward the point the cannon's ray hit.
        /// </summary>
        public void Shoot(Vector3 pos, RaycastHit2D hitInfo)
        {
            transform.position = pos;
            SetState(BubbleState.MOVING);
            m_Bounces = 0;
            Aim(pos, hitInfo);
        }

        private void Aim(Vector2 from, RaycastHit2D hit)
        {
            m_Target = hit;
            Vector2 to = hit ? hit.point : from;
            m_Direction = (to - from).sqrMagnitude > 0f ? (to - from).normalized : Vector2.left;
        }

        protected virtual void Update()
        {
            if (State != BubbleState.MOVING)
                return;

            Vector2 pos = transform.position;
            Vector2 stop = m_Target ? m_Target.point - m_Direction * Radius : pos;
            Vector2 remaining = stop - pos;
            float step = Speed * Time.deltaTime;

            // Still short of the contact point: keep flying.
            if (Vector2.Dot(remaining, m_Direction) > step)
            {
                transform.position = (Vector3)(pos + m_Direction * step) + Vector3.forward * transform.position.z;
                return;
            }

            transform.position = new Vector3(stop.x, stop.y, transform.position.z);
            Land(stop);
        }

        private void Land(Vector2 stop)
        {
            Transform hitTransform = m_Target ? m_Target.transform : null;
            if (hitTransform != null && hitTransform.CompareTag("Border") && m_Bounces < 8)
            {
                // Off the wall along the reflected ray, toward whatever that ray meets.
                m_Bounces++;
                Vector2 reflected = Vector2.Reflect(m_Direction, m_Target.normal);
                RaycastHit2D next = Physics2D.Raycast(stop, reflected, 100f);
                m_Target = next;
                m_Direction = reflected.normalized;
                if (next)
                    return;
            }

            BaseBubblezorItem touched = hitTransform != null ? hitTransform.GetComponent<BaseBubblezorItem>() : null;
            if (touched != null && touched.State == BubbleState.FIXED && touched.Hex != null)
            {
                OnAdd(touched);
            }
            else
            {
                SetState(BubbleState.FIXED);
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new BubbleAddRootEvent { Toucher = this, Position = transform.position });
            }
        }
    }
}
