/*
 * Plays animal sound effects through one AudioSource. Most clips fire as overlapping one-shots,
 * while the run clip is assigned to the source and looped until StopRunLoop is called.
 */
using UnityEngine;

public class AnimalSounds : SymerexTrackingEvent
{
	#region Member variables

	public AudioSource m_sfxPlayer;
	public AudioClip m_death;
	public AudioClip m_jump;
	public AudioClip m_laugh;
	public AudioClip m_run;
	public AudioClip m_makeSound;
	public AudioClip m_walk;

	#endregion


	/// <summary>
	/// Editor-time default: takes the AudioSource on the same GameObject.
	/// </summary>
	void Reset()
	{
		m_sfxPlayer = GetComponent<AudioSource>();
	}

	#region SymerexTrackingEvent inherited methods

	public override void TargetFinishedCapture()
	{
	}

	void disableTigerSounds()
	{
	}

	#endregion


	public void StopRunLoop()
	{
		m_sfxPlayer.loop = false;
		m_sfxPlayer.Stop();
	}

	public void PlayDeath()
	{
		m_sfxPlayer.PlayOneShot(m_death);
	}

	public void PlayJump()
	{
		m_sfxPlayer.PlayOneShot(m_jump);
	}

	public void PlayLaugh()
	{
		m_sfxPlayer.PlayOneShot(m_laugh);
	}

	public void PlayRun()
	{
		// Assigning the clip and looping ties the source to run until StopRunLoop.
		m_sfxPlayer.clip = m_run;
		m_sfxPlayer.loop = true;
		m_sfxPlayer.Play();
	}

	public void PlayMakeSound()
	{
		m_sfxPlayer.PlayOneShot(m_makeSound);
	}

	public void PlayWalk()
	{
		m_sfxPlayer.PlayOneShot(m_walk);
	}
}
