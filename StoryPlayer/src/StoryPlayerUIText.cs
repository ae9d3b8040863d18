/*
 * A UI Text component whose text getter can return right-to-left text with its visual line
 * wrapping kept. It lays out the raw text at the current rect size, turns each wrap point into an
 * explicit newline, and then applies StoryTextUtils.RtlFix.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace StoryPlayer
{
	[AddComponentMenu("UI/StoryPlayerText")]
	public class StoryPlayerUIText : Text
	{
		const char LINE_ENDING = '\n';

		public bool IsRTL;

		/// <summary>
		/// Returns the stored text without the RTL processing that the text getter applies.
		/// </summary>
		public string BaseText => base.text;

		public override string text {
			get {
				var result = base.text;

				// We need to do the following in order to get the adjusted text in LTR with the line breaks
				cachedTextGenerator.Populate(result, GetGenerationSettings(rectTransform.rect.size));
				if (IsRTL)
				{
					// If the generator's lines are not a List of UILineInfo, the getter returns
					// null rather than any text.
					var lines = cachedTextGenerator.lines as List<UILineInfo>;

					if (lines == null)
						return null;

					if (lines.Count <= 1)
						return StoryTextUtils.RtlFix(result);

					string rtlResult = "";
					for (int i = 0; i < lines.Count; i++)
					{
						if (i < lines.Count - 1)
						{
							var index = lines[i].startCharIdx;
							// Each line runs from its start index to the next line's start index.
							// For example, "abc def" wrapped at index 4 becomes "abc " then "\n"
							// then "def".
							var length = lines[i + 1].startCharIdx - lines[i].startCharIdx;
							rtlResult += result.Substring(index, length);
							// A newline is added only when the line does not already end in one,
							// so line breaks in the source text are not doubled.
							if ((rtlResult.Length > 0) && (rtlResult[rtlResult.Length - 1] != LINE_ENDING) && (rtlResult[rtlResult.Length - 1] != '\r'))
							{
								rtlResult += "\n";
							}
						}
						else
						{
							rtlResult += result.Substring(lines[i].startCharIdx);
						}
					}
					return StoryTextUtils.RtlFix(rtlResult);
				}
				else
				{
					return result;
				}
			}
			set { base.text = value; }
		}
	}
}
