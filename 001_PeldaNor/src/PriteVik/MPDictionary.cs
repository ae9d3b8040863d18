/*
 * Lets a Dictionary survive Unity serialization by copying its pairs into two parallel lists
 * before saving and rebuilding the dictionary from them after loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PriteVik
{
    /// <summary>
    /// A Dictionary that Unity can serialize: the pairs are kept in two lists around serialization.
    /// </summary>
    [Serializable]
    public class MPDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField] private List<TKey> _Keys = new List<TKey>();
        [SerializeField] private List<TValue> _Values = new List<TValue>();

        public void OnBeforeSerialize()
        {
            _Keys.Clear();
            _Values.Clear();
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                _Keys.Add(pair.Key);
                _Values.Add(pair.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            Clear();
            for (int i = 0; i < _Keys.Count && i < _Values.Count; i++)
            {
                // The indexer is used, not Add, so a duplicate key keeps its last value instead of
                // throwing. Entries past the end of the shorter list are dropped.
                this[_Keys[i]] = _Values[i];
            }
        }
    }
}
