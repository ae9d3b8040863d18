/*
 * Classifies resource URLs by prefix: a leading slash means relative, and an http, https or file
 * scheme means absolute.
 */
using System;
namespace StoryPlayer
{
    public class StoryResourceUtils
    {
        public static bool IsValidResourceAbsoluteURL(string url)
        {
            return url.StartsWith("http://") || url.StartsWith("file://") || url.StartsWith("https://");
        }
        
        public static bool IsRelativeResourceURL(string url)
        {
            return url.StartsWith("/");
        }
    }
}
