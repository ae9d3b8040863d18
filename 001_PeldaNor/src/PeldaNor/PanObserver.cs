/*
 * Slides this object horizontally when the store sends a pan event and dispatches a viewport-moved
 * event once it arrives. It also tints the background sprites and camera from the store's family
 * color, applied when the store has surprise progress, from Start or any later refresh. Each tint
 * blends the family color toward its preset color by the paired factor.
 */
using DG.Tweening;
using FluxUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    public class PanObserver : FluxBaseRenderer
    {
        /// <summary>
        /// Each Pn is the blend factor toward ColorPn: P1 and P2 tint lists 1 and 2, P3 to P6 tint
        /// lists 4 to 7, and P7 sets the camera background.
        /// </summary>
        public float P1 = 0.2f;
        public Color ColorP1 = Color.white;
        public float P2 = 0.1f;
        public Color ColorP2 = Color.white;
        public float P3 = 0.05f;
        public Color ColorP3 = Color.white;
        public float P4 = 0.2f;
        public Color ColorP4 = Color.white;
        public float P5 = 0.1f;
        public Color ColorP5 = Color.white;
        public float P6 = 0.8f;
        public Color ColorP6 = Color.white;
        public float P7 = 0.5f;
        public Color ColorP7 = Color.white;

        public List<SpriteRenderer> Color1List;
        public List<SpriteRenderer> Color2List;
        public List<SpriteRenderer> Color4List;
        public List<SpriteRenderer> Color5List;
        public List<SpriteRenderer> Color6List;
        public List<SpriteRenderer> Color7List;


        private BubblezorStore m_Store;
        private bool m_Uregistered;

        private bool m_ColorInitialized;

        private void Start()
        {
            m_Store = FluxBaseMonoBehaviourStore<BubblezorStore>.Instance;
            m_Store.RegisterObserver(this);
            // Colors can only be built once the store has surprise progress; otherwise Refresh
            // tries again.
            if (m_Store.SurpriseProgress != null)
                InitColorScheme();
        }


        // Update is called once per frame
        void Update()
        {
        }

        /// <summary>
        /// As renderer, this function is called whenever something needs to be refreshed.
        /// </summary>
        /// <param name="refreshEvent">If NULL, it's a request to refresh all; otherwise it's a specific event sent by the associated store.</param>
        public override void Refresh(IFluxEvent refreshEvent)
        {
            var e = refreshEvent as BubblePanEvent;
            if(e != null)
            {
                if (transform.position.x != e.NewX)
                {
                    // Duration is a tenth of the distance, for example a 20-unit move takes 2
                    // seconds.
                    var s = Mathf.Abs(e.NewX - transform.position.x) * 0.1f;
                    StartCoroutine(StartPan(e.NewX, s));
                }
                else
                {
                    // When no move is needed the viewport-moved event is sent at once, so
                    // listeners always get it.
                    OnViewportTranslationComplete();
                }
            }

            if (!m_ColorInitialized)
                if (m_Store.SurpriseProgress != null)
                    InitColorScheme();
        }

        private IEnumerator StartPan(float x, float d)
        {
            // Moves to targets beyond x = 5 wait, checking every 2.5 seconds, until the scene
            // transition is no longer showing.
            if(x > 5)
            {
                while (UnitySingleton<MKSceneTransitionHandler>.Instance.IsShowing)
                    yield return new WaitForSeconds(2.5f);
            }

            // The target resets y and z to 0; only x comes from the event.
            transform.
                DOMove(new Vector3(x, 0, 0), d).
                OnComplete(OnViewportTranslationComplete);
        }

        private void InitColorScheme()
        {
            m_ColorInitialized = false;

            // Lerp with factor t goes from the family color at 0 to the preset color at 1; P1 =
            // 0.2 keeps 80 percent of the family color.
            var c = Color.Lerp(m_Store.FamilyColor, ColorP1, P1);
            SetColor(Color1List, c);

            c = Color.Lerp(m_Store.FamilyColor, ColorP2, P2);
            SetColor(Color2List, c);

            c = Color.Lerp(m_Store.FamilyColor, ColorP3, P3);
            SetColor(Color4List, c);

            c = Color.Lerp(m_Store.FamilyColor, ColorP4, P4);
            SetColor(Color5List, c);

            c = Color.Lerp(m_Store.FamilyColor, ColorP5, P5);
            SetColor(Color6List, c);

            c = Color.Lerp(m_Store.FamilyColor, ColorP6, P6);
            SetColor(Color7List, c);

            c = Color.Lerp(m_Store.FamilyColor, ColorP7, P7);

            Camera.main.backgroundColor = c;
        }

        private void SetColor(List<SpriteRenderer> srList, Color color)
        {
            for (int index = 0; index < srList.Count; index++)
                srList[index].color = color;
        }

        /// <summary>
        /// Tells listeners the pan has finished, whether a tween ran or not.
        /// </summary>
        private void OnViewportTranslationComplete()
        {
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_BUBBLE_VIEWPORT_MOVED());
        }

        /// <summary>
        /// Called by Unity when the game object is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (!m_Uregistered)
            {
                m_Uregistered = true;
                if (m_Store != null)
                {
                    m_Store.UnregisterObserver(this);
                }
            }
        }
    }
}
