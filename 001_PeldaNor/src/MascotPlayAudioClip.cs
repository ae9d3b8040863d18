/*
 * Plays mascot sound effects through the AudioSource on the same object: each public Play method
 * passes one AudioClipSetting to PlayAudio, which copies that setting's clip, volume, pitch and
 * loop onto the source and starts it.
 */
using PeldaNor;
using UnityEngine;

public class MascotPlayAudioClip : MonoBehaviour
{
    AudioSource _AudioSource;

    public AudioClipSetting AudioBlink;
    public AudioClipSetting AudioSnore;
    public AudioClipSetting AudioWake;
    public AudioClipSetting AudioJump;
    // Start is called before the first frame update
    void Start()
    {
        _AudioSource = GetComponent<AudioSource>();
    }

    public void PlayBlink()
    {
    }

    public void PlayWakeUp()
    {
        PlayAudio(AudioWake);
    }

    public void PlayJump()
    {
        PlayAudio(AudioJump);
    }

    public void PlaySnore()
    {
        PlayAudio(AudioSnore);
    }

    void PlayAudio(AudioClipSetting cSet)
    {
        // Returns without sound if Start has not yet found an AudioSource or the chosen setting is
        // unassigned.
        if (_AudioSource == null || cSet == null)
            return;

        _AudioSource.enabled = true;
        _AudioSource.clip = cSet.Clip;
        _AudioSource.volume = cSet.Volume;
        _AudioSource.pitch = cSet.Pitch;
        _AudioSource.loop = cSet.Loop;
        _AudioSource.Play();
    }
}
