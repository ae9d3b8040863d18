/*
 * Resolves per-child storage folders. The one-argument overload reads the id of the current user's
 * child and delegates to the two-argument overload, which joins the content type's persistent
 * directory with the id as text and creates that folder when absent. The content-type existence
 * check builds on this, so merely checking can create the directory.
 */
using FluxUnity;
using System;
using System.Collections.Generic;
using System.IO;

namespace PeldaNor
{
    public static class StoragePathProvider
    {
        private static readonly Dictionary<MKStoreType, string>
            s_DataPaths;

        public static string GetStorageDirectoryPath(ContentType ctype)
        {
            return GetStorageDirectoryPath(ctype, FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.ChildID);
        }

        public static string GetStorageDirectoryPath(ContentType ctype, int childId)
        {
            // Negative and positive ids share one folder, e.g. childId -7 and 7 both give the
            // subfolder "7".
            int child = Math.Abs(childId) ;
            string childid = child.ToString();
            string stroypath = UnitySingleton<ContentManager>.Instance.GetPersistentDir(ctype);
            string path = Path.Combine(stroypath, childid);
            
            if(!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        public static bool CheckIfStorageExists(ContentType ctype, string fileName)
        {
            // Goes through GetStorageDirectoryPath, so it needs a current child and may create the
            // folder as a side effect.
            return File.Exists(Path.Combine(GetStorageDirectoryPath(ctype), fileName));
        }

        public static bool CheckIfStorageExists(string path)
        {
            return File.Exists(path);
        }
    }
}
