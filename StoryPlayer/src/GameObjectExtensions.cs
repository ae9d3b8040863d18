/*
 * Gets a GameObject's component of type T, adding one only when none is found, so repeated calls
 * reuse it.
 */
using UnityEngine;

namespace StoryPlayer {
	public static class GameObjectExtensions {
		public static T EnsureComponent<T>(this GameObject go) where T : Component {
			var component = go.GetComponent<T>();
			if (component == null) {
				component = go.AddComponent<T>();
			}
			return component;
		}
	}
}
