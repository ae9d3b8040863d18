/*
 * Builds an analytics event record through chained setters. Each setter stores one field and
 * returns the same instance, so calls can be strung together. Custom dimensions accumulate in a
 * dictionary keyed by index.
 */
using System.Collections.Generic;

namespace PeldaNor
{
    public class AnalyticsTrackEvent
    {
        public string Action;

        public string Category;

        public string Label;

        /// <summary>
        /// Nullable so an event can carry no value at all; it stays null until SetEventValue is
        /// called.
        /// </summary>
        public int? Value;

        public Dictionary<int, string> CustomDimensions = new Dictionary<int, string>();

        public AnalyticsTrackEvent SetEventCategory(string category)
        {
            this.Category = category;
            return this;
        }

        public AnalyticsTrackEvent SetEventAction(string action)
        {
            this.Action = action;
            return this;
        }

        public AnalyticsTrackEvent SetEventLabel(string label)
        {
            this.Label = label;
            return this;
        }

        public AnalyticsTrackEvent SetCustomDimension(int index, string val)
        {
            // Indexer assignment overwrites any earlier value at the same index rather than
            // throwing on a duplicate key.
            this.CustomDimensions[index] = val;
            return this;
        }

        public AnalyticsTrackEvent SetEventValue(int eventValue)
        {
            this.Value = eventValue;
            return this;
        }

        public string GetEventLabel()
        {
            return this.Label;
        }
    }
}
