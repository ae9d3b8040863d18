/*
 * Plays the fill particle effect when DAStore reports a bucket fill: the effect and its child
 * systems take the fill colour, and it restarts at the pointer position. Other refresh events are
 * ignored.
 */
using UnityEngine;
using FluxUnity;

namespace StoryPlayer.DrawingActivity {
    [DefaultExecutionOrder(-300)] // Lower number will execute first
    public class DAToolEffect : FluxBaseRenderer {
        [SerializeField] ParticleSystem m_StrokeEffect;
        [SerializeField] ParticleSystem m_FillEffect;

        DAStore m_Store;
        bool m_Unregistered;

        void Start() {
            m_Store = FluxBaseMonoBehaviourStore<DAStore>.Instance;
            m_Store.RegisterObserver(this);
        }

        void OnDestroy() {
            if (!m_Unregistered) {
                m_Unregistered = true;
                if (m_Store != null) {
                    m_Store.UnregisterObserver(this);
                }
            }
        }

        public override void Refresh(IFluxEvent refreshEvent) {
            if (refreshEvent is DABucketFill) {
                Color32 c = ((DABucketFill)refreshEvent).FillColor;
                SetupPSColors(c, m_FillEffect);
                // Screen position goes through the main camera; z is then fixed at 5 for a
                // constant depth.
                Vector3 pos =  Camera.main.ScreenToWorldPoint(Input.mousePosition);
                pos.z = 5;
                m_FillEffect.transform.position = pos;
                // Stop then Play restarts the effect even while an earlier fill is still playing.
                m_FillEffect.Stop();
                m_FillEffect.Play();
            }
        }

        void SetupPSColors(Color32 c, ParticleSystem pSystem) {
            var main = pSystem.main;
            main.startColor = new ParticleSystem.MinMaxGradient(c);

            // GetComponentsInChildren also returns pSystem itself, so the root is recoloured again
            // with every nested system.
            ParticleSystem[] pss = pSystem.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem p in pss) {
                var main2 = p.main;
                main2.startColor = new ParticleSystem.MinMaxGradient(c);
            }
        }
    }
}
