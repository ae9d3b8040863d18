/*
 * MonoBehaviour with only an empty constructor, holding no state or behavior.
 */
using UnityEngine;

public class HTMLContentPrewarm : MonoBehaviour
{
	public HTMLContentPrewarm()
	{
	}
}
