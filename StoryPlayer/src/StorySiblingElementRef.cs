/*
 * Serializable wrapper holding one string id in a public field, with no logic.
 */
using System;
using UnityEngine;

namespace StoryPlayer
{
	[Serializable]
	public class StorySiblingElementRef
	{
		public string ElementId;
	}
}
