/*
 * Drives a progress bar from the player's forward travel. The first frame with a current vehicle
 * records its z as the start, and each later frame sets bar and fill to distance covered over
 * LevelLength. A level length of 0 disables the control in Start. Starting at z 10 in a 1000-long
 * level, z 510 gives 0.5.
 */
using UnityEngine;
using UnityEngine.UI;
using FluxUnity;
namespace GarneLia
{ 
    public class CarProgressControl : MonoBehaviour
    {
        public Scrollbar BarScroll;
        public Image FillBar;

        private CRGameStore _Store;
        private bool _Initialized;
        private float _StartPos;

        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<CRGameStore>.Instance;
            if (_Store.LevelParameters.LevelLength == 0)
            {
                this.gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            if (_Store.CurrentVehicle != null)
            {
                if (!_Initialized)
                {
                    Init();
                }

                var p = (_Store.CurrentVehicle.transform.position.z - _StartPos) / _Store.LevelParameters.LevelLength;

                BarScroll.value = p;
                FillBar.fillAmount = p;
            }
        }

        private void Init()
        {
            _StartPos = _Store.CurrentVehicle.transform.position.z;
            _Initialized = true;
        }
    }
}
