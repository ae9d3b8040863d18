/*
 * Plays each assigned particle system when capture finishes; Reset collects them from children,
 * inactive ones included.
 */
using UnityEngine;

public class ShowParticlesOnSpawn : SymerexTrackingEvent {

	public ParticleSystem[] m_particleEffects;

    public override void TargetFinishedCapture()
    {
        foreach(var particleSystem in m_particleEffects)
        {
            particleSystem.Play();
        }
    }


	void Reset()
	{
		m_particleEffects = GetComponentsInChildren<ParticleSystem>(true);
	}
}
