/*
 * Asset holding an ordered list of brush items.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PeldaNor {
    public class BrushList : ScriptableObject {
        public List<BrushItem> ItemList;
    }
}
