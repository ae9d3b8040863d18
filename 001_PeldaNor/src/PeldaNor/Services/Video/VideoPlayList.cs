/*
 * Read-only playlist made of a list of video items, a looping flag and a name; it keeps the list
 * instance that was passed in.
 */
using System.Collections.Generic;

namespace PeldaNor.Services.Video
{
    public class VideoPlayList
    {
        public string PlayListName { get; private set; }
        public List<VideoItem> Videos { get; private set; }
        public bool Loop { get; private set; }

        public VideoPlayList(List<VideoItem> videos, bool loop = false, string pName = "")
        {
            Videos = videos;
            Loop = loop;
            PlayListName = pName;
        }
    }
}
