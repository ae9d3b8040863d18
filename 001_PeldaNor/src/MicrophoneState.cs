/*
 * Holds the recording state shared between Unity's main thread and the background recording
 * thread, which both read and write these public fields. The processing step records how far the
 * worker has got. ResetState takes m_mutex and returns everything to the deactivated state.
 */
using System.Threading;

public class MicrophoneState
{
    public enum ProcessingStep
    {
        Deactivated = 0,
        Initializing = 1,
        SpeechStarted = 2,
        SpeechStopped = 3,
        SamplesReadyForUnity = 4
    };

    public object m_mutex = new object();

    public bool m_hasRecordingPermission;
    public bool m_isRecording;

    public ProcessingStep m_processingStep;
    public float[] m_recordedSamples;
    public Thread m_backgroundThread;

    public void ResetState()
    {
        lock (m_mutex)
        {
            if (m_backgroundThread != null)
            {
                // A running worker is aborted only while it is still flagged as recording; once it
                // has cleared the flag it is left alone.
                if (m_isRecording)
                {
                    UnityEngine.Debug.Log("MicrophoneState -> calling Abort() on native thread");
                    m_backgroundThread.Abort();
                }
                else
                {
                    UnityEngine.Debug.Log("MicrophoneState -> background thread already finished");
                }
            }

            m_hasRecordingPermission = false;
            m_isRecording = false;

            m_processingStep = ProcessingStep.Deactivated;
            m_recordedSamples = null;
            m_backgroundThread = null;
        }
    }
}
