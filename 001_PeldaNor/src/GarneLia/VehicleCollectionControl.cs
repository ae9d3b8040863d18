/*
 * Collection tile showing a vehicle's portrait or locked portrait and reporting clicks with that
 * vehicle's data.
 */
using FluxUnity;
using GarneLia;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GarneLia
{
    public class VehicleCollectionControl : MonoBehaviour
    {
        public VehicleType VehicleType;
        public Image VehicleImage;
        public Button Button;
        private VehicleData _VehicleData;
        private bool _IsUnlocked;

        public void Initialize(VehicleData data, bool unlocked, UnityAction<VehicleData> onClick)
        {
            this._VehicleData = data;
            ToggleLock(unlocked);
            // Clears old listeners so re-initializing a tile never stacks callbacks. The lambda
            // reads _VehicleData at click time.
            Button.onClick.RemoveAllListeners();
            Button.onClick.AddListener(() => { onClick(this._VehicleData); });
        }

        /// <summary>
        /// Initialize must set the vehicle data first, since the sprite comes from it.
        /// </summary>
        public void ToggleLock(bool isUnlocked)
        {
            this._IsUnlocked = isUnlocked;
            if (!this._IsUnlocked)
            {
                this.VehicleImage.sprite = this._VehicleData.LockedPortrait;
            }
            else
            {
                this.VehicleImage.sprite = this._VehicleData.Portrait;
            }
        }
    }
}
