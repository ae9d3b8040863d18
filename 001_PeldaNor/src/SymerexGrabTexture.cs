/*
 * Shows the owning drawing object's captured texture on this renderer once capture finishes,
 * whether plain or stable.
 */
using UnityEngine;

public class SymerexGrabTexture : SymerexTrackingEvent
{
	public Renderer m_renderer;

	private SymerexDrawingObject m_owner;

	#region SymerexTrackingEvents

	public override void TargetStarted ( SymerexDrawingObject owner )
	{
		m_owner = owner;
	}

	public override void TargetFinishedCapture ()
	{
		// Needs TargetStarted first to set m_owner.
		m_renderer.material.mainTexture = m_owner.MeshCapturedTexture;
	}

	public override void TargetFinishedStableCapture ()
	{
		m_renderer.material.mainTexture = m_owner.MeshCapturedTexture;
	}

	#endregion

	void Reset ()
	{
		m_renderer = GetComponent<Renderer>();
	}
}
