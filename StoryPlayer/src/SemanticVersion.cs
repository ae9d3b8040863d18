/*
 * Parses a dotted version string into three integer fields and orders two versions by those
 * fields, major first, then minor, then patch.
 */
using System;

namespace StoryPlayer
{
	/// <summary>
	/// A Major.minor.patch version such as "1.0.11"; missing or non-numeric parts count as 0.
	/// </summary>
	public class SemanticVersion
	{
		public int Major;
		public int Minor;
		public int Patch;

		public SemanticVersion(string version)
		{
			var parts = (version ?? "").Split('.');
			Major = PartAt(parts, 0);
			Minor = PartAt(parts, 1);
			Patch = PartAt(parts, 2);
		}

		static int PartAt(string[] parts, int index)
		{
			int value;
			return index < parts.Length && int.TryParse(parts[index].Trim(), out value) ? value : 0;
		}

		public bool IsEqualOrGreaterThan(SemanticVersion other)
		{
			// Comparison stops at the first field that differs, so 2.0.0 against 1.9.9 returns
			// true here; equal versions fall through to the patch test and also return true.
			if (Major != other.Major) return Major > other.Major;
			if (Minor != other.Minor) return Minor > other.Minor;
			return Patch >= other.Patch;
		}

		public override string ToString()
		{
			return Major + "." + Minor + "." + Patch;
		}
	}
}
