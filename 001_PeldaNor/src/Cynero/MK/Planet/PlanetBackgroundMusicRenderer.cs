/*
 * Plays background music for the planet game: the intro clip from Start, one clip per continent on
 * PlanetChangedContinent, and a finish clip on PlanetCompletedGame that then hands back to the
 * intro. Clip swaps dip the AudioSource volume with DOTween fades, change the clip at the low
 * point and fade back up to m_MaxVolume.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FluxUnity;
using UnityEngine;

namespace Cynero.MK.Planet {

  public class PlanetBackgroundMusicRenderer : FluxBaseRenderer {
    [SerializeField] AudioSource m_AudioSource;
    [SerializeField] AudioClip m_EuropeMusic;
    [SerializeField] AudioClip m_NorthAmericaMusic;
    [SerializeField] AudioClip m_SouthAmericaMusic;
    [SerializeField] AudioClip m_AsiaMusic;
    [SerializeField] AudioClip m_AfricaMusic;
    [SerializeField] AudioClip m_OceaniaMusic;
    [SerializeField] AudioClip m_IntroMusic;
    [SerializeField] AudioClip m_FinishMusic;

    [SerializeField] float m_MaxVolume = 0.7f;
    [SerializeField] AudioLowPassFilter m_LowPassFilter;


    PlanetStore _Store;
    bool _Unregistered = false;

    private void Start() {
      m_AudioSource.clip = m_IntroMusic;
      m_AudioSource.Play();

      _Store = FluxBaseMonoBehaviourStore<PlanetStore>.Instance;
      _Store.RegisterObserver(this);
    }

    void OnDestroy() {
      if (!_Unregistered) {
        if (FluxBaseMonoBehaviourStore<PlanetStore>.InstanceExists) {
          FluxBaseMonoBehaviourStore<PlanetStore>.Instance.UnregisterObserver(this);
          _Unregistered = false;
        }
      }
    }

    public override void Refresh(IFluxEvent transition) {
      if (transition is PlanetChangedContinent) {
        var newTrans = (PlanetChangedContinent)transition;
        // Continents.ALL returns to the intro clip, and a value with no case leaves the music
        // unchanged.
        switch (newTrans.Continent) {
          case Continents.EU: ChangeMusic(m_EuropeMusic); break;
          case Continents.AS: ChangeMusic(m_AsiaMusic); break;
          case Continents.NA: ChangeMusic(m_NorthAmericaMusic); break;
          case Continents.AF: ChangeMusic(m_AfricaMusic); break;
          case Continents.OC: ChangeMusic(m_OceaniaMusic); break;
          case Continents.SA: ChangeMusic(m_SouthAmericaMusic); break;
          case Continents.ALL: ChangeMusic(m_IntroMusic); break;
        }
      } else if (transition is PlanetCompletedGame) {
        StartCoroutine(PlayFinishMusic());
      }
    }

    /// <summary>
    /// Fades to 0.15 over waitTime, swaps and plays the clip in a callback, then fades to
    /// m_MaxVolume, so the default swap takes 0.8 s. The same-clip check reads the clip that the
    /// callback sets, so two calls made during the first fade both run.
    /// </summary>
    private void ChangeMusic(AudioClip music, float waitTime = 0.4f) {
      if (m_AudioSource.clip == music) {
        return;
      }
      Sequence soundSeq = DOTween.Sequence();
      soundSeq
        .Append(m_AudioSource.DOFade(0.15f, waitTime))
        .AppendCallback(() => {
          m_AudioSource.clip = music;
          m_AudioSource.Play();
        })
        .Append(m_AudioSource.DOFade(m_MaxVolume, waitTime))
        .Play();
    }

    /// <summary>
    /// The finish clip starts at 0.25 s and the intro at its length plus 0.25 s, so the last
    /// fade-out covers the finish clip's final quarter second. For example, a 10 s clip fades out
    /// from 10.0 s to 10.25 s.
    /// </summary>
    private IEnumerator PlayFinishMusic() {
      m_AudioSource.DOFade(0.15f, 0.25f);
      yield return new WaitForSeconds(0.25f);

      m_AudioSource.clip = m_FinishMusic;
      m_AudioSource.Play();
      m_AudioSource.DOFade(m_MaxVolume, 0.25f);

      yield return new WaitForSeconds(m_FinishMusic.length - 0.25f);
      m_AudioSource.DOFade(0.15f, 0.25f);

      yield return new WaitForSeconds(0.25f);
      m_AudioSource.clip = m_IntroMusic;
      m_AudioSource.Play();
      m_AudioSource.DOFade(m_MaxVolume, 0.25f);
    }

    /// <summary>
    /// The integer becomes the filter's cutoff frequency in hertz.
    /// </summary>
    public void SetAudioLowpassFilter(int frequency) {
      m_LowPassFilter.cutoffFrequency = (float)frequency;
    }
  }

}
