/*
 * ScriptableObject asset holding one Story, creatable from the Unity asset menu.
 */
using UnityEngine;

namespace PeldaNor.StoryPlayer
{
	[CreateAssetMenu]
	public class StoryContainer: ScriptableObject
	{
		public Story Story;
	}
}
