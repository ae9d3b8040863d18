/*
 * Unity assets that describe prebuilt hex segments. A list asset made from the Segment/List menu
 * holds the normal and goal layouts and the segment size. Each layout holds serialized cells with
 * axial coordinates and per-cell restriction data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    [Serializable]
    public class HexSegmentCell
    {
        public long ID;
        public int Q;
        public int R;
        public int RestrictionColorID;
        public BubbleItemType Restriction;
    }

    [CreateAssetMenu(fileName = "SegmentList", menuName = "Segment/List", order = 1)]
    public class HexSegmentData : ScriptableObject
    {
        public List<HexSegmentLayout> SegmentList;
        public List<HexSegmentLayout> SegmentGoalList;
        public int SegmentWidth;
        public int SegmentHeight;        
    }

    public class HexSegmentLayout : ScriptableObject
    {   
        public List<HexSegmentCell> CellList;

        public bool HasGoal;

        public List<int> ConnectableIndexes;

        public SegmentDifficulty Difficulty;       
    }
}
