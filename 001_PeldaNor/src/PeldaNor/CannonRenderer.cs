/*
 * Drives the bubble cannon: while the pointer is held it aims the barrel, draws a laser preview
 * from a raycast, and fires the loaded bubble on release. Refresh reacts to store events: the
 * first game start builds the weighted bubble-type table, loads two bubbles and slides the cannon
 * in, and each reload promotes the waiting bubble and creates a new one. Two pivots alternate
 * roles so loaded bubbles never need moving. Update ignores input until the deploy tween ends,
 * while a bubble is loaded and the game is unpaused.
 */
using System.Linq;
using DG.Tweening;
using FluxUnity;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    public class CannonRenderer : FluxBaseRenderer
    {
        public float ReloadWait = 0.5f;
        public Animator RecoilAnimator;
        public Animator CannonAnimator;
        public Animator CannonBallsAnimator;
        public RectTransform RTBackButton;
        public Transform PivotOne;
        public Transform PivotTwo;
        public BoardManager BoardManager;
        public Transform CannonSupport;
        public Transform Cannon;
        public LaserHandler CannonLaser;
        public LayerMask EnabledLayers;
        public AudioClip OnFireAudio;
        public AudioClip OnReloadAudio;

        /// <summary>
        /// Store singleton this renderer registers with in Start and unregisters from once in
        /// OnDestroy.
        /// </summary>
        private BubblezorStore m_Store;
        private bool m_Uregistered;

        /// <summary>
        /// World-space pointer position from the last aim pass; Refresh sets it far off-screen so
        /// the next held frame always re-aims.
        /// </summary>
        private Vector2 m_LastTouch;
        /// <summary>
        /// End of the last useful laser segment; a release fires only when this is set, and it is
        /// cleared after firing or when the pointer is too close to the pivot.
        /// </summary>
        private Vector2? m_LastHitPoint;

        private Vector2 m_PivotPos;

        private BaseBubblezorItem m_CurrentBubble;
        private BaseBubblezorItem m_NextBubble;

        private RaycastHit2D hitInfo;

        /// <summary>
        /// The pivot holding the loaded bubble; m_NextPivot holds the waiting bubble, and SwapPivot
        /// exchanges them on each shot.
        /// </summary>
        private Transform m_CurrentPivot;
        private Transform m_NextPivot;

        /// <summary>
        /// Set only by OnDeployEnd; Update does nothing until then.
        /// </summary>
        private bool m_Deployed;

        private AudioSource m_Audio;
        /// <summary>
        /// True while the charge animation is on, so the ON and OFF triggers fire only on a state
        /// change.
        /// </summary>
        private bool m_ShootPrepare;

        /// <summary>
        /// Guards the game-start setup so a repeated BubbleGameStartEvent does not create more
        /// bubbles or redeploy.
        /// </summary>
        private bool m_FirstReload = true;

        private void Start()
        {
            m_Store = FluxBaseMonoBehaviourStore<BubblezorStore>.Instance;
            m_Store.RegisterObserver(this);

            RecoilAnimator.enabled = false;
            m_Audio = GetComponent<AudioSource>();

            // Pivot One starts as the firing pivot; SwapPivot alternates from here.
            m_CurrentPivot = PivotOne;
            m_NextPivot = PivotTwo;

            CannonSupport.gameObject.SetActive(false);

            m_LastTouch = Vector2.zero;      
        }

        /// <summary>
        /// Treats transform.position as the rectangle's center and scales rect size by lossyScale.
        /// </summary>
        public static Rect RectTransformToScreenSpace(RectTransform transform)
        {
            Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
            return new Rect((Vector2)transform.position - (size * 0.5f), size);
        }

        /// <summary>
        /// Hashes of the two magazine idle states; firing needs the magazine animator in one of
        /// them.
        /// </summary>
        private static int ShootStateMag1 = Animator.StringToHash("Standby");
        private static int ShootStateMag2 = Animator.StringToHash("Cannon_balls_Standby_02");
        Rect? m_BBRect;
        private void Update()
        {
            // Computed before the early return so it reflects the current magazine state on the
            // frame of release.
            var isIdle = CannonBallsAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == ShootStateMag1;

            if (!isIdle)
                isIdle = CannonBallsAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == ShootStateMag2;

            // Without a loaded bubble (after a shot, before reload), while paused, or before
            // deploy, input is ignored.
            if (m_CurrentBubble == null || m_Store.GamePaused || !m_Deployed) return;

            // The back button's screen rectangle is computed once from its world corners (0
            // bottom-left, 2 top-right) and reused afterwards.
            if (!m_BBRect.HasValue)
            {
                var corners = new Vector3[4];

                RTBackButton.GetWorldCorners(corners);

                // The second argument is the difference of the projected corners, which is used
                // as the rectangle's size.
                m_BBRect = new Rect(RectTransformUtility.WorldToScreenPoint(Camera.main, corners[0]),
                RectTransformUtility.WorldToScreenPoint(Camera.main, corners[2]) - RectTransformUtility.WorldToScreenPoint(Camera.main, corners[0]));
            }

            if (Input.GetMouseButton(0))
            {
                // Presses over the back button leave aim, laser and charge state untouched.
                if (m_BBRect.Value.Contains(Input.mousePosition))
                    return;

                m_PivotPos = new Vector2(m_CurrentPivot.position.x, m_CurrentPivot.position.y);
                var touch = (Vector2)Camera.main.ScreenToWorldPoint(new Vector2(Input.mousePosition.x,Input.mousePosition.y));
                
                // Aim is recomputed only when the pointer moves, so the laser from the last pass
                // stays visible while the pointer is still.
                if(m_LastTouch != touch)
                {
                    m_LastTouch = touch;
                    Vector2 dir;
                    // Mirroring the offset makes dir point left or straight up/down; its length is
                    // unchanged and is used only for the dead-zone test.
                    if (touch.x < m_PivotPos.x)
                    {
                        dir = touch - m_PivotPos;
                    }
                    else
                    {
                        dir = m_PivotPos - touch;
                    }

                    // A pointer within about 0.45 units of the pivot (squared 0.2) cancels the
                    // charge and hides the laser, so releasing there does not fire.
                    if (Vector2.SqrMagnitude(dir) <= 0.2f)
                    {
                        if (m_ShootPrepare)
                        {
                            CannonAnimator.SetTrigger("Cannon_charge_OFF");
                        }
                        m_LastHitPoint = null;
                        CannonLaser.UpdateLaser(false, null, Color.black, m_CurrentBubble is MulticolorBubble);
                        m_ShootPrepare = false;
                        return;
                    }
                    
                    if (!m_ShootPrepare)
                    {
                        CannonAnimator.SetTrigger("Cannon_charge_ON");
                    }

                    m_ShootPrepare = true;
                    // Same mirroring around the barrel: a pointer right of the cannon aims as if
                    // reflected through it, so the barrel always faces left.
                    if(touch.x < Cannon.position.x)
                    {
                        dir = touch - (Vector2)Cannon.position;
                    }
                    else
                    {
                        dir = (Vector2)Cannon.position - touch;
                    }
                    dir.Normalize();
                    var other = new Vector2(-1, 0);
                    // Angle from straight left, capped at 40 degrees and negated when aiming
                    // upward; for example dir (-0.707, 0.707) gives 45, capped to 40, rotation
                    // -40, so -Cannon.right points about (-0.77, 0.64).
                    var angle = Vector2.Angle(dir, other);
                    if (angle > 40)
                        angle = 40;
                    if (dir.y > other.y)
                        angle *= -1;


                    Cannon.rotation = Quaternion.AngleAxis(angle, Vector3.forward);

                    // The ray follows the clamped barrel direction, not the raw pointer direction,
                    // starting at the firing pivot and reaching 100 units.
                    dir = (Vector2)Cannon.right * -1;
                    hitInfo = Physics2D.Raycast(m_CurrentPivot.position, dir, 100, EnabledLayers.value);
                    
                    if (hitInfo && hitInfo.transform != null)
                    {                        
                        // The laser starts half a unit ahead of the pivot along the ray.
                        Vector3 start = m_CurrentPivot.position + (Vector3)dir * 0.5f;
                        Color newColor;
                        // Colored bubbles tint the laser with their color; other bubble kinds use
                        // yellow.
                        if (m_CurrentBubble is ColoredBubble)
                            newColor = (m_CurrentBubble as ColoredBubble).Color;
                        else
                            newColor = Color.yellow;
                        // On a Border hit the laser stops half a unit short and adds a 2-unit
                        // bounce reflected about the hit normal; any other hit ends the laser at
                        // the hit point.
                        if (hitInfo.transform.tag.Equals("Border"))
                        {
                            Vector3 end = (Vector3)(hitInfo.point - dir * 0.5f);
                            m_LastHitPoint = end;
                            Vector3 final = end + Vector3.Reflect((Vector3)dir, hitInfo.normal) * 2;

                            CannonLaser.UpdateLaser(true, new Vector3[] { start, m_LastHitPoint.Value, final }, newColor, m_CurrentBubble is MulticolorBubble);
                        }
                        else
                        {
                            m_LastHitPoint = hitInfo.point;
                            CannonLaser.UpdateLaser(true, new Vector3[] { start, m_LastHitPoint.Value }, newColor, m_CurrentBubble is MulticolorBubble);
                        }
                    }
                }
            }
            else
            {
                // Laser is hidden on every frame the button is not held.
                CannonLaser.UpdateLaser(false, null, Color.black, m_CurrentBubble is MulticolorBubble);
            }
            if (Input.GetMouseButtonUp(0))
            {
                // Releasing fires only with a valid aim and an idle magazine; otherwise it just
                // cancels the charge.
                if (m_LastHitPoint.HasValue && isIdle)
                {
                    RecoilAnimator.enabled = true;
                    RecoilAnimator.SetTrigger("Recoil");

                    CannonBallsAnimator.SetTrigger("Cannon_Shot");
                    CannonAnimator.SetTrigger("Cannon_Shot");


                    m_ShootPrepare = false;
                    // After the swap m_CurrentPivot is the pivot holding the waiting bubble, and
                    // its position is what Shoot receives.
                    SwapPivot();
                    // Reparenting to the cannon with worldPositionStays false detaches the bubble
                    // from its pivot before it travels.
                    m_CurrentBubble.transform.SetParent(this.transform, false);
                    m_CurrentBubble.Shoot(m_CurrentPivot.position, hitInfo);
                    // Clearing the bubble blocks Update until a CannonReloadEvent loads the next
                    // one.
                    m_CurrentBubble = null;
                    m_LastHitPoint = null;
                    m_Audio.clip = OnFireAudio;
                    m_Audio.Play();
                }
                else
                {
                    if (m_ShootPrepare)
                    {
                        CannonAnimator.SetTrigger("Cannon_charge_OFF");
                    }
                    m_ShootPrepare = false;
                }
            }            
        }

        /// <summary>
        /// Starts the cannon 2 units to the right and tweens it back over 1.5 seconds; input begins
        /// only when OnDeployEnd runs.
        /// </summary>
        public void StartDeploy()
        {
            RecoilAnimator.enabled = false;

            CannonSupport.gameObject.SetActive(true);

            var originalPos = transform.position;

            transform.position = originalPos + Vector3.right * 2;

            transform.
                DOMove(originalPos, 1.5f).
                OnComplete(OnDeployEnd);

        }

        private void OnDeployEnd()
        {
            m_Deployed = true;
        }

        /// <summary>
        /// Swaps the roles of the two pivots, so the waiting bubble becomes the firing one without
        /// being moved.
        /// </summary>
        private void SwapPivot()
        {
            if (m_CurrentPivot == PivotOne)
            {
                m_CurrentPivot = PivotTwo;
                m_NextPivot = PivotOne;
            }
            else
            {
                m_CurrentPivot = PivotOne;
                m_NextPivot = PivotTwo;
            }
        }

        /// <summary>
        /// As renderer, this function is called whenever something needs to be refreshed.
        /// </summary>
        /// <param name="refreshEvent">If NULL, it's a request to refresh all; otherwise it's a specific event sent by the associated store.</param>
        public override void Refresh(IFluxEvent refreshEvent)
        {
            // Forces the next held frame to re-aim, because no real pointer position matches this
            // value.
            m_LastTouch = new Vector2(-1000, -1000);
            if (refreshEvent != null)
            {
                if (refreshEvent is BubbleGameStartEvent)
                {
                    if (m_FirstReload)
                    {
                        m_FirstReload = false;

                        GetAvailableBubbles();
                        // Seeding the type as COLORED keeps the first GetBubble call out of the
                        // MORPH branch, which would reuse m_LastColor.
                        m_LastBubbleType = BubbleItemType.COLORED;
                        // Current and next bubbles are created in this order; GetBubble reads
                        // m_CurrentBubble, which is still null on the first call.
                        m_CurrentBubble = GetBubble(m_CurrentPivot);
                        m_NextBubble = GetBubble(m_NextPivot);

                        StartDeploy();
                    }
                }
                else if(refreshEvent is CannonReloadEvent)
                {
                    // Reload applies only after a shot has cleared the bubble and while the board
                    // still has colors, which GetBubble needs.
                    if(m_CurrentBubble == null)
                    {
                        if(BoardManager.SegmentColorList.Count > 0)
                        {
                            // The waiting bubble already sits at m_NextPivot's old position, which
                            // SwapPivot made the firing pivot.
                            m_CurrentBubble = m_NextBubble;
                            m_NextBubble = GetBubble(m_NextPivot);
                            CannonBallsAnimator.SetTrigger("trReload");
                        }
                    }
                }
                else if(refreshEvent is BubbleGameEndEvent)
                {
                    if(m_CurrentBubble != null)
                    {
                        // The loaded bubble goes back to the factory pool when the game ends.
                        ObjectFactory.Instance.Recycle(m_CurrentBubble, 0);
                        m_CurrentBubble = null;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a bubble under the given pivot with a random color still present on the board;
        /// the color list must not be empty. As a side effect, a loaded colored bubble whose color
        /// has left the board is repainted with the list's first color.
        /// </summary>
        private BaseBubblezorItem GetBubble(Transform parent)
        {
            var colorList = BoardManager.SegmentColorList.Values.ToList();
            var index = Random.Range(0, colorList.Count);
            var colorSorted = colorList[index];
            BubbleItemType type;
            if (m_CurrentBubble != null)
            {
                if(m_CurrentBubble is ColoredBubble)
                {
                    var coloredBubble = m_CurrentBubble as ColoredBubble;
                    if (colorList.Contains(coloredBubble.Color) == false)
                    {
                        coloredBubble.OverrideColor(colorList[0]);
                    }                    
                }
            }
            // A MORPH is always followed by a COLORED bubble of the same color; for example, a red
            // morph makes the next bubble a red colored one.
            if (m_LastBubbleType == BubbleItemType.MORPH)
            {
                type = BubbleItemType.COLORED;
                colorSorted = m_LastColor;
            }
            else
            {
                type = GetRandomBubble();
            }            
            m_LastBubbleType = type;
            m_LastColor = colorSorted;

            // Any type outside these four cases returns null.
            switch (type)
            {
                case BubbleItemType.COLORED:
                    var colored = ObjectFactory.Instance.Create(BubbleItemType.COLORED) as ColoredBubble;
                    colored.transform.SetParent(parent, false);
                    colored.Init(null, colorSorted, Vector2.zero);
                    return colored;
                case BubbleItemType.MULTICOLOR:
                    var mcb = ObjectFactory.Instance.Create(BubbleItemType.MULTICOLOR) as MulticolorBubble;
                    mcb.transform.SetParent(parent, false);
                    mcb.Init(null, Vector2.zero);
                    return mcb;
                case BubbleItemType.MORPH:
                    var morph = ObjectFactory.Instance.Create(BubbleItemType.MORPH) as MorphBubble;
                    morph.transform.SetParent(parent, false);
                    morph.Init(null, colorSorted, Vector2.zero);
                    return morph;
                case BubbleItemType.COLORED_BOMB:
                    var coloredBomb = ObjectFactory.Instance.Create(BubbleItemType.COLORED_BOMB) as ColoredBombBubble;
                    coloredBomb.transform.SetParent(parent, false);
                    coloredBomb.Init(null, colorSorted, Vector2.zero);
                    return coloredBomb;
            }

            return null;
        }

        private List<BubbleLevel> m_AvailableBubbles;
        private int m_TotalWeight;
        /// <summary>
        /// Keeps the bubble entries unlocked at the current progress level, sorted by Chance
        /// descending, and sums their weights for GetRandomBubble.
        /// </summary>
        public void GetAvailableBubbles()
        {
            m_AvailableBubbles = m_Store.BubbleLevelList.FindAll(x => m_Store.ProgressLevel >= x.Level);
            m_AvailableBubbles.Sort((x, y) => { return y.Chance.CompareTo(x.Chance); });
            m_TotalWeight = 0;
            for (int index = 0; index < m_AvailableBubbles.Count; index++)
                m_TotalWeight += m_AvailableBubbles[index].Chance;
        }

        /// <summary>
        /// Picks a roll in [0, total) and subtracts weights in order until it drops below zero,
        /// then chooses uniformly among all entries with that weight; for example, weights 40, 30,
        /// 30 and roll 75 give 35, then 5, then -25, so one of the two 30 entries is chosen.
        /// </summary>
        private BubbleItemType GetRandomBubble()
        {
            var chance = UnityEngine.Random.Range(0, m_TotalWeight);
            int SChance = 0;
            foreach (var bLevel in m_AvailableBubbles)
            {
                if((chance = chance - bLevel.Chance) < 0)
                {
                    SChance = bLevel.Chance;
                    break;
                }
            }

            var sortedList = m_AvailableBubbles.FindAll(x => x.Chance == SChance);
            return sortedList[UnityEngine.Random.Range(0, sortedList.Count)].Type;
        }

        private BubbleItemType m_LastBubbleType;
        private Color m_LastColor;

        /// <summary>
        /// Called by Unity when the game object is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            // The flag makes unregistering happen at most once.
            if (!m_Uregistered)
            {
                m_Uregistered = true;
                if (m_Store != null)
                {
                    m_Store.UnregisterObserver(this);
                }
            }
        }
    }
}
