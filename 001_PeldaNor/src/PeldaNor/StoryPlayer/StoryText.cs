/*
 * Holds a text string whose attributes merge the user's settings over theme defaults, converting
 * implicitly to its plain string.
 */
using System;
using AdvancedInspector;
using UnityEngine.Serialization;
using UnityEngine;
using StoryPlayer;

namespace PeldaNor.StoryPlayer
{
    [Serializable]
    public class StoryText
    {
        public string String;

        /// <summary>
        /// FormerlySerializedAs lets data saved under the old field name "Attributes" load into
        /// this field.
        /// </summary>
        [Descriptor("Attributes", "Text Attributes")]
        [FormerlySerializedAs("Attributes")]
        // Stores user defined attributes
        [SerializeField] private StoryTextAttributes UserDefinedAttributes;

        // Stores theme defined attributes
        [NonSerialized] private StoryTextAttributes DefaultAttributes;

        // Stores all attributes OR user defined ones
        [NonSerialized] private StoryTextAttributes ProcessedAttributes;

        public StoryTextAttributes Attributes
        {
            get {
                // The merge runs once and is cached, so SetDefaultAttributes must be called before
                // the first read to take effect; without defaults, the user-defined attributes are
                // returned as they are.
                if (ProcessedAttributes == null && DefaultAttributes != null)
                {
                    ProcessedAttributes = UserDefinedAttributes.DefaultedTo(DefaultAttributes);
                }

                if (ProcessedAttributes == null)
                {
                    ProcessedAttributes = UserDefinedAttributes;
                }

                return ProcessedAttributes;
            }
        }

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(String); }
        }

        public void SetDefaultAttributes(StoryTextAttributes DefaultAttributes)
        {
            this.DefaultAttributes = DefaultAttributes;
        }

        public static implicit operator string(StoryText t)
        {
            return t.String;
        }
    }
}
