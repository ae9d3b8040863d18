/*
 * Groups a surprise item, its progress and a family color, which callers set through public
 * properties after the empty constructor runs.
 */
using UnityEngine;

namespace PeldaNor
{
    public class SurpriseryGameParameters
    {
        public SurpriseryGameParameters()
        {
            
        }

        public SurpriseItem SurpriseItem { get; set; }
        public SurpriseProgress SurpriseProgress { get; set; }
        public Color FamilyColor { get; set; }
    }
}
