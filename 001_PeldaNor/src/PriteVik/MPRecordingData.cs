/*
 * Holds a drawing's recorded paint steps and the indexes where each stroke or fill begins. The
 * data is loaded from and saved to a per-child JSON file with JsonUtility. Create builds the path
 * savePath/childID/drawingName.json and creates the child folder if needed. It then reads an
 * existing file into the object, or starts with empty lists. Only the serialized fields reach the
 * JSON, so FilePath and the drawing name are not stored in the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PriteVik
{
    [System.Serializable]
    public class MPRecordingData
    {
        [SerializeField] private List<MPRecordedStep> _Steps;
        /// <summary>
        /// Each entry is an index into _Steps where a stroke or fill starts; MPStore uses these as
        /// undo and redo points.
        /// </summary>
        [SerializeField] private List<int> _StartingSteps;
        [SerializeField] private string _ChildID;

        [NonSerialized]
        private string _CurrentDrawingName;
        
        public List<MPRecordedStep> Steps                     { get { return _Steps; } }
        public List<int>            StartingSteps             { get { return _StartingSteps; } }
        public string               FilePath                  { get; protected set; }

        private MPRecordingData(string childID, string filePath, string drawingName)
        {
            _ChildID = childID;
            FilePath = filePath;
            _CurrentDrawingName = drawingName;
        }

        public void Save()
        {
            string json = JsonUtility.ToJson(this);
            File.WriteAllText(FilePath, json);
        }
        
        public static MPRecordingData Create(string childID, string savePath, string drawingName)
        {
            string json = "";
            string filePath = Path.Combine(Path.Combine(savePath, childID), drawingName) + ".json";
            
            Debug.LogError("Setting Drawing Recording file: " + filePath);
            
            if (!Directory.Exists(Path.Combine(savePath, childID)))
            {
                Directory.CreateDirectory(Path.Combine(savePath, childID));
            }
            
            if (File.Exists(filePath))
            {
                json = File.ReadAllText(filePath);
            }

            // When no file exists, json stays empty and FromJson returns null, which selects the
            // branch that builds a fresh object with empty lists.
            MPRecordingData data = JsonUtility.FromJson<MPRecordingData>(json);
            
            if (data == null)
            {
                data = new MPRecordingData(childID, filePath, drawingName)
                {
                    _Steps = new List<MPRecordedStep>(),
                    _StartingSteps = new List<int>()
                };                
            }
            else
            {
                // A loaded object gets FilePath from the computed path because the JSON doesn't
                // carry it; _ChildID comes from the file.
                data.FilePath = filePath;
            }
            
            return data;
        }

        public void AddRecordedStep(MPRecordedStep step)
        {
            _Steps.Add(step);
        }

        public void AddStartingStep(int id)
        {
            _StartingSteps.Add(id);
        }
        
    }
}
