/*
 * ScriptableObject that only groups SpeechInfo assets into one serialized list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    [CreateAssetMenu(fileName = "SpeechList", menuName = "SpeechList", order = 1)]
    public class SpeechList : ScriptableObject
    {
        public List<SpeechInfo> List;
    }
}
