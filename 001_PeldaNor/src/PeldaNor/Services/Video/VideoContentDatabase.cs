/*
 * Stores playback progress per video (seek time and watched time, keyed by video id) in db.json
 * under a given folder, using Unity's JsonUtility. LoadOrCreateDatabase must run first, because
 * VideosProgress and the lookups read the in-memory record it sets up. GetProgress creates an
 * entry for an unknown id but does not save it; callers persist changes with SaveToDisk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace PeldaNor.Services.Video
{
    public class VideoContentDatabase
    {
        private VideoProgressData m_Data;
        private readonly string m_StoragePath;

        public VideoContentDatabase(string storagePath)
        {
            m_StoragePath = Path.Combine(storagePath, "db.json");
        }

        public bool StorageExistsInDisk
        {
            get
            {
                return StoragePathProvider.CheckIfStorageExists(m_StoragePath);
            }
        }

        public List<VideoProgress> VideosProgress
        {
            get
            {
                return m_Data.VideosProgress;
            }
        }

        public void LoadOrCreateDatabase()
        {
            if (StorageExistsInDisk)
            {
                LoadFromDisk();
                return;
            }

            // The new record is written at once, so the file exists on disk from then on.
            m_Data = new VideoProgressData();
            SaveToDisk();
        }

        private void LoadFromDisk()
        {
            // A missing file loads as an empty JSON object instead of failing.
            string stringData = "{}";
            if (File.Exists(m_StoragePath))
            {
                stringData = File.ReadAllText(m_StoragePath);
            }
            m_Data = JsonUtility.FromJson<VideoProgressData>(stringData);
        }

        public void SaveToDisk()
        {
            string json = JsonUtility.ToJson(m_Data);
            File.WriteAllText(m_StoragePath, json);
        }

        public VideoProgress GetProgress(string id)
        {
            VideoProgress progress = null;
            // Scans the whole list without stopping early, so if an id appears more than once, the
            // last entry is returned.
            foreach (VideoProgress vp in VideosProgress)
            {
                if (vp.VideoId == id)
                {
                    progress = vp;
                }
            }

            if (progress == null)
            {
                progress = new VideoProgress(id);
                // The new entry is added in memory only.
                VideosProgress.Add(progress);
            }

            return progress;
        }

        public bool ProgressExists(string id)
        {
            // Unlike GetProgress, this lookup never adds an entry.
            return VideosProgress.Count((x) => x.VideoId == id) > 0;
        }
    }

    [Serializable]
    public class VideoProgress
    {
        public string VideoId;
        public float SeekTime;
        public int WatchedTime;

        public VideoProgress(string id)
        {
            VideoId = id;
            SeekTime = 0;
            WatchedTime = 0;
        }
    }

    [Serializable]
    public class VideoProgressData
    {
        /// <summary>
        /// The attribute makes JsonUtility read and write this private list.
        /// </summary>
        [SerializeField]
        private List<VideoProgress> m_VideosProgress;

        public List<VideoProgress> VideosProgress
        {
            get { return m_VideosProgress; }
        }

        public VideoProgressData()
        {
            m_VideosProgress = new List<VideoProgress>();
        }
    }
}
