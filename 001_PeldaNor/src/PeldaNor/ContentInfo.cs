/*
 * Describes one content item at runtime, built from a StaticContentInfo, with its asset version
 * kept in a serialized field. Initialize copies the static settings and makes sure the content
 * directory exists. It then picks whether the bundle is read from streaming assets or from the
 * download save path, by boot type and by comparing versions. A downloaded copy is deleted when
 * the static version is at least as new as the recorded one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PeldaNor
{
    [Serializable]
    public class ContentInfo : IContentInfo
    {

        /// <summary>
        /// The asset version the current file choice was made for; Initialize compares it with the
        /// static version.
        /// </summary>
        [SerializeField]
        private int _AssetVersion;

        public int ContentID { get; private set; }
        public ContentType ContentType { get; private set; }
        public ContentBootType ContentBootType { get; private set; }
        public string BundleName { get; private set; }
        public string EntrySceneName { get; private set; }
        public string DefaultScreenName { get; private set; }
        public AssetBundle ResourceBundle { get; set; }
        public ScreenOrientation ScreenOrientation { get; private set; }
        public bool RequiresPermission { get; private set; }
        public DevicePermission DevicePermission { get; private set; }
        public List<string> QRList { get; private set; }
        public int CodeVersion { get; private set; }
        public int AssetVersion { get { return _AssetVersion; } set { _AssetVersion = value; } }
        public bool CanUpdate { get; private set; }
        public bool AlwaysAvailable { get; private set; }
        public bool LoadingPersistsOnStart { get; private set; }
        public bool OptimizedFor512MbDevices { get; private set;}

        public string ActivatedQR { get; set; }
        public string FilePath { get; set; }
        public string DirPath { get; private set; }
        public bool InStreamingAssets { get; set; }
        public IContentInfo StaticContentInfo { get; private set; }

        public ContentState State { get; set; }

        public object Payload {get;set;}

        public bool AvailableForActiveCountry { get; set; }


        public ContentInfo(StaticContentInfo scInfo, string dirPath)
        {
            // Seeding from the static info makes the two versions equal in the first Initialize,
            // so a fresh object prefers the streaming copy.
            _AssetVersion = scInfo.AssetVersion;
            Initialize(scInfo, dirPath);
        }

        /// <summary>
        /// Public, so it can run again on an existing object; _AssetVersion then holds the
        /// previously recorded version instead of the static one.
        /// </summary>
        public void Initialize(StaticContentInfo scInfo, string dirPath)
        {
            this.StaticContentInfo = scInfo;
            ContentID = scInfo.ContentID;
            ContentType = scInfo.ContentType;
            ContentBootType = scInfo.ContentBootType;
            BundleName = scInfo.BundleName;
            EntrySceneName = scInfo.EntrySceneName;
            ScreenOrientation = scInfo.ScreenOrientation;
            RequiresPermission = scInfo.RequiresPermission;
            DevicePermission = scInfo.DevicePermission;
            // A new list is built, so later edits to QRList do not affect scInfo's list.
            QRList = new List<string>(scInfo.QRList);
            CodeVersion = scInfo.CodeVersion;
            CanUpdate = scInfo.CanUpdate;
            OptimizedFor512MbDevices = scInfo.OptimizedFor512MbDevices;
            DefaultScreenName = scInfo.DefaultScreenName;
            AlwaysAvailable = scInfo.AlwaysAvailable;
            LoadingPersistsOnStart = scInfo.LoadingPersistsOnStart;

            //setup directory and paths
            DirPath = dirPath;
            // CreateDirectory also creates any missing parent directories.
            if (!Directory.Exists(DirPath))
            {
                Directory.CreateDirectory(DirPath);
            }

            // Plain concatenation adds no separator, so ContentStaticPath must already end with
            // one.
            string streamingPath = ContentManager.Instance.ContentStaticPath + BundleName;
            // Default content always reads from streaming assets, with no check that the file
            // exists.
            if (ContentBootType == ContentBootType.Default)
            {
                InStreamingAssets = true;
                FilePath = streamingPath;
            }
            else if (ContentBootType == ContentBootType.Preloaded)
            {
                string downloadedPath = ContentManager.Instance.ContentSavePath + BundleName;
                bool hasDownloadedVersion = File.Exists(downloadedPath);

                // Check for the latest version
                if (scInfo.AssetVersion >= _AssetVersion)
                {
                    // For a static version equal to or newer than the recorded one (e.g. 3 against
                    // 3), the download is deleted. Only an older static version (2 against 3)
                    // keeps a download that exists.
                    if (hasDownloadedVersion)
                    {
                        Debug.LogError("Deleting older version to save space. Content: " + ContentType);
                        File.Delete(downloadedPath);
                    }

                    InStreamingAssets = true;
                    FilePath = streamingPath;
                }
                // Check for downloaded version
                else if (hasDownloadedVersion)
                {
                    FilePath = downloadedPath;
                    InStreamingAssets = false;
                }
                else
                {
                    InStreamingAssets = true;
                    FilePath = streamingPath;
                }
            }
            else
            {
                // Other boot types first check that the streaming file exists. Only then do they
                // adopt the static version and drop the download. If neither file exists, FilePath
                // and InStreamingAssets keep their previous values.
                bool hasStreamingVersion = File.Exists(streamingPath);
                string downloadedPath = ContentManager.Instance.ContentSavePath + BundleName;
                bool hasDownloadedVersion = File.Exists(downloadedPath);

                // Check for the latest version
                if (scInfo.AssetVersion >= _AssetVersion)
                {
                    if (hasStreamingVersion)
                    {
                        this._AssetVersion = scInfo.AssetVersion;
                        InStreamingAssets = true;
                        FilePath = streamingPath;

                        if (hasDownloadedVersion)
                        {
                            Debug.LogError("Deleting older version to save space. Content: " + ContentType);
                            File.Delete(downloadedPath);
                            hasDownloadedVersion = false;
                        }
                    }
                }

                // Check for downloaded version
                if (hasDownloadedVersion)
                {
                    // A download that survived the version check always takes priority over
                    // streaming assets.
                    FilePath = downloadedPath;
                    InStreamingAssets = false;
                }

            }

        }

    }
}
