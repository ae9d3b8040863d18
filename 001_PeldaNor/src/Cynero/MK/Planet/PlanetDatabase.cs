using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Cynero.MK.Planet
{
    /// <summary>
    /// The child's save: where the trip started and where it is, how many questions were answered
    /// in this trip, and the ids of every answered question. Kept as JSON at the path it was
    /// loaded from.
    /// </summary>
    [Serializable]
    public class PlanetDatabase
    {
        public int CurrentWp;
        /// <summary>
        /// Below 0 until a trip has been started.
        /// </summary>
        public int StartWp = -1;
        public int TotalAnsweredQuestions;
        public bool Finished;
        public List<string> AnsweredRemoteQuestionsIds = new List<string>();
        public List<string> AnsweredLocalQuestionsIds = new List<string>();

        [NonSerialized] private string _SavePath;

        /// <summary>
        /// A missing or unreadable file gives a fresh save at that path.
        /// </summary>
        public static PlanetDatabase Load(string path)
        {
            PlanetDatabase database = null;
            if (File.Exists(path))
            {
                try
                {
                    database = JsonUtility.FromJson<PlanetDatabase>(File.ReadAllText(path));
                }
                catch (ArgumentException e)
                {
                    Debug.LogError("Planet save is unreadable, starting over: " + e.Message);
                }
            }

            if (database == null)
            {
                database = new PlanetDatabase();
            }
            database._SavePath = path;
            return database;
        }

        public void RegisterAnsweredRemoteQuestion(string id)
        {
            RegisterAnswer(AnsweredRemoteQuestionsIds, id);
        }

        public void RegisterAnsweredLocalQuestion(string id)
        {
            RegisterAnswer(AnsweredLocalQuestionsIds, id);
        }

        private void RegisterAnswer(List<string> ids, string id)
        {
            if (!ids.Contains(id))
            {
                ids.Add(id);
            }
            TotalAnsweredQuestions++;
            SaveToDisk();
        }

        /// <summary>
        /// Forgets the answered ids, so every question can be asked again.
        /// </summary>
        public void ResetQuestions()
        {
            AnsweredRemoteQuestionsIds.Clear();
            AnsweredLocalQuestionsIds.Clear();
        }

        /// <summary>
        /// Back to the start of the trip with nothing answered in it; the answered ids stay.
        /// </summary>
        public void ResetSave()
        {
            CurrentWp = StartWp;
            TotalAnsweredQuestions = 0;
            Finished = false;
            SaveToDisk();
        }

        public void SaveToDisk()
        {
            if (string.IsNullOrEmpty(_SavePath))
            {
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_SavePath));
            File.WriteAllText(_SavePath, JsonUtility.ToJson(this));
        }
    }
}
