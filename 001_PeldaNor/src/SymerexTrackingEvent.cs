using UnityEngine;

/// <summary>
/// The base methods are empty, so subclasses override only the events they need.
/// </summary>
public abstract class SymerexTrackingEvent : MonoBehaviour
{
	/// <summary>
	/// Triggered when object begins tracking
	/// </summary>
	public virtual void TargetStarted(SymerexDrawingObject owner) { }

	/// <summary>
	/// Triggered when a SymerexDrawingObject tracks a target
	/// </summary>
	public virtual void TargetDetected() { }

	/// <summary>
	/// Invoked when a SymerexDrawingObject's target marker is lost
	/// </summary>
	public virtual void TargetLost() { }

    /// <summary>
    /// Triggered when object is close but needs to move closer
    /// </summary>
    public virtual void TargetNeedsHelpScanning() { }

	/// <summary>
	/// Triggered when a SymerexDrawingObject finishes a local texture capture
	/// </summary>
	public virtual void TargetFinishedCapture() { }

    /// <summary>
    /// Triggered when the currencyFilter value is stable
    /// </summary>
    public virtual void TargetFinishedStableCapture() { }
}
