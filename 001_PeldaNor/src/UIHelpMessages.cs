/*
 * Reacts to tracking events inherited from SymerexTrackingEvent by toggling hint objects and
 * tinting a camera crosshair. Detection hides the marker icon and applies the scanning tint, loss
 * restores the icon and a white tint, and finishing capture hides both the scan hint and the
 * crosshair.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Help messages that guide the user while interacting with the experience.
/// </summary>
public class UIHelpMessages : SymerexTrackingEvent {
    
    public GameObject m_scanEntireMarkerMessage;
    public GameObject m_lanrezoMarkerIcon;

    public Image m_cameraCrosshair;

    [Header("Color feedback")]
    [ColorUsage(false)]
    public Color m_scanningColor = Color.blue;
    /// <summary>
    /// Alpha shared by the idle and scanning tints; each tint keeps its own RGB but takes this
    /// value as its alpha.
    /// </summary>
    [Range(0f,1f)]
    public float m_crosshairTransparency = 0.50980395f;

    //Handles image target detection messages
    public override void TargetDetected() {
        m_lanrezoMarkerIcon.SetActive(false);
        setCrosshairScanning();
    }

    public override void TargetLost() {
        m_lanrezoMarkerIcon.SetActive(true);
        setCrosshairIdle();
    }

    public override void TargetNeedsHelpScanning() {
        m_scanEntireMarkerMessage.SetActive(true);
    }

    //Hides UI elements that are no longer needed
    public override void TargetFinishedCapture() {
        m_scanEntireMarkerMessage.SetActive(false);
        hideCameraCrosshair();
    }

    private void setCrosshairIdle() {
        Color idleColor = Color.white;
        idleColor.a = m_crosshairTransparency;
        m_cameraCrosshair.color = idleColor;
    }

    private void setCrosshairScanning() {
        Color activeColor = m_scanningColor;
        activeColor.a = m_crosshairTransparency;
        m_cameraCrosshair.color = activeColor;
    }

    private void hideCameraCrosshair() {
        // Deactivates the whole crosshair object, while TargetLost only recolors it, so nothing in
        // this class shows it again after capture finishes.
        m_cameraCrosshair.gameObject.SetActive(false);
    }
}
