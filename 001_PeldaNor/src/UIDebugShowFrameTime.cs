using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class reports the current frame time back to the debugging UI
/// </summary>
public class UIDebugShowFrameTime : MonoBehaviour
{
    /// <summary>
    /// The label to use for showing the debugging information
    /// </summary>
	[SerializeField]
    private Text m_frameTimeLabel;

    /// <summary>
    /// The time (in seconds) to check and update the measured frame time.
    /// </summary>
	public float m_updateAfterSeconds = 0.25f;

    /// <summary>
    /// The appearance of the text label, with a customized format
    /// </summary>
    private static string c_frameTimeFormat = "Frame Time: {0:0.00} ms";

    /// <summary>
    /// This function is called when this script is reset via the Editor, an update the
    /// appropriate label that is being used.
    /// </summary>
    private void Reset()
    {
        m_frameTimeLabel = GetComponent<Text>();
    }

    /// <summary>
    /// When this script is active, start a coroutine to continuously
    /// update the debug display.
    /// </summary>
    void OnEnable()
    {
        StartCoroutine(updateTimeStats_coroutine());
    }

    /// <summary>
    /// A simple loop that constantly keeps track of the smoothed average of the last
    /// configured time samples, and sets it in the UI text.
    /// </summary>
    /// <returns></returns>
    IEnumerator updateTimeStats_coroutine()
    {
        // The loop ends once the component is disabled. OnEnable starts a fresh one.
        while (isActiveAndEnabled)
        {
            //
            // grab the current time in order to adjust the chart in the UI
            // http://docs.unity3d.com/ScriptReference/Time-unscaledDeltaTime.html
            //
            float measuredTime = Time.unscaledDeltaTime;
            // Shows only the last frame's unscaled duration. Time.timeScale does not affect it.
            m_frameTimeLabel.text = string.Format(c_frameTimeFormat, measuredTime * 1000.0f);
            //
            // repeat the loop after a specified amount of time, until we are disabled.
            //
            if (m_updateAfterSeconds != 0)
            {
                yield return new WaitForSeconds(m_updateAfterSeconds);
            }
            else
            {
                yield return null;
            }
        }
    }
}
