/*
 * Serializable form of a remote content listing: content entries, each holding version items with
 * a download URL and a resource URL. The private lists are filled by serialization or the
 * constructor. On first read, the public dictionary properties build id-keyed lookups from those
 * lists and cache them. The cached dictionaries are never rebuilt afterwards.
 */
using System;
using System.Collections.Generic;

namespace PeldaNor
{
    [Serializable]
    public class RemoteContent
    {
        [UnityEngine.SerializeField]
        private List<RemoteContentInfo> contentlist;

        /// <summary>
        /// Lookup built on first access to RemoteContentList and then reused.
        /// </summary>
        private Dictionary<int, RemoteContentInfo> _RemoteContentList;

        public Dictionary<int, RemoteContentInfo> RemoteContentList
        {
            get
            {
                if (_RemoteContentList == null)
                {
                    _RemoteContentList = new Dictionary<int, RemoteContentInfo>();
                    foreach (var rci in contentlist)
                    {
                        // For duplicate content ids, the first entry in the list wins and later
                        // ones are skipped.
                        if (!_RemoteContentList.ContainsKey(rci.ContentID))
                        {
                            _RemoteContentList.Add(rci.ContentID, rci);
                        }
                    }
                }

                return _RemoteContentList;
            }
        }
    }

    [Serializable]
    public class RemoteContentInfo
    {
        [UnityEngine.SerializeField]
        private int contentid;

        [UnityEngine.SerializeField]
        private List<RemoteContentVersionItem> versionlist;

        /// <summary>
        /// Lookup keyed by code version, built on first access to VersionList.
        /// </summary>
        private Dictionary<int, RemoteContentVersionItem> _VersionList;

        public Dictionary<int, RemoteContentVersionItem> VersionList {
            get
            {
                if(_VersionList == null)
                {
                    _VersionList = new Dictionary<int, RemoteContentVersionItem>();
                    foreach(var rcvi in versionlist)
                    {
                        if (!_VersionList.ContainsKey(rcvi.Codeversion))
                        {
                            _VersionList.Add(rcvi.Codeversion, rcvi);
                        }
                        else if (_VersionList[rcvi.Codeversion].Assetversion < rcvi.Assetversion)
                        {
                            _VersionList[rcvi.Codeversion] = rcvi;
                        }
                    }
                }

                return _VersionList;
            }
        }

        public int ContentID
        {
            get
            {
                return contentid;
            }
        }
    }

    [Serializable]
    public class RemoteContentVersionItem
    {
        [UnityEngine.SerializeField]
        private int codeversion;

        [UnityEngine.SerializeField]
        private int assetversion;

        [UnityEngine.SerializeField]
        private string url;

        [UnityEngine.SerializeField]
        private string resource_url;

        public int Codeversion {
            get
            {
                return codeversion;
            }
        }

        public int Assetversion {
            get
            {
                return assetversion;
            }
        }

        public string Url
        {
            get
            {
                return url;
            }
            set
            {
                url = value;
            }
        }

        public string ResourceUrl
        {
            get
            {
                return resource_url;
            }
            set
            {
                resource_url = value;
            }
        }

        /// <summary>
        /// Fills the same private fields that serialization writes, so built and deserialized items
        /// read the same way.
        /// </summary>
        public RemoteContentVersionItem(int codeversion, int assetversion, string url, string resourceUrl)
        {
            this.codeversion = codeversion;
            this.assetversion = assetversion;
            this.url = url;
            this.resource_url = resourceUrl;
        }
    }
}
