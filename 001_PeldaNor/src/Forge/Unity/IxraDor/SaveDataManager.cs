/*
 * Gathers save records from registered roots and writes them to one file under
 * Application.persistentDataPath, as JSON or with BinaryFormatter, then reads that file back into
 * the same records. Register must run before Save or Load, since both walk only the list filled
 * through the roots' callbacks. Save has each record fill a string chunk tagged with its full type
 * name; Load rebuilds the chunks and offers every chunk to every record. Binary reads go through a
 * binder limited to the buffer types.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Forge.Unity.IxraDor
{
    public class SaveDataManager
    {
        #region Protected type
        /// <summary>
        /// Chooses both the serializer and the file extension, fixed at construction.
        /// </summary>
        public enum SaveGameType
        {
            JSON,
            Binary
        }


        [Serializable]
        private class SaveDataBuffer
        {
            [Serializable]
            public class BufferChunk
            {
                public string classTypeName;
                /// <summary>
                /// Filled by the record's SaveData; the format of the strings is that record's own.
                /// </summary>
                public List<string> jsonChunk = new List<string>();
            }

            public List<BufferChunk> bufferChunks = new List<BufferChunk>(); 
        }

        /// <summary>
        /// Restricts binary deserialization to the save buffer types
        /// </summary>
        private sealed class SaveDataBinder : SerializationBinder
        {
            /// <summary>
            /// Only these types may appear in a binary save file; any other type stops the read.
            /// </summary>
            private static readonly Type[] allowedTypes =
            {
                typeof(SaveDataBuffer),
                typeof(SaveDataBuffer.BufferChunk),
                typeof(List<SaveDataBuffer.BufferChunk>),
                typeof(List<string>),
                typeof(string)
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                // List<T> is stored with its backing array, so an array is judged by its element
                // type; string[] passes because string is listed.
                Type checkedType = (type != null && type.IsArray) ? type.GetElementType() : type;

                // A name that does not resolve gives null and is rejected like an unlisted type.
                if (checkedType == null || Array.IndexOf(allowedTypes, checkedType) < 0)
                {
                    throw new SerializationException("Unexpected type in save file: " + typeName);
                }

                return type;
            }
        }
        #endregion
        #region Operator

        #endregion

        #region Constants

        private static readonly string JSON_EXTENSION = ".json";
        private static readonly string BINARY_EXTENSION = ".Sav";

        #endregion

        #region Variables
        private SaveGameType type;

        /// <summary>
        /// Filled only through Register, in registration order; a record registered twice is saved
        /// twice.
        /// </summary>
        private List<SaveLoadData> saveLoadDataList = new List<SaveLoadData>();
        private SaveDataBuffer saveDataRoot = new SaveDataBuffer();
        private string extension;
        #endregion
        #region Methods

        public SaveDataManager(SaveGameType type)
        {
            this.type = type;
            this.extension = type == SaveGameType.JSON ? JSON_EXTENSION : BINARY_EXTENSION;
        }

        /// <summary>
        /// Add the saveLoadData to the save list
        /// </summary>
        /// <param name="saveLoadData"></param>
        private void AddSaveLoadDataRoot(SaveLoadData saveLoadData)
        {
            saveLoadDataList.Add(saveLoadData);
        }

        /// <summary>
        /// Save current ISavableRoot register to the manager
        /// </summary>
        /// <param name="fileName"></param>
        public void Save(string fileName)
        {
            saveDataRoot.bufferChunks.Clear();

            foreach (var data in saveLoadDataList)
            {
                var chunk = new SaveDataBuffer.BufferChunk();
                data.SaveData(chunk.jsonChunk);
                chunk.classTypeName = data.GetType().FullName;
                saveDataRoot.bufferChunks.Add(chunk);
            }

            string directoryToCreate = Path.GetDirectoryName(fileName);

            // Rebuilds the directory part of fileName under persistentDataPath one level at a
            // time, creating missing folders; "saves/slot1" yields persistentDataPath/saves. With
            // no directory part, the split yields one empty name and only the root plus a
            // separator is checked.
            string[] dirs = directoryToCreate.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            directoryToCreate = Application.persistentDataPath;

            foreach (var dir in dirs)
            {
                directoryToCreate += Path.AltDirectorySeparatorChar + dir;

                if (!Directory.Exists(directoryToCreate))
                {
                    Directory.CreateDirectory(directoryToCreate);
                }
            }


            // The extension depends on the save type, so JSON and binary saves with the same name
            // are separate files.
            string path = Path.Combine(Application.persistentDataPath, (fileName + this.extension));
            CustomLog.Log("Savegame filepath = " + path);

            if (type == SaveGameType.JSON)
            {
                var jsonString = JsonUtility.ToJson(saveDataRoot);
                File.WriteAllText(path, jsonString);
            }
            else
            {
                BinaryFormatter bf = new BinaryFormatter();
                FileStream file = File.Create(path);
                bf.Serialize(file, saveDataRoot);
                file.Close();
            }
        }

        /// <summary>
        /// Load current saved file
        /// </summary>
        /// <param name="fileName"></param>
        public void Load(string fileName)
        {
            saveDataRoot.bufferChunks.Clear();

            string filePath = Path.Combine(Application.persistentDataPath, (fileName + this.extension));


            // A missing file leaves every record untouched and the buffer empty.
            if (File.Exists(filePath))
            {
                if (type == SaveGameType.JSON)
                {
                    string jsonString = File.ReadAllText(filePath);
                    // Fills the buffer cleared above, so a file without chunks leaves the list
                    // empty.
                    JsonUtility.FromJsonOverwrite(jsonString, saveDataRoot);
                }
                else
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new SaveDataBinder();
                    FileStream fileStream = File.Open(filePath, FileMode.Open);
                    // The binary path replaces the buffer object with the deserialized one.
                    saveDataRoot = (SaveDataBuffer)bf.Deserialize(fileStream);
                    fileStream.Close();
                }
                foreach (var savableData in saveLoadDataList)
                {
                    foreach (var savableChunk in saveDataRoot.bufferChunks)
                    {
                        // With n records and m chunks this makes n×m LoadData calls, so each
                        // record also receives other types' chunks. Type.GetType with a bare full
                        // name finds only types in the calling assembly or mscorlib; for any other
                        // name it yields null.
                        savableData.LoadData(Type.GetType(savableChunk.classTypeName), savableChunk.jsonChunk);
                    }
                }
            }
        }

        /// <summary>
        /// Register to record an iSavableRoot
        /// </summary>
        /// <param name="iSavableRoot"></param>
        public void Register(ISaveLoadRoot iSavableRoot)
        {
            // The root calls AddSaveLoadDataRoot once for each record it owns.
            iSavableRoot.RegisterToManager(AddSaveLoadDataRoot);
        }

        public void CheckForUniqueId()
        {
        }
        #endregion
    }
}
