/*
 * Holds one action unit reported by the tracker: its index, name and used flag, set at
 * construction, and a value that starts at 0 and is overwritten on each refresh.
 */
using System;
using UnityEngine;

namespace PeldaNor
{
    [Serializable]
    public class ActionUnitData
    {
        public string Name;
        public int Index;
        public bool Used;
        public float Value;

        public ActionUnitData(int index, string name, bool used)
        {
            Index = index;
            Name = name;
            Used = used;
            Value = 0;
        }
    }
}
