/*
 * Plays the end-game celebration for the selected vehicle. Start shows the blocking panel, gets
 * CRConfigurationStore and runs DoAnimation. DoAnimation fades the panel over one second and moves
 * the GameObject mapped to SelectedVehicleType onto SpawnPoint. After one second it lets clicks
 * through and shows the continue button. Escape or the button dispatch CROpenMainMenu once.
 */
using DG.Tweening;
using FluxUnity;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GarneLia
{
    public class EndGameRenderer : MonoBehaviour
    {
        [System.Serializable]
        public class CheerVehicleDictionary : SDictionary<VehicleType, GameObject> { }

        public Image BlockPanel;
        public GameObject ContinueButton;
        public Transform SpawnPoint;
        public CheerVehicleDictionary VehicleList;
        private CRConfigurationStore _Store;
        private bool _Closing;

        private void Start()
        {
            BlockPanel.gameObject.SetActive(true);
            _Store = FluxBaseMonoBehaviourStore<CRConfigurationStore>.Instance;
            StartCoroutine(DoAnimation());
        }

        private IEnumerator DoAnimation()
        {
            BlockPanel.DOFade(0, 1);
            // The GameObject stored in VehicleList is itself reparented and placed at SpawnPoint's
            // origin; nothing is instantiated.
            var vehiclePrefab = VehicleList[_Store.SelectedVehicleType];
            vehiclePrefab.transform.SetParent(SpawnPoint);
            vehiclePrefab.transform.localPosition = Vector3.zero;
            vehiclePrefab.transform.localRotation = Quaternion.identity;
            yield return new WaitForSeconds(1.0f);
            // The panel stops blocking clicks only after the 1 s wait, together with the continue
            // button appearing.
            BlockPanel.raycastTarget = false;
            ContinueButton.SetActive(true);
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                ProcessBackButton();
            };
        }

        public void ProcessBackButton()
        {
            Close();
        }

        public void Close()
        {
            // _Closing makes repeated Escape presses or clicks dispatch only one CROpenMainMenu.
            if(_Closing) return;
            _Closing = true;
            FluxDispatcher<CRDispatcher>.Instance.Dispatch(new CROpenMainMenu());
        }
    }
}
