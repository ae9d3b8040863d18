/*
 * Android implementation of the microphone contract, calling static methods of a Java recorder
 * class over JNI. StartRecording starts the Java recorder and, on success, a worker thread. That
 * thread blocks in Java until speech starts and then until it stops, advancing the shared state at
 * each step. It then fetches the 16-bit samples, runs them through NativeMicrophone.RunSoundTouch
 * and publishes the result, making every state write under the mutex. StopRecording resets that
 * state, aborting a worker still flagged as recording, and then asks Java to release its
 * resources.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

internal class NativeMicrophoneAndroid : NativeMicrophone.PlatformImplementation
{
    public void GetSupportedSampleRates(out int minSampleRate, out int maxSampleRate)
    {
        try
        {
            using (AndroidJavaClass microphoneClass = getMicrophoneClassJNI())
            {
                // Java exceptions from these calls are caught below and reported as -1 for both
                // rates.
                int minRate = microphoneClass.CallStatic<int>("getMinSampleRate");
                int maxRate = microphoneClass.CallStatic<int>("getMaxSampleRate");

                minSampleRate = minRate;
                maxSampleRate = maxRate;
            }
        }
        catch (AndroidJavaException e)
        {
            UnityEngine.Debug.LogError("AndroidJavaException found => " + e.Message);
            UnityEngine.Debug.LogError(e);

            minSampleRate = -1;
            maxSampleRate = -1;
        }
    }

    public IEnumerator RequestNativePermission(MicrophoneState genericState)
    {
        using (AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            // The current activity is handed to Java for the permission request.
            AndroidJavaObject currentActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");

            using (AndroidJavaClass customMicrophone = getMicrophoneClassJNI())
            {
                customMicrophone.CallStatic("requestRecordingPermission", currentActivity);

                int permissionResult;
                do
                {
                    yield return new WaitForSeconds(0.1f);
                    // Polls every 0.1 s while Java reports 0; a positive result marks permission
                    // granted, and a negative one leaves it false.
                    permissionResult = customMicrophone.CallStatic<int>("checkPermissionResult");
                } while (permissionResult == 0);

                genericState.m_hasRecordingPermission = (permissionResult > 0);
            }
        }
    }

    public bool StartRecording(int durationSeconds, int sampleRate, float volumeStartRecording, float volumeStopRecording, float pitchDelta, float ratePercentage, MicrophoneState genericState)
    {
        bool started = false;

        // Not wrapped in using, because the worker thread takes this object and disposes it in its
        // finally block once attached.
        var customMicrophone = getMicrophoneClassJNI();
        started = customMicrophone.CallStatic<bool>("startRecording", durationSeconds, sampleRate);
        helper_log(">> customMicrophone.startRecording() => {0}", started);

        lock (genericState.m_mutex)
        {
            // m_isRecording follows the start result, so a failed start leaves no recording flagged.
            genericState.m_processingStep = (started) ? MicrophoneState.ProcessingStep.Initializing : MicrophoneState.ProcessingStep.Deactivated;
            // Samples from any earlier recording are cleared, so RecordedSamples stays null until
            // the worker publishes new ones.
            genericState.m_recordedSamples = null;
            genericState.m_isRecording = started;
        }

        // Start a WORKER Thread to perform the SoundTouch Processing
        if (started)
        {
            // The worker receives all settings and the shared state; the thread object is stored
            // so ResetState can abort it.
            Thread backgroundThread = new Thread(() => { backgroundJavaLoop(customMicrophone, durationSeconds, sampleRate, volumeStartRecording, volumeStopRecording, pitchDelta, ratePercentage, genericState); });
            backgroundThread.Start();
            genericState.m_backgroundThread = backgroundThread;
        }

        return started;
    }

    public void StopRecording(MicrophoneState genericState)
    {
        // ResetState runs first, so a worker still flagged as recording is aborted before Java
        // releases its resources.
        genericState.ResetState();

        using (AndroidJavaClass microphoneClass = getMicrophoneClassJNI())
        {
            helper_log("NativeMicrophoneAndroid -> Calling native releaseResources() from main thread");
            microphoneClass.CallStatic("releaseResources");
            helper_log(">>> finished native releaseResources()");
        }
    }


    private static AndroidJavaClass getMicrophoneClassJNI()
    {
        string fullyQualifiedName = "com.cynero.audio.teststudiomodule.CustomRecorder";
        return new AndroidJavaClass(fullyQualifiedName);
    }

    private static void backgroundJavaLoop(AndroidJavaClass customMicrophone, int durationSeconds, int sampleRate, float volumeStartRecording, float volumeStopRecording, float pitchDelta, float ratePercentage, MicrophoneState genericState)
    {
        // define these variables here, since we might need to release them on a "forced quit"
        // (that is, if the user doesn't allow enough time for the background thread to end)
        bool attachResult = AndroidJNI.AttachCurrentThread() == 0;
        helper_log("AndroidMicrophone attach success => {0}", attachResult);

        try
        {
            // step 1) wait for user to start talking
            helper_log(">> C#: calling waitForUserToStart");
            // Blocking Java call; SpeechStarted is set only after it returns.
            customMicrophone.CallStatic("waitForUserToStart", volumeStartRecording);
            helper_log(">> C#: start finished");
            lock (genericState.m_mutex)
            {
                genericState.m_processingStep = MicrophoneState.ProcessingStep.SpeechStarted;
            }

            // step 2) wait for user to stop talking
            helper_log(">> C#: calling waitForUserToStop");
            // SpeechStopped is set only after this call returns, and the main thread's 5 s limit
            // does not interrupt it.
            customMicrophone.CallStatic("waitForUserToStop", volumeStopRecording);
            helper_log(">> C#: stop finished");
            lock (genericState.m_mutex)
            {
                genericState.m_processingStep = MicrophoneState.ProcessingStep.SpeechStopped;
            }

            // step 3) process audio with "SoundTouch"

            Stopwatch sw1 = Stopwatch.StartNew();
            // Converts Java's 16-bit recording into a managed short[], or null when Java returns
            // none.
            short[] microphoneData = native_getRecordedDataInt16(customMicrophone);
            sw1.Stop();
            double Elapsed1 = sw1.Elapsed.TotalSeconds;

            Stopwatch sw2 = Stopwatch.StartNew();
            float[] soundTouchList = NativeMicrophone.RunSoundTouch(microphoneData, sampleRate, pitchDelta, ratePercentage);
            sw2.Stop();
            double Elapsed2 = sw2.Elapsed.TotalSeconds;
            helper_log(">> C#: Measured times  microphoneData => {0}    soundTouchList => {1} ", Elapsed1.ToString("0.00000"), Elapsed2.ToString("0.00000"));

            lock (genericState.m_mutex)
            {
                // The samples are stored before the step changes to SamplesReadyForUnity, both
                // under the lock.
                genericState.m_recordedSamples = soundTouchList;
                genericState.m_processingStep = MicrophoneState.ProcessingStep.SamplesReadyForUnity;
                genericState.m_isRecording = false;
            }
        }
        catch (AndroidJavaException e)
        {
            // Only AndroidJavaException is caught; the finally block still runs when another
            // exception, such as the abort from ResetState, leaves the try.
            UnityEngine.Debug.LogError("AndroidJavaException found => " + e.Message);
            UnityEngine.Debug.LogError(e);

            // Step and flag change together under the lock, as ResetState leaves them.
            lock (genericState.m_mutex)
            {
                genericState.m_processingStep = MicrophoneState.ProcessingStep.Deactivated;
                genericState.m_isRecording = false;
            }
        }
        finally
        {
            if (attachResult)
            {
                // Disposal and detach happen only when the attach succeeded.
                customMicrophone.Dispose();
                bool detachResult = AndroidJNI.DetachCurrentThread() == 0;
                helper_log("AndroidMicrophone detach success => {0}", detachResult);
            }
        }
    }

    private static float[] native_getRecordedDataFloat(AndroidJavaClass microphoneClass)
    {
        helper_log(">> C#: calling convertRecordedDataFloat");
        AndroidJavaObject jArr = microphoneClass.CallStatic<AndroidJavaObject>("convertRecordedDataFloat");
        helper_log(">> C#: convert finished");

        IntPtr ptr = jArr.GetRawObject();

        if (ptr.ToInt32() == 0)
        {
            UnityEngine.Debug.LogError("no samples were returned");
            return null;
        }

        float[] temp = AndroidJNI.FromFloatArray(ptr);

        helper_log(">> AndroidJNI.FromFloatArray => {0}", (temp == null) ? "NULL" : temp.Length.ToString());

        return temp;
    }

    private static short[] native_getRecordedDataInt16(AndroidJavaClass microphoneClass)
    {
        helper_log(">> C#: calling convertRecordedDataInt16");
        AndroidJavaObject jArr = microphoneClass.CallStatic<AndroidJavaObject>("convertRecordedDataInt16");
        helper_log(">> C#: convert finished");

        // A null Java result or a null raw reference is logged and returned as null.
        IntPtr ptr = (jArr == null) ? IntPtr.Zero : jArr.GetRawObject();
        if (ptr == IntPtr.Zero)
        {
            UnityEngine.Debug.LogError("no samples were returned");
            return null;
        }

        short[] temp = AndroidJNI.FromShortArray(ptr);
        helper_log(">> AndroidJNI.FromShortArray => {0}", (temp == null) ? "NULL" : temp.Length.ToString());

        return temp;
    }

    private static void helper_log(string format, params object[] args)
    {
        UnityEngine.Debug.Log(string.Format(format, args));
    }
}
