/*
 * Forwards UI scroll values to two Animator float parameters. The Vector2 variants take x for the
 * first and y for the second.
 */
using UnityEngine;

public class Scroll_mapping : MonoBehaviour 
{
	public string ParamName1;
	public string ParamName2;

	public void SetValue1(float val) 
	{
		GetComponent<Animator>().SetFloat(ParamName1, val);
	}

	public void SetValue2(float val)
	{
		GetComponent<Animator>().SetFloat(ParamName2, val);
	}

	public void SetValue1Vec(Vector2 val)
	{
		SetValue1(val.x);
	}

	public void SetValue2Vec(Vector2 val)
	{
		SetValue2(val.y);
	}

}
