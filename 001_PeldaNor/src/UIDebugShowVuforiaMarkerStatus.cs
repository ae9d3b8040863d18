using UnityEngine;
using UnityEngine.UI;
using Vuforia;

/// <summary>
/// This class reports the current vuforia marker status back to the debugging UI
/// </summary>
public class UIDebugShowVuforiaMarkerStatus : MonoBehaviour, ITrackableEventHandler
{
    /// <summary>
    /// Reference to the vuforia TrackableBehaviour that this class is setting the status of
    /// </summary>
    public TrackableBehaviour m_vuforiaImageTarget;

    /// <summary>
    /// Reference to the UI label that is used to report the current status
    /// </summary>
    public Text m_debugLabel;

    /// <summary>
    /// Format string for the debug text label
    /// </summary>
    private static string c_debugLabelFormat = "Vuforia Marker: {0}";

    /// <summary>
    /// When the script is either added to a game object or reset in the editor,
    /// try and find an appropriate UI label to set the status to.
    /// </summary>
    private void Reset()
    {
        m_debugLabel = GetComponent<Text>();
    }

    /// <summary>
    /// The the debug Status script sholuld be reporting its status back to the vuforia
    /// trackable detection event handler so we can report is status internally
    /// </summary>
    private void Start()
    {
        // The image target must be assigned in the inspector before Start, or registration fails.
        m_vuforiaImageTarget.RegisterTrackableEventHandler(this);
    }

    /// <summary>
    /// When vuforia reports the new status change, set the debug label to match the status.
    /// </summary>
    /// <param name="newStatus"></param>
    public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus,
                                        TrackableBehaviour.Status newStatus)
    {
        // Shows the new status only. The previous status is not used.
        m_debugLabel.text = string.Format(c_debugLabelFormat, newStatus.ToString());
    }
}
