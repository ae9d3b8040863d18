using System;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// One avatar picture; Index is filled in by StoryMakersAvatarDatabase.
    /// </summary>
    [Serializable]
    public class StoryMakerAvatarImage
    {
        public Sprite Sprite;
        
        ///Sequential index of order it was declared at the database
        public int Index;
    }
}
