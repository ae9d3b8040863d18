/*
 * Presents a newly unlocked flier. Start forces portrait orientation and reads the flier type from
 * GameNavigationStore's LoadPayload. It then runs a timed reveal: the type's UI prefab is
 * instantiated hidden under SpawnRoot, a puff plays, and the bird appears. After that input and
 * the continue button are enabled, and the bird celebrates at random intervals. Escape and Close
 * dispatch CloseFlierUnlock once, and Refresh ignores store events.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FluxUnity;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace FlyAngry
{

    public class FlierUnlockRenderer : FluxBaseRenderer
    {

        public Transform SpawnRoot;
        public Image BlockPanel;
        public PrefabListing PList;
        public ParticleSystem SpawnPuff;

        public GameObject ContinueButton;
        
        private FlyAngryConfigurationStore _Store;
        private bool m_Uregistered;

        private void Start()
        {
            Screen.orientation = ScreenOrientation.Portrait;
            
            _Store = FlyAngryConfigurationStore.Instance;
            _Store.RegisterObserver(this);
            // LoadPayload must unbox to FlierType, or the cast throws.
            FlierType fType = (FlierType) FluxBaseStore<GameNavigationStore>.Instance.LoadPayload;

            StartCoroutine(DoAnimation(fType));
            BlockPanel.gameObject.SetActive(true);
        }

        [ShowInInspector]
        public void DoFinalAnimation()
        {
            StartCoroutine(DoAnimation(FlierType.Red));
        }
        
        private IEnumerator DoAnimation(FlierType fType)
        {
            var pref = PList.UIBirdList[fType];
            var flierObj = Instantiate(pref);

            MockFlier flier = flierObj.GetComponent<MockFlier>();
            flier.transform.SetParent(SpawnRoot, false);
            flier.transform.localPosition = Vector3.zero;
            // Timeline from the start: fade begins at 0, puff at 1.5 s, bird shown at 1.7 s, input
            // opens at 2.7 s.
            flier.gameObject.SetActive(false);

            BlockPanel.DOFade(0, 1);
            yield return new WaitForSeconds(1.5f);
            SpawnPuff.Play();
            yield return new WaitForSeconds(0.2f);
            flier.gameObject.SetActive(true);
            yield return new WaitForSeconds(1f);
            BlockPanel.raycastTarget = false;
            ContinueButton.SetActive(true);
            while (true)
            {
                flier.Celebrate();
                // Random.Range with int arguments excludes 9, so waits are 4 to 8 whole seconds.
                yield return new WaitForSeconds(Random.Range(4, 9));
            }
        }


        // Update is called once per frame
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                ProcessBackButton();
                return;
            }
        }


        public override void Refresh(IFluxEvent refreshEvent)
        {
        }

        private void OnDestroy()
        {
            if (!m_Uregistered)
            {
                m_Uregistered = true;
                FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance.UnregisterObserver(this);
            }
        }

        public void ProcessBackButton()
        {
            Close();
        }

        private bool _Closing = false;

        public void Close()
        {
            // Keeps repeated presses from dispatching CloseFlierUnlock more than once.
            if (_Closing)
                return;

            _Closing = true;

            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new CloseFlierUnlock());
        }
    }
}
