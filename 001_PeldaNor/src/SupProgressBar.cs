/*
 * Sets a bar's width between the min and max widths from complete/total and shows the count as
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

public class SupProgressBar : MonoBehaviour
{
	public RectTransform ProgressTransform;
	public float progressBarMinWidth = 31;
	public float progressBarMaxWidth = 345;
	public Animator BarAnimator;
	public Text CounterText;

	void OnEnable()
	{
		BarAnimator.SetBool("Hidden", false);
	}

	public void SetProgress(float total, float complete)
	{
		float progress;

		// Non-positive input gives the minimum width; for example, total 10 and complete 5 give 31
		// + 314 * 0.5 = 188.
		if (total <= 0 || complete <= 0)
		{
			progress = 0.0f;
		}
		else
		{
			progress = complete / total;
		}

		var size = ProgressTransform.sizeDelta;
		size.x = progressBarMinWidth + (progressBarMaxWidth - progressBarMinWidth) * progress;

		ProgressTransform.sizeDelta = size;

		CounterText.text = string.Format("{0} / {1}", complete, total);
	}
}
