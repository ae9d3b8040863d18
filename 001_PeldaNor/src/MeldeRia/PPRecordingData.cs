/*
 * Holds a drawing's recorded steps and starting-step ids and stores them as JSON in one file per
 * child and drawing. Create builds the path savePath/childID/drawingName.json, makes the child
 * folder, and either resumes the recording saved in that file or starts an empty one. Load reopens
 * a recording from a known path. Steps are added in memory, and nothing is written until Save is
 * called.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace MeldeRia
{
    [Serializable]
    public class PPRecordingData
    {
        [SerializeField] List<PPRecordedStep> _Steps;
        [SerializeField] List<int> _StartingSteps;
        [SerializeField] string _ChildID;
        [SerializeField] string _CurrentDrawingName;
        public List<PPRecordedStep> Steps { get { return _Steps; } }
        public List<int> StartingSteps { get { return _StartingSteps; } }
        /// <summary>
        /// JsonUtility does not serialize this property, so Load and Create set it after parsing;
        /// Save writes to it.
        /// </summary>
        public string FilePath { get; protected set; }
        public string DrawingName { get { return _CurrentDrawingName; } }

        private PPRecordingData(string childID, string filePath, string drawingName)
        {
            _ChildID = childID;
            FilePath = filePath;
            _CurrentDrawingName = drawingName;
        }

        public void Save()
        {
            // Each Save overwrites the whole file with the current lists.
            string dataAsJson = JsonUtility.ToJson(this);
            File.WriteAllText(FilePath, dataAsJson);
        }

        public static PPRecordingData Load(string path)
        {
            string loadedData = "";
            
            if (File.Exists(path))
            {
                loadedData = File.ReadAllText(path);
            }

            PPRecordingData recording = JsonUtility.FromJson<PPRecordingData>(loadedData);
            // FilePath is set only when parsing gave a recording; a null result goes back to the
            // caller as it is.
            if (recording != null)
                recording.FilePath = path;

            return recording;
        }

        public static PPRecordingData Create(string childID, string savePath, string drawingName)
        {
            string loadedData = "";
            // Example: save path "/data", child "7" and name "PP_90" give "/data/7/PP_90.json".
            string savePathWithFileName = Path.Combine(Path.Combine(savePath, childID), drawingName) + ".json";
            Debug.LogError("Setting Drawing Recording file: " + savePathWithFileName);

            // The child folder is made here because File.WriteAllText in Save does not create
            // missing directories.
            if (!Directory.Exists(Path.Combine(savePath, childID)))
                Directory.CreateDirectory(Path.Combine(savePath, childID));

            if (File.Exists(savePathWithFileName))
            {
                loadedData = File.ReadAllText(savePathWithFileName);
            }

            PPRecordingData recording = JsonUtility.FromJson<PPRecordingData>(loadedData);

            // Null means nothing was parsed; the new recording gets empty lists so the Add methods
            // can append to them.
            if(recording == null)
            {
                recording = new PPRecordingData(childID, savePathWithFileName, drawingName);
                recording._Steps = new List<PPRecordedStep>();
                recording._StartingSteps = new List<int>();
                recording._CurrentDrawingName = drawingName;
            }
            else
            {
                // A resumed recording keeps its saved steps and name; only the path is attached
                // again.
                recording.FilePath = savePathWithFileName;
            }
            

            return recording;
        }

        public void AddRecordedStep(PPRecordedStep step)
        {
            _Steps.Add(step);
        }
        public void AddStartingStep(int id)
        {
            _StartingSteps.Add(id);
        }
    }
}
