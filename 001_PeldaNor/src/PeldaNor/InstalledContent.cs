/*
 * Persisted record of installed content: a serializable dictionary from content id to ContentInfo,
 * created empty in the constructor.
 */
using System;

namespace PeldaNor
{
    [Serializable]
    public class InstalledContent : SDictionary<int, ContentInfo> { }


    [Serializable]
    public class ContentPersistedData : PersistentDataHelper<ContentPersistedData>
    {
        [UnityEngine.SerializeField]
        public InstalledContent InstalledContent;

        public ContentPersistedData()
    	{
            InstalledContent = new InstalledContent();
    	}

    }
}
