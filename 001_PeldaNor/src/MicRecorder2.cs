/*
 * Records one utterance through NativeMicrophone and turns the processed samples into a mono
 * AudioClip. Initialize must run first to pick the sample rate; until then the rate is 0.
 * RecordUserVoice is a coroutine that waits for the permission request, starts native recording,
 * and waits through the speech phases while notifying the given listener. It then publishes the
 * clip in RecordedClip, or null when nothing came back. StopRecording and OnDestroy reset the
 * native side, and OnDestroy also destroys the current clip.
 */
using System.Collections;
using UnityEngine;

public class MicRecorder2 : MonoBehaviour
{
    private const bool RECORD_FOREVER = false;
    private const int RECORD_MAX_DURATION_SECONDS = 8;


    private AudioClip m_recordedClip;
    private int m_microphoneSampleRate;


    public AudioClip RecordedClip { get; private set; }


    public void Initialize()
    {
        determineMicrophoneSampleRate();
    }

    public IEnumerator RecordUserVoice(float volumeStartThreshold, float volumeEndThreshold, float pitchDelta, float ratePercentage, NativeMicrophone.UserMicrophoneNotifications ownerDelegate)
    {
        // yield native permissions (if needed)
        yield return StartCoroutine(NativeMicrophone.RequestNativePermission());

        // start the recording
        Debug.Log(string.Format("MicRecorder2.START MICROPHONE   (sampleRate => {0})", m_microphoneSampleRate));
        // On failure this logs and ends without a clip, skipping the wait, which polls the shared
        // state for SpeechStarted.
        bool started = NativeMicrophone.StartRecording(RECORD_MAX_DURATION_SECONDS, m_microphoneSampleRate, volumeStartThreshold, volumeEndThreshold, pitchDelta, ratePercentage);
        if (!started)
        {
            Debug.LogError("MicRecorder2: could NOT start microphone. Please check this error.");
            m_recordedClip = null;
            RecordedClip = null;
            yield break;
        }

        Debug.Log("MicRecorder2: Waiting for recording to end...");
        // Returns only after the worker has published its samples; the listener hears about speech
        // start and stop on the way.
        yield return StartCoroutine(NativeMicrophone.WaitWhileIsRecording(ownerDelegate));
        Debug.Log("MicRecorder2.RECORDING AND PITCH HAVE FINISHED");

        // begin the processing
        float[] processedSamples = NativeMicrophone.RecordedSamples;
        // An empty result yields a null RecordedClip rather than a zero-length clip.
        bool shouldConvertToAudioClip = (processedSamples.Length > 0);

        if (shouldConvertToAudioClip)
        {
            // Clip length is the sample count on one channel, so duration is samples / rate: 88200
            // processed samples at 44100 Hz play for 2 s, after the pitch and rate change.
            m_recordedClip = AudioClip.Create("PROCESSED_CLIP", processedSamples.Length, 1, m_microphoneSampleRate, false);
            yield return new WaitForEndOfFrame();

            m_recordedClip.SetData(processedSamples, 0);

            RecordedClip = m_recordedClip;
        }
        else
        {
            Debug.LogError("MicRecorder2: NativeMicrophone.RecordedSamples.length == 0, ignoring recording...");
            m_recordedClip = null;
            RecordedClip = null;

        }
            
        Debug.Log("MicRecorder2.FINISHED");
    }

    public void StopRecording()
    {
        NativeMicrophone.StopRecording();
    }


    private void OnDestroy()
    {
        Debug.Log("MicRecorder2 attempting to stop native microphone");
        NativeMicrophone.StopRecording();

        destroyPreviousClip();
    }


    private void determineMicrophoneSampleRate()
    {
        int minSampleRate = 22050;
        int maxSampleRate = 44100;
        // Both locals are out arguments, so the defaults above are always replaced by whatever the
        // platform reports.
        NativeMicrophone.GetSupportedSampleRates(out minSampleRate, out maxSampleRate);

        // 0 for both rates is taken as unknown and falls back to 44100.
        if (minSampleRate == 0 && maxSampleRate == 0)
        {
            m_microphoneSampleRate = 44100;
        }
        else
        {
            // if we want higher quality
            m_microphoneSampleRate = Mathf.Min(maxSampleRate, 44100);
        }
        Debug.Log(string.Format(">> microphone sample rates are => min={0}   max={1}", minSampleRate, maxSampleRate));
    }

    private void destroyPreviousClip()
    {
        if (RecordedClip != null)
        {
            // AudioClip.Create makes a Unity object, which is released with Object.Destroy rather
            // than by garbage collection.
            Object.Destroy(RecordedClip);
        }
    }
}
