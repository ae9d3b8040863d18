/*
 * A singleton overlay, loaded from a prefab, that draws an animated hand over a target. It shows
 * either a repeated tap or a repeated swipe right. ShowClicker and ShowSwiper un-hide Root through
 * the animator's "Hidden" flag and move it over the target. Each then swaps in a loop coroutine
 * that fires an animator trigger every two seconds. Hide stops that loop and sets the flag again;
 * Active tracks which of these states it is in.
 */
using System.Collections;
using UnityEngine;
using PeldaNor;

[PrefabSettings("onbordingprefab", false)]
public class OnBoardingControl : AssetSingleton<OnBoardingControl>
{
	public bool Active { get; private set; }

    public Canvas OBCanvas;

    // Anim
    public GameObject Root;

	public GameObject HandContainer;

    public Animator RootAnimator;
    /// <summary>
    /// The one hint loop now running, kept so the next Show or Hide can stop it; without that,
    /// triggers from two loops would mix.
    /// </summary>
    private IEnumerator _CurrentHintLoop;

	void Start()
    {
        Root.SetActive(false);
        OBCanvas.worldCamera = Camera.main;
        Active = false;
	}



    public void ShowClicker(GameObject refObject)
    {
        // Shows the hand at its normal, unmirrored scale.
        ShowClicker(refObject, Vector2.one);
    }

    public void ShowClicker(GameObject refObject, Vector2 scale)
    {
        RootAnimator.SetBool("Hidden", false);
        Root.SetActive(true);
        SetPosition(refObject, Root);

        HandContainer.transform.localScale = scale;
        if (_CurrentHintLoop != null)
        {
            StopCoroutine(_CurrentHintLoop);
        }
        _CurrentHintLoop = ClickHintLoop();
        StartCoroutine(_CurrentHintLoop);


        Active = true;
    }

    public void ShowSwiper(GameObject refObject)
    {
        RootAnimator.SetBool("Hidden", false); 
        Root.SetActive(true);
        SetPosition(refObject, Root);

        HandContainer.transform.localScale = Vector2.one;
        if (_CurrentHintLoop != null)
        {
            StopCoroutine(_CurrentHintLoop);
        }
        _CurrentHintLoop = SwipeRightLoop();
        StartCoroutine(_CurrentHintLoop);

        Active = true;
    }

	public void Hide()
	{
		if (_CurrentHintLoop != null)
			StopCoroutine(_CurrentHintLoop);
        // Root stays active; hiding is left to the animator's "Hidden" state.
        RootAnimator.SetBool("Hidden", true);

		Active = false;
	}

    IEnumerator ClickHintLoop()
    {
        // A single wait object is reused on every pass of the endless loop.
        var wait = new WaitForSeconds(2f);

        while (true)
        {
            RootAnimator.SetTrigger("Click");
            yield return wait;
        }
    }

    IEnumerator SwipeRightLoop()
    {
		var wait = new WaitForSeconds(2f);

        while (true)
        {
            RootAnimator.SetTrigger("Swipe_right");
            yield return wait;
        }
    }

	/// <summary>
	/// Turns the target's world position into a viewport point and maps it onto the canvas,
	/// measured from its centre. For example, viewport (0.75, 0.5) on an 800x600 canvas gives (200,
	/// 0). For a RectTransform target, the centre of its rect is used instead of its pivot.
	/// </summary>
	void SetPosition( GameObject WorldObject, GameObject uiObject )
	{
		RectTransform localRect = uiObject.GetComponent<RectTransform>();
		RectTransform parentRect = OBCanvas.GetComponent<RectTransform>();
		RectTransform worldGORect = WorldObject.GetComponent<RectTransform>();

		Vector2 viewportPosition;

		if (worldGORect == null)
		{
			viewportPosition = Camera.main.WorldToViewportPoint(WorldObject.transform.position);
		}
		else
		{
			viewportPosition = Camera.main.WorldToViewportPoint(worldGORect.TransformPoint( worldGORect.rect.center ));
		}

		var proposedPosition = new Vector2(
			(viewportPosition.x * parentRect.sizeDelta.x) - (parentRect.sizeDelta.x * 0.5f),
			(viewportPosition.y * parentRect.sizeDelta.y) - (parentRect.sizeDelta.y * 0.5f)
		);

		// set it
		localRect.anchoredPosition = proposedPosition;
	}


}
