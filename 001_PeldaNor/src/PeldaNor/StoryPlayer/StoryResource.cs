using System;
using UnityEngine;
using StoryPlayer;

namespace PeldaNor.StoryPlayer
{
    /// <summary>
    /// Base for loadable assets; URL is hidden in the inspector and is set from outside.
    /// </summary>
    public abstract class StoryResource
    {
        [HideInInspector]
        public string URL;

        /// <summary>
        /// The asset inside the resource's bundle and the object inside that asset.
        /// </summary>
        public string AssetName;
        public string ObjectName;

        public abstract StoryResourceKind Kind{ get; }

        public abstract bool IsLoaded { get; }

        /// <summary>
        /// Drops the loaded media; the resource can be loaded again.
        /// </summary>
        public abstract void Unload();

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
