/*
 * Runs the end-of-campaign celebration screen. The block panel fades out, and after two seconds
 * input and the continue button are enabled. From then on the listed animators celebrate at random
 * until the coroutine stops. Escape or Close dispatch OpenMainMenu once, and OnDestroy unregisters
 * from the configuration store. Refresh ignores store events.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FluxUnity;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace FlyAngry
{
    public class EndGameRenderer : FluxBaseRenderer
    {
        public Image BlockPanel;


        public GameObject ContinueButton;
        public List<Animator> AnimatorList;

        private FlyAngryConfigurationStore _Store;
        private bool m_Uregistered;

        private void Start()
        {
            _Store = FlyAngryConfigurationStore.Instance;
            _Store.RegisterObserver(this);
            StartCoroutine(DoAnimation());
            // The panel swallows taps until DoAnimation clears its raycastTarget.
            BlockPanel.gameObject.SetActive(true);
        }
        private IEnumerator DoAnimation()
        {
            // DOFade tweens alpha to 0 over one second, and the two-second wait then keeps input
            // blocked for one more second.
            BlockPanel.DOFade(0, 1);
            yield return new WaitForSeconds(2);
            BlockPanel.raycastTarget = false;
            ContinueButton.SetActive(true);
            // Loops until the coroutine stops along with the component or its object.
            while (true)
            {
                for (int i = 0; i < AnimatorList.Count; i++)
                {
                    // Each animator has about a 40% chance per round, so a round may trigger none
                    // of them or all of them.
                    if (Random.Range(0f, 1f) > 0.6f)
                        AnimatorList[i].SetTrigger("celebration");
                }

                yield return new WaitForSeconds(2f);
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
            // Keeps repeated back presses from dispatching OpenMainMenu more than once.
            if (_Closing)
                return;


            _Closing = true;


            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new OpenMainMenu());
        }

    }
}
