/*
 * Countdown display for the current playlist's unlock window, shown as days, hours, minutes and
 * seconds plus a fill amount. While enabled, a coroutine refreshes it every half second when
 * isActive, or clears it every 0.05 seconds when it is neither active nor starting. StartTimer
 * runs a separate animation that counts the digits up over animationTime seconds and keeps
 * isActive false until it finishes, so the polling loop does not overwrite it. When the time left
 * drops below zero, UpdateTimer dispatches EmojiMusic_TimesUp and makes the timer inactive.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EmojiMusic.UI {

    public class TimerElem : MonoBehaviour {
        public static float ANIMATION_TIME = 7f;

        public bool isActive = true;
        public bool isWave;
        public Image fillTimer;
        public TextMeshProUGUI text_days;
        public TextMeshProUGUI text_hours;
        public TextMeshProUGUI text_minutes;
        public TextMeshProUGUI text_seconds;
        public bool isStarting;

        private Animator animator;

        private Coroutine timerRoutine;

        public void SetTimeMaximum(int t) {
            
        }

		public void StartTimer(float animationTime, float delay = -1) {
            StartCoroutine(FillTimer(animationTime, delay));
        }

        IEnumerator FillTimer(float animationTime, float delay)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            float progress = 0f;
            TimeSpan currentTime;
            currentTime = DateTime.Now.ToUniversalTime().Subtract(FluxUnity.FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist.unlockedTime);
            // Fraction of the window still left: if MAX_TIME were 10 hours with 4 elapsed, this is
            // 1 - 4/10 = 0.6; the wave variant always fills to 1.
            float maxTime = 1 - (float)(currentTime.TotalSeconds / Macros.MAX_TIME.TotalSeconds);
            if (isWave)
            {
                maxTime = 1f;
            }

            animator.SetBool("Charge", true);
            isStarting = true;
            isActive = false;
            while (progress < 1.0f)
            {
                // Digits count up from zero toward the full MAX_TIME in step with progress, not
                // toward the real remaining time.
                var currentTime2 = TimeSpan.FromSeconds(progress * Macros.MAX_TIME.TotalSeconds);
                text_days.text = currentTime2.Days.ToString("00");
                text_hours.text = currentTime2.Hours.ToString("00");
                text_minutes.text = currentTime2.Minutes.ToString("00");
                text_seconds.text = currentTime2.Seconds.ToString("00");
                if (isWave)
                {
                    animator.SetFloat("Fill", progress);
                }
                else
                {
                    fillTimer.fillAmount = progress * maxTime;
                }
                // Based on frame time, so the loop lasts about animationTime seconds regardless of
                // frame rate; 7 seconds at 60 fps is about 420 frames.
                progress = progress + Time.deltaTime / animationTime;
                yield return new WaitForEndOfFrame();
            }
            isActive = true;
            isStarting = false;
            // Snap to the exact end value, since the last loop step stops short of progress 1.
            if (isWave)
            {
                animator.SetFloat("Fill", 1f);
            }
            else
            {
                fillTimer.fillAmount = maxTime;
            }
            // The wave variant leaves the Charge flag set.
            if (!isWave)
            {
                animator.SetBool("Charge", false);
            }
        }

        private void UpdateTimer() {
            // Nothing is updated or dispatched while no playlist is selected.
            if (FluxUnity.FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist == null)
            {
                return;
            }

            TimeSpan currentTime;
            TimeSpan timeLeft;
            float remainingTime;
            currentTime = DateTime.Now.ToUniversalTime().Subtract(FluxUnity.FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist.unlockedTime);
            timeLeft = Macros.MAX_TIME.Subtract(currentTime);
            
            text_days.text = timeLeft.Days.ToString("00");
            text_hours.text = timeLeft.Hours.ToString("00");
            text_minutes.text = timeLeft.Minutes.ToString("00");
            text_seconds.text = timeLeft.Seconds.ToString("00");

            // Negative once more than MAX_TIME has passed since unlock, which triggers the
            // times-up branch below.
            remainingTime = 1 - (float) (currentTime.TotalSeconds / Macros.MAX_TIME.TotalSeconds);
            // Without a fill image, the same fraction goes to the Animator's Fill parameter.
            if (fillTimer != null)
            {
                fillTimer.fillAmount = remainingTime;
            }
            else
            {
                animator.SetFloat("Fill", remainingTime);
            }

            if (remainingTime < 0)
            {
                EmojiMusic_Dispatcher.Instance.Dispatch(new EmojiMusic_TimesUp() {
                });
				// ResetData zeroes the display, and setting isActive to false hands the loop over
				// to repeated clearing.
				ResetData();
				isActive = false;
			} else
            {
                isActive = true;
            }

            
        }

        void ResetData()
        {
            text_days.text = "00";
            text_hours.text = "00";
            text_minutes.text = "00";
            text_seconds.text = "00";
            if (fillTimer != null)
            {
                fillTimer.fillAmount = 0;
            }
            else
            {
                animator.SetFloat("Fill", 0);
            }
        }

        private void OnEnable()
        {
            if (timerRoutine != null)
            {
                StopCoroutine(timerRoutine);
            }
            // The Animator is fetched here, so StartTimer needs the component enabled first.
            animator = GetComponent<Animator>();
			timerRoutine = StartCoroutine(UpdateTimer_routine());
        }

		private void OnDisable() {
			if (timerRoutine != null) {
				StopCoroutine(timerRoutine);
			}
		}

		IEnumerator UpdateTimer_routine() {
            // The first update comes half a second after enabling.
            yield return new WaitForSeconds(0.5f);
            while (true) {
                if (isActive)
                {
                    UpdateTimer();
                    yield return new WaitForSeconds(0.5f);
                } else
                {
                    if (!isStarting) {
                        ResetData();
                    }
                    yield return new WaitForSeconds(0.05f);
                }
            }
       
        }
    }
}
