using UnityEngine;
using System;
using Forge.Unity.IxraDor;

namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// Object that has a locked state.
    /// </summary>
    [Serializable]
    public class LockableObject : SaveLoadData
    {
        /// <summary>
        /// These flags are the state that the save system keeps for each level.
        /// </summary>
        public bool unlocked;
        public bool alreadySeen;


        // Methods

        public LockableObject(string id):base(id)
        {
            
        }
    }
}
