/*
 * Grants one star after a video reward event. It waits for the video screen to close, waits until
 * the avatar frame singleton exists, slides the frame in, and then sends a star from the source
 * marker's position. The source marker is visible from the frame's appearance until the star has
 * been counted. The caller's completion callback runs a fixed four seconds after the star is sent.
 */
using System.Collections;
using FluxUnity;
using UnityEngine;
using UnityEngine.Events;

namespace PeldaNor.Services.Video
{
    public class VideoStarRewardRenderer : FluxBaseRenderer
    {
        [SerializeField]
        RectTransform m_StarSourceTransform;

        #region FluxBaseRenderer
        const float HIDE_DELAY = 2f;
        private bool _Unregistered;

        private void Start()
        {
            FluxBaseMonoBehaviourStore<VideoStore>.Instance.RegisterObserver(this);
        }

        private void OnDestroy()
        {
            if (!_Unregistered && FluxBaseMonoBehaviourStore<VideoStore>.InstanceExists)
            {
                FluxBaseMonoBehaviourStore<VideoStore>.Instance.UnregisterObserver(this);
            }
            _Unregistered = true;
        }

        public override void Refresh(IFluxEvent transition)
        {

            if (transition is VideoRewardedEvent)
            {
                var evt = transition as VideoRewardedEvent;
                AwardStars(evt.OnComplete);
            }
        }

        private void AwardStars(UnityAction onComplete = null)
        {
            StartCoroutine(AddStars(onComplete));
        }

        private IEnumerator AddStars(UnityAction onComplete = null)
        {
            //wait while the video screen closes completely
            yield return new WaitForSeconds(1);

            // Blocks until the avatar frame singleton has an instance, since the lines after it
            // call Instance directly.
            Coroutine<AvatarFrameRenderer> routine = this.StartCoroutine<AvatarFrameRenderer>(AssetSingleton<AvatarFrameRenderer>.WaitForInstance());
            yield return routine.coroutine;

            m_StarSourceTransform.gameObject.SetActive(true);

            // Star sending starts only from the frame's show callback, not right after Show is
            // called.
            AssetSingleton<AvatarFrameRenderer>.Instance.Show(CornerSlideType.UpperLeftHorizontal, new Vector2(20, 0), ()=>{
                StartCoroutine(SendStars(onComplete));
            });
            
        }

        private IEnumerator SendStars(UnityAction onComplete = null)
        {
            var starPos = m_StarSourceTransform.position;

            // The marker's position is read first so the star starts from it. After the increment,
            // the total is saved, the frame hides after HIDE_DELAY seconds, and the marker is
            // turned off.
            AssetSingleton<AvatarFrameRenderer>.Instance.IncrementStars(1, StarSource.WatchVideo, starPos, () => {
                AssetSingleton<AvatarFrameRenderer>.Instance.Save();
                AssetSingleton<AvatarFrameRenderer>.Instance.Invoke("Hide", HIDE_DELAY);
                m_StarSourceTransform.gameObject.SetActive(false);
                });

            // The completion callback waits on a fixed timer, not on the increment callback above.
            yield return new WaitForSeconds(4f);
            if (onComplete != null)
                onComplete();
        }

        #endregion

    }
}
