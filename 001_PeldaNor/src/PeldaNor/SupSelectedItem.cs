/*
 * Groups a selected surprise item with its cell item, root position and optional screen-space
 * position.
 */
using UnityEngine;

namespace PeldaNor
{
    public class SupSelectedItem
    {
        public SurpriseCellItem CellItem { get; set; }
        public SurpriseItem Item { get; set; }
        public Vector3 RootPosition { get; set; }
        public Vector3? ScreenSpacePosition { get; set; }
    }
}
