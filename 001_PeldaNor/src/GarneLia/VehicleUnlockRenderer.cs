/*
 * Presents a newly unlocked vehicle. Start takes the vehicle type from the navigation store's
 * LoadPayload, or BlitzSpeeder when that is null. It then instantiates that prefab from PList
 * under SpawnRoot. Update spins SpawnRoot each frame, and Escape or Close dispatch
 * CloseFlierUnlock once. The renderer registers with CRConfigurationStore, but Refresh takes no
 * action.
 */
using System.Collections;
using DG.Tweening;
using FluxUnity;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GarneLia
{
    public class VehicleUnlockRenderer : FluxBaseRenderer
    {
        public Transform SpawnRoot;
        public Image BlockPanel;
        public PrefabDatabase PList;
        public GameObject ContinueButton;

        private CRConfigurationStore _Store;
        private bool m_Uregistered;
        public float RotSpeed = 1;
        private bool _Closing;

        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<CRConfigurationStore>.Instance;
            _Store.RegisterObserver(this);
            var vehType = VehicleType.BlitzSpeeder;
            if (FluxBaseMonoBehaviourStore<CRNavigationStore>.Instance.LoadPayload != null)
            {
                // The payload is cast straight to VehicleType, so it has to hold a vehicle type
                // value.
                vehType = (VehicleType) FluxBaseMonoBehaviourStore<CRNavigationStore>.Instance.LoadPayload;
            }
            StartCoroutine(DoAnimation(vehType));
            BlockPanel.gameObject.SetActive(true);
        }

        private IEnumerator DoAnimation(VehicleType fType)
        {
            var vehiclePrefab = Instantiate(PList.VehicleList[fType]);
            vehiclePrefab.transform.SetParent(SpawnRoot,false);
            vehiclePrefab.transform.localPosition = Vector3.zero;
            // The copy stays inactive while it is set up and is activated once its Rigidbody has
            // been made kinematic.
            vehiclePrefab.gameObject.SetActive(false);
            ContinueButton.SetActive(true);
            BlockPanel.raycastTarget = false;

            var rb = vehiclePrefab.GetComponent<Rigidbody>();
            if (rb != null)
            {
                // Kinematic, so physics forces such as gravity do not move the display copy while
                // it spins.
                rb.isKinematic = true;
            }
            
            
            vehiclePrefab.gameObject.SetActive(true);
            BlockPanel.DOFade(0, 1);
            yield return new WaitForSeconds(3.0f);

            while (true) {
                yield return new WaitForSeconds(Random.Range(4, 9));
            }
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                ProcessBackButton();
            };
            
            // Turns at RotSpeed degrees per second. With the default of 1, a full turn takes 360
            // s.
            SpawnRoot.Rotate(Vector3.up, Time.deltaTime*RotSpeed);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
        }

        private void OnDestroy()
        {
            if (!m_Uregistered)
            {
                m_Uregistered = true;
                // Unregisters once, going through the store's Instance rather than the cached
                // _Store.
                FluxBaseMonoBehaviourStore<CRConfigurationStore>.Instance.UnregisterObserver(this);
            }

        }

        public void ProcessBackButton()
        {
            Close();
        }

        public void Close()
        {
            // _Closing makes repeated closes dispatch only one CloseFlierUnlock.
            if(_Closing) return;
            _Closing = true;
           

            FluxDispatcher<CRDispatcher>.Instance.Dispatch(new CloseFlierUnlock());
        }
      
    }
}
