/*
 * Asset that maps string keys to TextMeshPro fonts. FontsDict closes the generic SDictionary so
 * the field has a concrete serializable type.
 */
using System;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;

namespace Cynero.MK.Ralvovik
{
    [CreateAssetMenu(fileName = "New Font Assets", menuName = "Ralvovik/New Font dictionary", order = 4)]
    public class FontsScriptable : ScriptableObject
    {
        public FontsDict FontsAssets;
    }
    
    [Serializable]
    public class FontsDict: SDictionary<string, TMP_FontAsset>{}
}
