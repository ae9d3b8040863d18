/*
 * Returns the component of type T already on the object, adding one only when none exists, so
 * repeated calls never stack duplicates.
 */
using UnityEngine;

namespace PeldaNor.StoryPlayer
{
    public static class GameObjectExtensions
    {
        public static T EnsureComponent<T>(this GameObject go) where T : Component
        {
            T component = go.GetComponent<T>();
            if (component == null)
            {
                component = go.AddComponent<T>();
            }
            return component;
        }
    }
}
