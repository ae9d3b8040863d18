using System.IO;
using MKExternal;
using UnityEngine;

namespace MKEssentials
{
    /// <summary>
    /// A content's saved data, kept in the content's own folder (MKAppContextData.ContentSavePath)
    /// through the app's PersistentDataHelper.
    /// </summary>
    [System.Serializable]
    public class PersistentDataHelper<T> : PeldaNor.PersistentDataHelper<T> where T : PersistentDataHelper<T>, new()
    {
        protected PersistentDataHelper()
        {
        }

        public static T Load(MKAppContextData context, string fileName)
        {
            string folder = Path.GetRelativePath(Application.persistentDataPath, context.ContentSavePath);
            return PeldaNor.PersistentDataHelper<T>.Load(folder, fileName);
        }
    }
}
