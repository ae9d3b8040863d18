using System.Collections.Generic;
using UnityEngine;

namespace StoryPlayer
{
	/// <summary>
	/// Limits how many letters of the Text on this object are drawn (the char-by-char animation).
	/// </summary>
	public class CharLimiter : MonoBehaviour
	{
		public int NumberOfLetters = int.MaxValue;
	}

	/// <summary>
	/// Per-letter alpha of the Text on this object; letters never set stay opaque.
	/// </summary>
	public class CharAlpha : MonoBehaviour
	{
		public Dictionary<int, byte> Alphas = new Dictionary<int, byte>();

		public void SetCharAlpha(int index, byte alpha)
		{
			Alphas[index] = alpha;
		}
	}
}
