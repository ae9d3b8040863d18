using System;
using UnityEngine;

namespace PeldaNor
{
    ///When it is defined it is both because it was selected from the <see cref="StoryMakersAvatarItemSelectionRenderer"/> and has a name set.
    [Serializable]
    public class StoryMakersAvatar
    {
        [NonSerialized] public Sprite Sprite;
        public string Name;
        public int ImageDatabaseIndex = -1;
    }
}
