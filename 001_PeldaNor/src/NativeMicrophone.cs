/*
 * Static entry point for native microphone recording: a single hidden instance, built in the
 * static constructor, pairs one MicrophoneState with the Android implementation, and every static
 * method forwards to them. Callers request permission, start a recording, then run
 * WaitWhileIsRecording, which polls the state the background thread advances and reports speech
 * start and stop to a listener. The result is then read from RecordedSamples. RunSoundTouch
 * changes the pitch and rate of mono samples and raises quiet recordings to full scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class NativeMicrophone
{
    private static NativeMicrophone s_instance;
    private MicrophoneState m_genericState;
    private PlatformImplementation m_implementation;

    private const float NORMALIZE_RECORDINGS_BELOW = 0.8f;

    //--- properties ---
    public static float[] RecordedSamples
    {
        // These properties read the shared fields without taking m_mutex.
        get { return s_instance.m_genericState.m_recordedSamples; }
    }

    public static bool HasRecordingPermission
    {
        get { return s_instance.m_genericState.m_hasRecordingPermission; }
    }

    public static bool IsRecording
    {
        get { return s_instance.m_genericState.m_isRecording; }
    }


    // ---------------------------------------------------------------
    //  these functions are intended to be used by external clients
    // ---------------------------------------------------------------
    public static void GetSupportedSampleRates(out int minSampleRate, out int maxSampleRate)
    {
        s_instance.m_implementation.GetSupportedSampleRates(out minSampleRate, out maxSampleRate);
    }

    public static IEnumerator RequestNativePermission()
    {
        return s_instance.m_implementation.RequestNativePermission(s_instance.m_genericState);
    }

    public static bool StartRecording(int durationSeconds, int sampleRate, float volumeStartRecording, float volumeStopRecording, float pitchDelta, float ratePercentage)
    {
        // A second start while a recording is flagged returns false without touching the platform.
        if (IsRecording)
        {
            return false;
        }

        return s_instance.m_implementation.StartRecording(durationSeconds, sampleRate, volumeStartRecording, volumeStopRecording, pitchDelta, ratePercentage, s_instance.m_genericState);
    }

    public static void StopRecording()
    {
        s_instance.m_implementation.StopRecording(s_instance.m_genericState);
    }

    public static IEnumerator WaitWhileIsRecording(UserMicrophoneNotifications ownerDelegate)
    {
        // Each loop waits for one exact step value; this one polls every 0.05 s with no time
        // limit.
        while (s_instance.m_genericState.m_processingStep != MicrophoneState.ProcessingStep.SpeechStarted)
        {
            yield return new WaitForSeconds(0.05f);
        }
        ownerDelegate.UserStartedSpeaking();

        // asign an arbitrary limit
        float t = Time.time;
        // Gives up after 5 s of Time.time, which follows the game's time scale, and then reports
        // the stop whether or not SpeechStopped was reached.
        while (s_instance.m_genericState.m_processingStep != MicrophoneState.ProcessingStep.SpeechStopped && Time.time - t < 5)
        {
            yield return new WaitForSeconds(0.05f);
        }
        ownerDelegate.OnUserStoppedSpeaking();

        // Polls every 0.1 s until the worker publishes the processed samples.
        while (s_instance.m_genericState.m_processingStep != MicrophoneState.ProcessingStep.SamplesReadyForUnity)
        {
            yield return new WaitForSeconds(0.1f);
        }
    }

    // ---------------------------------------------------------------
    //  platform independent sound processing
    // ---------------------------------------------------------------
    public static float[] RunSoundTouch(float[] rawSamples, int sampleRate, float pitchDelta, float ratePercentage)
    {
        List<float> aux = SoundTouchProgram.RunSoundTouchFloat(rawSamples, sampleRate, 1, pitchDelta, ratePercentage);
        float originalPeak = findPeakAmplitude(aux);
        // Only peaks between 0 and 0.8 are scaled up: a peak of 0.5 gives scale 2 and a new peak
        // of 1.0, a peak of 0.9 stays as it is, and silence is left alone.
        if (originalPeak > 0f && originalPeak < NORMALIZE_RECORDINGS_BELOW)
        {
            float normalizeScale = 1.0f / originalPeak;
            for (int i = 0; i < aux.Count; i++)
            {
                aux[i] *= normalizeScale;
            }
        }

        return aux.ToArray();
    }

    public static float[] RunSoundTouch(short[] rawSamples, int sampleRate, float pitchDelta, float ratePercentage)
    {
        List<short> samples = SoundTouchProgram.RunSoundTouchInt16(rawSamples, sampleRate, 1, pitchDelta, ratePercentage);
        float originalPeak = findPeakAmplitude(samples);
        // Same rule as the float version, with the peak measured in units of 32767.
        float normalizeScale = (originalPeak > 0f && originalPeak < NORMALIZE_RECORDINGS_BELOW) ? (1.0f / originalPeak) : 1f;

        float[] normalizedSamples = new float[samples.Count];
        for (int i = 0; i < samples.Count; i++)
        {
            // Scales the sample and converts it to the -1..1 range: with a peak of 16384 the scale
            // is about 2.0, and that sample becomes 16384 · 2 / 32767 ≈ 1.0.
            normalizedSamples[i] = (float)(samples[i] * normalizeScale) / 32767.0f;
        }
        return normalizedSamples;
    }

    protected static float findPeakAmplitude(List<short> rawSamples)
    {
        int peaktAmplitude = 0;
        for (int i = 0; i < rawSamples.Count; i++)
        {
            // Mathf.Abs takes its int overload here, so -32768 gives 32768 without overflow.
            peaktAmplitude = Mathf.Max(Mathf.Abs(rawSamples[i]), peaktAmplitude);
        }
        return (float)peaktAmplitude / 32767.0f;
    }

    protected static float findPeakAmplitude(List<float> rawSamples)
    {
        float peaktAmplitude = 0;
        for (int i = 0; i < rawSamples.Count; i++)
        {
            peaktAmplitude = Mathf.Max(Mathf.Abs(rawSamples[i]), peaktAmplitude);
        }
        return peaktAmplitude;
    }


    // ---------------------------------------------------------------
    //  initialization logic
    // ---------------------------------------------------------------
    static NativeMicrophone()
    {
        // The static constructor runs before any static member is used, so s_instance is always
        // set; the platform is fixed to NativeMicrophoneAndroid.
        s_instance = new NativeMicrophone();
        s_instance.m_genericState = new MicrophoneState();
        s_instance.m_implementation = new NativeMicrophoneAndroid();
    }

    private NativeMicrophone()
    {
    }


    // ---------------------------------------------------------------
    //  type definitions
    // ---------------------------------------------------------------
    public interface PlatformImplementation
    {
        void GetSupportedSampleRates(out int minSampleRate, out int maxSampleRate);
        IEnumerator RequestNativePermission(MicrophoneState genericState);
        bool StartRecording(int durationSeconds, int sampleRate, float volumeStartRecording, float volumeStopRecording, float pitchDelta, float ratePercentage, MicrophoneState genericState);
        void StopRecording(MicrophoneState genericState);
    }

    public interface UserMicrophoneNotifications
    {
        /// <summary>
        /// UserStartedSpeaking and OnUserStoppedSpeaking are raised by WaitWhileIsRecording on the
        /// main thread.
        /// </summary>
        void UserStartedSpeaking();
        void OnUserStoppedSpeaking();
        void NativeCodeCrashed();
    }
}
