/*
 * Serialized settings of a painting activity: one image string.
 */
using System;
using UnityEngine;

namespace PeldaNor.StoryPlayer
{
    [Serializable]
    public class StoryPaintingActivity
    {
        public string Image;
    }
}
