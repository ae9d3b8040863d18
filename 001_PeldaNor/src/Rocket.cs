/*
 * Plays the rocket flyby once on start, then checks every 20 seconds of wall-clock time. Each
 * check triggers a flyby with a 20 in 100 chance, since Range(0, 100) yields 0 to 99.
 */
using System;
using UnityEngine;

public class Rocket: MonoBehaviour
{
  private Animator m_RocketAnimator;
  private DateTime m_LastFlyby;

  private void Start()
  {
    m_RocketAnimator = this.GetComponent<Animator>();
    m_RocketAnimator.SetTrigger("trgShowRocket");
    m_LastFlyby = DateTime.Now;
  }

  private void Update()
  {
    if (DateTime.Now- m_LastFlyby > TimeSpan.FromSeconds(20.0))
    {
      m_LastFlyby = DateTime.Now;
      if (UnityEngine.Random.Range(0, 100) < 20) {
        m_RocketAnimator.SetTrigger("trgShowRocket");
      }
    }
  }
}
