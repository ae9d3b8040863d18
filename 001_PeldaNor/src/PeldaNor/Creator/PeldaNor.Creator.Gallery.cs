/*
 * Holds the serialized list of drawings and renumbers them after deserialization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor.Creator {

	[Serializable]
    public class Gallery : ISerializationCallbackReceiver {

		public List<Drawing> Drawings;

		public void OnAfterDeserialize() {
			// Each drawing's Index becomes its list position, replacing any serialized value.
			Drawings.ForEach ((Drawing drawing, int index) => {
				drawing.Index = index;
			});
		}

		public void OnBeforeSerialize() {
		}

    }
}
