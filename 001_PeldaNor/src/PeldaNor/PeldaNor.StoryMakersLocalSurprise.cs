/*
 * Surprise bundled with the app: ID and sprite are serialized, while ImageURL is filled in at
 * runtime.
 */
using System;
using UnityEngine;

namespace PeldaNor
{
    [Serializable]
    public class StoryMakersLocalSurprise
    {
        public string ID;
        public UnityEngine.Sprite Image;
        [NonSerialized] public string ImageURL;
    }
}
