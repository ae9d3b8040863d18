/*
 * Shows the star tank HUD: a bar filled from the store's share of available bubbles, plus up to
 * three star animators lit from that share. It registers with the store on Start and unregisters
 * once on destroy. Each Refresh recalculates the fill and toggles the animators. The first game
 * start event slides the tank in. When that slide finishes, and after every pan end event, it
 * dispatches the star anchors so other code can target the stars.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class StarTankRenderer : FluxBaseRenderer
    {
        public Image ImageBar;
        public RectTransform StarTank;
        public List<Animator> AnimatorList;

        /// <summary>
        /// These hashes are compared with the current state's short name hash to detect the resting
        /// on and off states.
        /// </summary>
        private static int OnState = Animator.StringToHash ("Tank_star_ON");    // Tank_star_ON
        private static int OffState = Animator.StringToHash("Tank_star_Off");    // Tank_star_Off
        
        private BubblezorStore m_Store;
        private bool m_Uregistered;
        private ColoredBubble m_CurrentBubble;
        private RaycastHit2D hitInfo;
        private bool m_Deployed;

        // Use this for initialization
        void Start()
        {
            this.m_Store = FluxBaseMonoBehaviourStore<BubblezorStore>.Instance;
            this.m_Store.RegisterObserver(this);
            this.StarTank.gameObject.SetActive(false);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            // Deploys only once, on the first game start event; later refreshes just update the
            // bar and stars.
            if (!this.m_Deployed && refreshEvent != null && refreshEvent is BubbleGameStartEvent)
            {
                this.StartDeploy();
            }
            var rate = Mathf.Clamp01((float) m_Store.AvailableBubbles / m_Store.MaxBubbles);
            
            this.ImageBar.fillAmount = rate;
            // Each quarter of fill lights one star, capped at three. A rate of 0.6 gives 2.4,
            // which is cast to 2 stars. A full tank gives 4, which is clamped to 3.
            var nowOnStar = (int) Mathf.Clamp((rate / 0.25f), 0, 3);
            
            // Assumes AnimatorList holds at least three animators.
            for (var i = 0; i < 3; i++)
                this.ToggleAnimator(this.AnimatorList[i], i < nowOnStar);
            
            if (refreshEvent is BubblePanEndEvent)
            {
                SendStarAnchors();
            }
        }

        public void StartDeploy()
        {
            this.m_Deployed = true;
            // Starts the tank 200 units right of its current anchor, then tweens it to x = 0 over
            // 1.5 seconds. Anchors are sent only after it has landed.
            this.StarTank.anchoredPosition += Vector2.right * 200f;
            this.StarTank.gameObject.SetActive(true);
            this.StarTank.DOAnchorPosX(0f, 1.5f)
                .OnComplete(this.SendStarAnchors);

        }

        void SendStarAnchors()
        {
            var info = new StarTankInfo();
            
            for (var i = 0; i < this.AnimatorList.Count; i++)
            {
                var ancTransform = AnimatorList[i].gameObject.GetComponent<RectTransform>();
                // Positions are expressed relative to the main camera's parent, so receivers get
                // them in that space. The first star's world position is also kept.
                var anchor = Camera.main.transform.parent.InverseTransformPoint(ancTransform.transform.position); 
                info.StarPositions.Add(anchor);
                if (i == 0)
                {
                    info.WorldPosition = ancTransform.transform.position;
                }
            }
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_BUBBLE_STARTANK_ANCHORS{StarTankInfo = info});
        }
        
        public void ToggleAnimator(Animator animator, bool toggle)
        {
            // Fires a trigger only from the opposite resting state, so repeated refreshes don't
            // retrigger an animation that is playing or already finished.
            if (toggle)
            {
                if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == StarTankRenderer.OffState)
                {
                    animator.enabled = true;
                    animator.SetTrigger("Plus_Star");
                    StartCoroutine(DisableAnimator(animator, StarTankRenderer.OnState));
                }
            }

            if (!toggle)
            {
                if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == StarTankRenderer.OnState)
                {
                    animator.enabled = true;
                    animator.SetTrigger("Minus_Star");
                    StartCoroutine(DisableAnimator(animator, StarTankRenderer.OffState));
                }
            }
        }

        /// <summary>
        /// Polls every frame until the target state is reached, then disables the animator so it
        /// stays still until toggled again.
        /// </summary>
        IEnumerator DisableAnimator(Animator animator, int state)
        {
            do
            {
                yield return null;
            } while (animator.GetCurrentAnimatorStateInfo(0).shortNameHash != state);

            animator.enabled = false;
        }

        // Update is called once per frame
        void Update()
        {
           
        }

        private void OnDestroy()
        {
            // The flag limits unregistration to a single attempt.
            if (!this.m_Uregistered)
            {
                this.m_Uregistered = true;
                if (this.m_Store != null)
                {
                    this.m_Store.UnregisterObserver(this);
                }
            }
        }
    }


    /// <summary>
    /// Carries the star anchors dispatched by the renderer: the positions relative to the camera's
    /// parent, plus the first star's world position.
    /// </summary>
    public class StarTankInfo
    {
        public List<Vector3> StarPositions;
        public Vector3 WorldPosition;

        public StarTankInfo()
        {
            StarPositions = new List<Vector3>();
        }
    }
    
}
