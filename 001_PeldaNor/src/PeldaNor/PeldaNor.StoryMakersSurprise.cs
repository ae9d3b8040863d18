using System;

namespace PeldaNor
{
    ///May or may not have network image
    
    [Serializable]
    public class StoryMakersSurprise
    {
        public string ImageURL;
        public string Name;
    }
}
