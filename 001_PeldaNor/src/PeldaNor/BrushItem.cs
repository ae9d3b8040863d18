/*
 * Asset describing one brush: its type, a name, an outline polygon and a centroid point.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PeldaNor {
    public class BrushItem : ScriptableObject { 
        public BrushType Type;
        public string BrushName;
        public List<Vector2> Polygon;
        public Vector2 Centroid;
    }
}
