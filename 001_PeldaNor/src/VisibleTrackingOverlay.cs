/*
 * Drives a semi-transparent overlay through tracking stages: the detected, processing and applied
 * stages each tint the renderer with their own color at the shared alpha and enable it, while
 * start, loss and model load hide it. Reset, run by the Unity editor when the component is added
 * or reset, fills default colors and scales the overlay to match the parent image target.
 */
using UnityEngine;
using Vuforia;


/// <summary>
/// Provide a semi-transparent 3D overlay on top of the tracked image to provide digital feedback.
/// </summary>
public class VisibleTrackingOverlay : MonoBehaviour {
    public Renderer overlayRenderer;

    [ColorUsage(false)]
    public Color objectDetected;
    [ColorUsage(false)]
    public Color objectBeingProcessed;
    [ColorUsage(false)]
    public Color objectProcessed;
    [Header("Tracking state colors")]
    [Range(0f,1f)]
    public float alphaTransparency = 0.35f;

    public void TargetStarted() {
        hide();
    }

    public void TargetLost() {
        hide();
    }

    public void TargetDetected() {
        Color objectColor = objectDetected;
        objectColor.a = alphaTransparency;
        // Renderer.material hands back a per-renderer material instance, so this tint leaves the
        // shared material untouched.
        overlayRenderer.material.color = objectColor;
        overlayRenderer.enabled = true;
    }

    public void TargetProcessingTexture() {
        Color objectColor = objectBeingProcessed;
        objectColor.a = alphaTransparency;
        overlayRenderer.material.color = objectColor;
        overlayRenderer.enabled = true;
    }


    public void TargetTextureApplied() {
        Color objectColor = objectProcessed;
        objectColor.a = alphaTransparency;
        overlayRenderer.material.color = objectColor;
        overlayRenderer.enabled = true;
    }

    public void TargetModelLoaded() {
        hide();
    }

    private void hide() {
        overlayRenderer.enabled = false;
        overlayRenderer.material.color = Color.white;
    }

    //Overlay matches the scale of the image target for clear understanding
    private void Reset() {
        overlayRenderer = GetComponent<Renderer>();
        objectDetected = Color.red;
        objectBeingProcessed = Color.blue;
        objectProcessed = Color.green;

        ImageTargetBehaviour image = GetComponentInParent<ImageTargetBehaviour>();
        Vector3 scale = image.GetSize();
        // The z scale is replaced by the width, then each axis is divided by the target's own
        // local scale so the overlay's final size equals the target size; for example, size (0.2,
        // 0.1) under scale (2, 2, 2) gives (0.1, 0.05, 0.1).
        scale.z = scale.x;
        Vector3 originalScale = image.transform.localScale;
        scale.x /= originalScale.x;
        scale.y /= originalScale.y;
        scale.z /= originalScale.z;

        transform.localScale = scale;
    }
}
