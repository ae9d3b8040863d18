using System;

namespace EmojiMusic
{
    /// <summary>
    /// A dictionary the inspector and JsonUtility can store (as key and value lists).
    /// </summary>
    [Serializable]
    public class EmojiMusic_Dictionary<TKey, TValue> : SDictionary<TKey, TValue>
    {
    }
}
