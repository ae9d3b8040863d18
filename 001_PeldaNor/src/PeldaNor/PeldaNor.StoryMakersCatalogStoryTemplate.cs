/*
 * Serializable pair of a story template's URL and display name.
 */
using System;

namespace PeldaNor
{
    [Serializable]
    public class StoryMakersCatalogStoryTemplate
    {
        public string URL;
        
        public string Name;
    }
}
