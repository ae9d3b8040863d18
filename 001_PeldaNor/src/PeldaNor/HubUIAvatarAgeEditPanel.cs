/*
 * Turns six gender and age-tier toggles into a gender code ("M" or "F") and a birthday set 2, 7 or
 * 10 years before now, stored as an int from EpochConverter, then raises OnToggleOn.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeldaNor
{
    public class HubUIAvatarAgeEditPanel : MonoBehaviour
    {
        [SerializeField]
        private Toggle _MaleTier1;
        [SerializeField]
        private Toggle _FemaleTier1;
        [SerializeField]
        private Toggle _MaleTier2;
        [SerializeField]
        private Toggle _FemaleTier2;
        [SerializeField]
        private Toggle _MaleTier3;
        [SerializeField]
        private Toggle _FemaleTier3;

        public string Gender { get; private set; }
        public int Birthday { get; private set; }
        public UnityEvent OnToggleOn;

        public void OnChange(Toggle t)
        {
            // Events for a toggle turning off are ignored, so only the toggle being switched on
            // drives an update.
            if (!t.isOn)
                return;

            // If no toggle is on, the birthday stays at now and Gender keeps its previous value.
            DateTime bDay = DateTime.Now;
            
            // Toggles are checked in this order and the first one that is on wins. Tier 1 means 2
            // years back, tier 2 means 7 and tier 3 means 10.
            if (_MaleTier1.isOn)
            {
                Gender = "M";
                bDay = DateTime.Now.AddYears(-2);
            }
            else if (_FemaleTier1.isOn)
            {
                Gender = "F";
                bDay = DateTime.Now.AddYears(-2);
            }
            else if (_MaleTier2.isOn)
            {
                Gender = "M";
                bDay = DateTime.Now.AddYears(-7);
            }
            else if (_FemaleTier2.isOn)
            {
                Gender = "F";
                bDay = DateTime.Now.AddYears(-7);
            }
            else if (_MaleTier3.isOn)
            {
                Gender = "M";
                bDay = DateTime.Now.AddYears(-10);
            }
            else if (_FemaleTier3.isOn)
            {
                Gender = "F";
                bDay = DateTime.Now.AddYears(-10);
            }

            // The result of FromDateTime is cast to int before it is stored.
            Birthday = (int)EpochConverter.FromDateTime(bDay);

            // Listeners run after both Gender and Birthday are set, so they can read the new
            // values.
            if (OnToggleOn != null)
                OnToggleOn.Invoke();
        }
    }
}
