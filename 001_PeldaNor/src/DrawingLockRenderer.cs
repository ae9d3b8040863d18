/*
 * A lock screen for the creator's current drawing, rebuilt on each store refresh. If the drawing
 * costs stars and the current child has not unlocked it, the lock root and avatar frame are shown
 * and the drawing buttons slide up out of view; otherwise all three are put away. Pressing the
 * lock spends the stars when the child has enough. When the child has too few, it pings the
 * avatar's star count and, at most once every two and a half minutes, shows a register prompt.
 * Each access to the avatar frame or the prompt first waits in a coroutine for its instance to
 * exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Flux;
using PeldaNor.Creator;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using PeldaNor;

/// <summary>
/// Each property below reads the current drawing and child from the store singletons on every call,
/// so it reflects the latest state rather than a cached one.
/// </summary>
public class DrawingLockRenderer : FluxBaseMonoBehaviourRenderer
{
    public override StoreType StoreType { get { return StoreType.CREATOR_STORE; } }

    public GameObject root;
    public Animator starAnimator;
    public Text starsNeededText;
    public Image fillImage;
    public Button lockButton;

    public RectTransform drawingButtonsRoot;
    public List<GameObject> StarList;

    public GameObject BlockPanel;

    /// <summary>
    /// Remembers where the buttons were last sent, so they are only tweened when the locked state
    /// actually changes.
    /// </summary>
    private bool areDrawingButtonsHidden = false;

    /// <summary>
    /// Starts at DateTime.MinValue, so the first unaffordable click always shows the register
    /// prompt.
    /// </summary>
    private DateTime _LastPopTime;

    void Awake()
    {
        this.BlockPanel.SetActive(false);
        this.lockButton.onClick.AddListener(OnLockClicked);
    }

    void OnLockClicked()
    {
        if (this.CanChildAffordCurrentDrawing)
        {
            // BlockPanel stays active from here until CloseLock ends, covering the star removal
            // and the one-second unlock animation.
            this.BlockPanel.SetActive(true);
            UserManagerStore.Instance.CurrentChild.AProgress.UnlockDrawing(CreatorStore.Instance.CurrentDrawing.Name);

            // Only after the avatar has finished removing the stars are the frame hidden and the
            // lock closed, both started side by side.
            StartCoroutine(this.RemoveStarsFromAvatar(CreatorStore.Instance.CurrentDrawing, this.CurrentDrawingCost, delegate ()
            {
                StartCoroutine(this.HideAvatarFrame());
                StartCoroutine(this.CloseLock());
            }));
        }
        else
        {
            StartCoroutine(this.PingAvatarStars());
            this.starAnimator.SetTrigger("Locked");
        
            // Example: clicks at 0:00 and 1:00 show the prompt once, and a click at 3:00 shows it
            // again and restarts the interval.
            if (DateTime.Now - _LastPopTime > TimeSpan.FromMinutes(2.5))
            {
                _LastPopTime = DateTime.Now;
                StartCoroutine(ShowReasonRegister());
            }
        }
    }

    IEnumerator CloseLock()
    {
        this.starAnimator.SetTrigger("Unlocked");

        // Gives the "Unlocked" animation a second to play before the whole lock root is hidden.
        yield return new WaitForSeconds(1.0f);

        this.root.SetActive(false);

        this.BlockPanel.SetActive(false);
    }

    /// <summary>
    /// A drawing with a cost of zero or less is never locked, whatever the child's progress.
    /// </summary>
    bool IsCurrentDrawingLocked
    {
        get
        {
            Drawing currentDrawing = CreatorStore.Instance.CurrentDrawing;
            Child currentUser = UserManagerStore.Instance.CurrentChild;
            return currentDrawing.StarsCost > 0 && !currentUser.AProgress.IsDrawingUnlocked(currentDrawing.Name);
        }
    }

    bool CanChildAffordCurrentDrawing
    {
        get
        {
            Drawing currentDrawing = CreatorStore.Instance.CurrentDrawing;
            Child currentUser = UserManagerStore.Instance.CurrentChild;
            return currentUser.AProgress.CurrentStarCount >= currentDrawing.StarsCost;
        }
    }

    float CurrentDrawingUnlockProgress
    {
        get
        {
            Drawing currentDrawing = CreatorStore.Instance.CurrentDrawing;
            Child currentUser = UserManagerStore.Instance.CurrentChild;
            return (float)currentUser.AProgress.CurrentStarCount / (float)(currentDrawing.StarsCost);
        }
    }

    int CurrentDrawingCost
    {
        get
        {
            return CreatorStore.Instance.CurrentDrawing.StarsCost;
        }
    }


    /// <summary>
    /// Returns without touching anything when there is no current drawing; otherwise it brings the
    /// frame, the buttons and the star gauge in line with the lock state.
    /// </summary>
    public override void Refresh(IFluxEvent transition)
    {
        Drawing currentDrawing = CreatorStore.Instance.CurrentDrawing;
        Child currentUser = UserManagerStore.Instance.CurrentChild;

        if (currentDrawing == null)
        {
            return;
        }

        UpdateAvatarFrame();

        UpdateDrawingButtons();

        this.root.SetActive(true);
        if (currentDrawing.StarsCost > 0 && !currentUser.AProgress.IsDrawingUnlocked(currentDrawing.Name))
        {
            UpdateStar(currentDrawing, currentUser.AProgress);
            this.root.SetActive(true);
        }
        else
        {
            this.root.SetActive(false);
        }
    }

    /// <summary>
    /// Set while a ShowAvatarFrame is waiting for the frame instance, so a second refresh does not
    /// start another one.
    /// </summary>
    private bool showingAvatarFrame = false;
    private void UpdateAvatarFrame()
    {
        if (IsCurrentDrawingLocked)
        {
            StartCoroutine(ShowAvatarFrame());
        }
        else
        {
            StartCoroutine(HideAvatarFrame());
        }
    }

    private void UpdateDrawingButtons()
    {
        bool lockDrawingButton = IsCurrentDrawingLocked;

        // Locked sends the buttons up to y 200 and unlocked brings them back to y -34, each over
        // half a second.
        if (lockDrawingButton && !areDrawingButtonsHidden)
        {
            areDrawingButtonsHidden = true;
            this.drawingButtonsRoot.DOAnchorPosY(200f, 0.5f);
        }
        else if (!lockDrawingButton && areDrawingButtonsHidden)
        {
            areDrawingButtonsHidden = false;
            this.drawingButtonsRoot.DOAnchorPosY(-34f, 0.5f);
        }
    }

    /// <summary>
    /// Shows one star object per point of cost and tells the animator how many of them the child
    /// already covers. It also sets the fill image to the covered fraction.
    /// </summary>
    private void UpdateStar(Drawing drawing, ChildProgress progress)
    {
        // 그림에 필요한 콩만큼 콩을 보여준다.
        for (int i = 0; i < this.StarList.Count; i++)
        {
            this.StarList[i].SetActive(i < drawing.StarsCost);
        }

        // 콩을 나가는 애니메이션을 보여주다.
        int leftover = progress.CurrentStarCount - drawing.StarsCost;
        int starsToPopCount = 0;

        // Example: with 3 stars and a cost of 5, leftover is -2, so the trigger is "3_stars" and
        // the fill is 0.6. With 7 stars the trigger is "5_stars" and the fill clamps to 1.
        if (leftover >= 0)
        {
            starsToPopCount = drawing.StarsCost;
        }
        else
        {
            starsToPopCount = progress.CurrentStarCount;
        }

        this.starAnimator.SetTrigger(starsToPopCount + "_stars");
        
        float fillAmountTransition = (float)progress.CurrentStarCount / (float)(drawing.StarsCost);
        this.fillImage.fillAmount = Mathf.Clamp(fillAmountTransition, 0.0f, 1.0f);
    }

    IEnumerator ShowAvatarFrame()
    {
        if (showingAvatarFrame)
        {
            yield break;
        }

        showingAvatarFrame = true;

        Coroutine<AvatarFrameRenderer> result = this.StartCoroutine<AvatarFrameRenderer>(AvatarFrameRenderer.WaitForInstance());
        yield return result.coroutine;

        AvatarFrameRenderer.Instance.FrameCanvas.planeDistance = 1f;
        AvatarFrameRenderer.Instance.Show(CornerSlideType.UpperLeftHorizontal, new Vector2(0, 0), delegate ()
        {

        }, false);

        showingAvatarFrame = false;
    }

    IEnumerator HideAvatarFrame()
    {
        // Skips hiding when the frame was never created, so a refresh on a free drawing does not
        // wait for an instance.
        if (!AvatarFrameRenderer.IsInstanciated)
        {
            yield break;
        }

        Coroutine<AvatarFrameRenderer> result = this.StartCoroutine<AvatarFrameRenderer>(AvatarFrameRenderer.WaitForInstance());
        yield return result.coroutine;

        AvatarFrameRenderer.Instance.Hide();
    }

    IEnumerator PingAvatarStars()
    {
        Coroutine<AvatarFrameRenderer> result = this.StartCoroutine<AvatarFrameRenderer>(AvatarFrameRenderer.WaitForInstance());
        yield return result.coroutine;

        AvatarFrameRenderer.Instance.PingStarsCount();
    }

    IEnumerator RemoveStarsFromAvatar(Drawing drawing, int amount, UnityAction callback)
    {
        Coroutine<AvatarFrameRenderer> result = this.StartCoroutine<AvatarFrameRenderer>(AvatarFrameRenderer.WaitForInstance());
        yield return result.coroutine;

        // The lock button's position is passed along with the amount and drawing name.
        AvatarFrameRenderer.Instance.DecreaseStars(amount, drawing.Name, this.lockButton.transform.position, delegate ()
        {
            if (callback != null)
            {
                callback();
            }

            // Saving runs after the caller's callback, once the decrease has completed.
            AvatarFrameRenderer.Instance.Save();
        });
    }

    IEnumerator ShowReasonRegister()
    {
        // The one-second delay lets the locked animation and the star ping play before the prompt
        // appears.
        yield return new WaitForSeconds(1);
        Coroutine<ReasonRegisterFrame> result = this.StartCoroutine<ReasonRegisterFrame>(ReasonRegisterFrame.WaitForInstance());
        yield return result.coroutine;

        ReasonRegisterFrame.Instance.Show();
    }
}
