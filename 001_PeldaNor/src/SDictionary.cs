using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A Dictionary that Unity serializes: the pairs are written as two parallel lists and read back
/// into the dictionary after loading.
/// </summary>
[Serializable]
public class SDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    [SerializeField]
    List<TKey> _Keys = new List<TKey>();
    [SerializeField]
    List<TValue> _Values = new List<TValue>();

    /// <summary>
    /// The first pair that matches, or an empty pair (default key and value) when none does.
    /// </summary>
    public KeyValuePair<TKey, TValue> Find(Predicate<KeyValuePair<TKey, TValue>> match)
    {
        foreach (var pair in this)
        {
            if (match(pair))
            {
                return pair;
            }
        }
        return default(KeyValuePair<TKey, TValue>);
    }

    public void OnBeforeSerialize()
    {
        _Keys.Clear();
        _Values.Clear();
        foreach (var pair in this)
        {
            _Keys.Add(pair.Key);
            _Values.Add(pair.Value);
        }
    }

    /// <summary>
    /// A later duplicate key replaces the earlier one; keys without a value get the default.
    /// </summary>
    public void OnAfterDeserialize()
    {
        Clear();
        for (int i = 0; i < _Keys.Count; i++)
        {
            if (_Keys[i] == null)
            {
                continue;
            }
            this[_Keys[i]] = i < _Values.Count ? _Values[i] : default(TValue);
        }
    }
}
