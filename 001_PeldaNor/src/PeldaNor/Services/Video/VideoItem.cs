/*
 * Immutable description of one playable video: id, URL, 360 flag, reward and DRM flags, and a
 * display name.
 */
using UnityEngine;

namespace PeldaNor.Services.Video
{
    public class VideoItem
    {
        public string Id { get; private set; }
        public string Url { get; private set; }
        public bool IsVideo360 { get; private set; }
        public bool HasStarReward { get; private set; }
        public bool IsDRMProtected { get; private set; }
        public string VideoName { get; private set; }

        public VideoItem(string id, string url, bool isVideo360, bool hasStarReward = false, bool isDRMProtected = false, string videoName = "")
        {
            Id = id;
            Url = url;
            IsVideo360 = isVideo360;
            HasStarReward = hasStarReward;
            IsDRMProtected = isDRMProtected;
            VideoName = videoName;
            
            // On iPhone, DRM-protected URLs are rewritten to the local loopback host on a fixed
            // port and keep only their path and query; a URL ending in /v/a.m3u8?t=1 keeps that
            // ending.
            if (IsDRMProtected && Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Url = "http://127.0.0.1:8811" + new System.Uri(url).PathAndQuery;
            }
        }
    }
}
