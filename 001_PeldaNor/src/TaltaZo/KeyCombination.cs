/*
 * Serializable inspector data tying a tag and a list of key codes to a UnityEvent for that
 * combination.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
#pragma warning disable 0649

namespace TaltaZo
{
    [Serializable]
    public class KeyCombination
    {
        public string tag;
        public List<KeyCode> list = new List<KeyCode>();
        public UnityEvent onCombinationPressed;
    }

}
