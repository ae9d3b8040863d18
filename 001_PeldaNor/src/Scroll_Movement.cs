/*
 * Drives two Animator float parameters from UI values and, once input pauses briefly, tweens each
 * toward the nearest multiple of 0.5.
 */
using UnityEngine;

public class Scroll_Movement : MonoBehaviour
{
	public string ParamName1;
	public string ParamName2;

	public float[] SnapValues;

	public void SetValue1(float val)
	{
		GetComponent<Animator>().SetFloat(ParamName1, val);
	}

	public void SetValue2(float val)
	{
		GetComponent<Animator>().SetFloat(ParamName2, val);
	}

	public void SnapValue1() 
	{
		// Cancelling first debounces repeated calls, so the snap runs only 0.25 seconds after the
		// last one.
		CancelInvoke("PerformSnapValue1");
		Invoke("PerformSnapValue1", 0.25f);
	}

	public void SnapValue2() 
	{
		CancelInvoke("PerformSnapValue2");
		Invoke("PerformSnapValue2", 0.25f);
	}

	void PerformSnapValue1()
	{
		float v = GetComponent<Animator>().GetFloat(ParamName1);
		DG.Tweening.DOTween.To(()=> v, (v1)=> SetValue1(v1), SnapVal(v, 0.5f), 0.25f);
	}

	void PerformSnapValue2()
	{
		float v = GetComponent<Animator>().GetFloat(ParamName2);
		DG.Tweening.DOTween.To(()=> v, (v1)=> SetValue2(v1), SnapVal(v, 0.5f), 0.25f);
	}

	float SnapVal(float input, float factor = 0.1f)
	{
		if (factor <= 0) 
		{
			throw new UnityException ("factor argument must be above 0");
		}
		
		// Example: input 0.7 with factor 0.5 gives Round(1.4) = 1, so the result is 0.5.
		return Mathf.Round (input / factor) * factor;
	}

}
