/*
 * Save data for the room, holding the waypoint index to restore on entry; loading, saving and
 * FilePath come from PersistentDataHelper.
 */
using MKEssentials;
using System.IO;
using UnityEngine;

namespace CalraTra
{
    [System.Serializable]
    public class KidsRoom_PersistentData : PersistentDataHelper<KidsRoom_PersistentData>
    {
        /// <summary>
        /// Serialized despite being private so the index is written to and read from the save file.
        /// </summary>
        [SerializeField]
        private int _LastNavigationIndex = 0;
        public int LastNavigationIndex => _LastNavigationIndex;

        public KidsRoom_PersistentData() : base()
        {
            _LastNavigationIndex = 0;
        }

        public void SetNavigationIndex(int index)
        {
            _LastNavigationIndex = index;
        }

        /// <summary>
        /// Lets camera navigation tell a first run, with no file yet, from a saved state.
        /// </summary>
        public bool ExistsInDisk => File.Exists(FilePath);
    }
}
