/*
 * Debug panel that binds sliders to the main camera's field of view, to the SmoothFollow camera's
 * height and target height offset, and to the World group's time scale; a toggle pauses or resumes
 * all clocks.
 */
using UnityEngine;
using UnityEngine.UI;
using FluxUnity;

namespace FlyAngry
{
    public class TweakPanelControler : MonoBehaviour
    {
        public Slider FovSlider;
        public Slider CurvatureSlider;
        public Slider HeightSlider;
        public Slider ClockSlider;
        public SmoothFollow CameraSF;

        public Text FovText;
        public Text HeightText;
        public Text CurvatureText;

        private float cSpeed = 1;

        /// <summary>
        /// Assigning Slider.value raises onValueChanged when the value changes, so any handlers
        /// wired to these sliders also run here.
        /// </summary>
        void Start()
        {
            FovSlider.value = Camera.main.fieldOfView;
            HeightSlider.value = CameraSF.Height;
            CurvatureSlider.value = CameraSF.TargetHeightDiff;
            ClockSlider.value = 1;
            FovText.text = "Fov: " + FovSlider.value;
            CurvatureText.text = "THeight: " + CurvatureSlider.value;
            HeightText.text = "Height: " + HeightSlider.value;
        }

        /// <summary>
        /// The handlers read the slider itself, not the value passed in.
        /// </summary>
        public void OnCurvatureChange(float value)
        {
            CurvatureText.text = "THeight: " + CurvatureSlider.value;
            CameraSF.TargetHeightDiff = CurvatureSlider.value;
        }

        public void OnFovChange(float value)
        {
            FovText.text = "Fov: " + FovSlider.value;
            Camera.main.fieldOfView = FovSlider.value;
        }

        public void OnHeightChange(float value)
        {
            HeightText.text = "Height: " + HeightSlider.value;
            CameraSF.Height = HeightSlider.value;
        }

        public void OnClockChange(float value)
        {
            // Applied at once with no ramp; TimeManager ignores it while paused.
            TimeManager.Instance.SetGroupTimeScale(ClockGroup.World,value,0);
        }


        /// <summary>
        /// Ignores the toggle's value and flips the pause state, but only when FlyAngryStore
        /// reports a current bird.
        /// </summary>
        public void OnToggle(bool value)
        {
            var bird = FlyAngryStore.Instance.CurrentBird;
            if (bird != null)
            {

                if (TimeManager.Instance.Paused)
                {
                    TimeManager.Instance.Resume();
                }
                else
                {
                    TimeManager.Instance.Pause();
                }
            }
        }
    }
}
