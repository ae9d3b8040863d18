/*
 * Asset describing one mask: display data, its prefab, profession, lock state, QR codes and a
 * price that defaults to 10.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

namespace Cynero.MK.Ralvovik
{
    [CreateAssetMenu(fileName = "New ralvovik", menuName = "Ralvovik/New Ralvovik Mask", order = 1)]
    public class RalvovikScriptable : ScriptableObject
    {
        public string Name;
        public bool IsLocked;
        /// <summary>
        /// Auto-properties without a serialized backing field are not saved in the asset, so
        /// TrialOver, MouthIsOpen and Locked hold runtime state only. The base mask writes
        /// MouthIsOpen.
        /// </summary>
        public bool TrialOver { get; set; }
        public bool MouthIsOpen { get; set; }
        public Sprite UnlockedSprite;

        [SerializeField]
        private AudioClip m_OpenMouthAudio;

        public AudioClip OpenMouthAudio => m_OpenMouthAudio;

        public GameObject Prefab;
        public RalvovikProfession Profession;
        public bool Locked { get; set; }
        public List<string> QrCode = new List<string>();
        public int Price = 10;
    }
}
