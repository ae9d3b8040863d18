using System;
using UnityEngine;

namespace PeldaNor.StoryPlayer
{
    /// <summary>
    /// Base for loadable assets; URL is hidden in the inspector and is set from outside.
    /// </summary>
    public abstract class StoryResource
    {
        [HideInInspector]
        public string URL;

        public abstract StoryResourceKind Kind{ get; }

        protected StoryResource()
        {
        }

        /// <summary>
        /// An empty or null URL means no asset, and renderers skip it.
        /// </summary>
        public bool IsEmpty
        {
            get { return String.IsNullOrEmpty(URL); }
        }

        public override string ToString()
        {
            return Kind.ToString();
        }
    }
}
