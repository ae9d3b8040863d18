/*
 * Classifies resource URLs by prefix with case-sensitive checks, so a scheme in upper case is not
 * treated as absolute.
 */
namespace PeldaNor.StoryPlayer {
	public class StoryResourceUtils {

		public static bool IsValidResourceAbsoluteURL(string url) {
			return url.StartsWith("http://") || url.StartsWith("file://") || url.StartsWith("https://");
		}

		public static bool IsRelativeResourceURL(string url) {
			return url.StartsWith("/");
		}
	}
}
