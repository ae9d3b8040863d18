/*
 * Exposes the most recently enabled asset of type T through Instance, which stays null until some
 * asset's OnEnable runs; subclasses that override OnEnable must call the base.
 */
using UnityEngine;

namespace EmojiMusic
{
    public abstract class SingletonScriptableObject<T> : ScriptableObject where T : ScriptableObject
    {
        static T _instance;

        public static T Instance
        {
            get
            {
                return _instance;
            }
        }

        protected virtual void OnEnable()
        {
            _instance = this as T;
        }
    }
}
