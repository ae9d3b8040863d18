/*
 * Holds a screen name and index-keyed custom dimensions for a screen-view record; the dimension
 * setter chains, while the name setter returns nothing.
 */
using System.Collections.Generic;

namespace PeldaNor
{
    public class AnalyticsTrackScreen
    {
        public string ScreenName;
        public Dictionary<int, string> CustomDimensions = new Dictionary<int, string>();

        public void SetScreenName(string name)
        {
            this.ScreenName = name;
        }

        public AnalyticsTrackScreen SetCustomDimension(int index, string val)
        {
            this.CustomDimensions[index] = val;
            return this;
        }

        public Dictionary<int, string> GetCustomDimensions()
        {
           // Returns the live dictionary, so a caller's changes alter this record.
           return this.CustomDimensions;
        }
    }
}
