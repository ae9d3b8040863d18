// Stand-in for the app's native Android recorder (the Java class NativeMicrophoneAndroid calls through the Android bridge): it records what the microphone stand-in hears and finds the voice by its volume.
using System;
using System.Threading;
using UnityEngine.Android;

namespace UnityEngine
{
    internal static class AndroidMicrophone
    {
        public const string ClassName = "com.cynero.audio.teststudiomodule.CustomRecorder";

        static readonly object s_Lock = new object();
        // Raised by each start and release: a wait of an earlier recording then ends.
        static int s_Session;
        static int s_Rate = 44100, s_Duration = 8;
        static float[] s_Heard;
        static int s_Start, s_End;

        /// <summary>Answers a static call of the recorder class.</summary>
        public static object CallStatic(string method, object[] args)
        {
            switch (method)
            {
                case "getMinSampleRate": return 8000;
                case "getMaxSampleRate": return 48000;
                case "requestRecordingPermission":
                    if (!Permission.HasUserAuthorizedPermission(Permission.Microphone)) Permission.RequestUserPermission(Permission.Microphone);
                    return null;
                case "checkPermissionResult": return Permission.HasUserAuthorizedPermission(Permission.Microphone) ? 1 : -1;
                case "startRecording":
                    lock (s_Lock) { s_Session++; s_Duration = (int)args[0]; s_Rate = (int)args[1]; s_Heard = null; }
                    return true;
                case "waitForUserToStart": WaitForVoice((float)args[0]); return null;
                case "waitForUserToStop": FindSilence((float)args[0]); return null;
                case "convertRecordedDataInt16":
                    if (s_Heard == null) throw new AndroidJavaException("recorder released");
                    var samples = new short[Math.Max(0, s_End - s_Start)];
                    for (int i = 0; i < samples.Length; i++) samples[i] = (short)Mathf.Clamp(s_Heard[s_Start + i] * 32767f, -32768f, 32767f);
                    return AndroidJavaObject.JavaArray(samples);
                case "releaseResources": Release(); return null;
            }
            return null;
        }

        /// <summary>The recording ends: a waiting call gives up (the host's reset too).</summary>
        public static void Release() { lock (s_Lock) s_Session++; }

        /// <summary>Blocks until the microphone hears a sample at the start volume; a release ends it with an error.</summary>
        static void WaitForVoice(float volume)
        {
            int session;
            lock (s_Lock) session = s_Session;
            // a thread waiting on the device does not keep the player running
            Thread.CurrentThread.IsBackground = true;
            while (true)
            {
                lock (s_Lock) if (session != s_Session) throw new AndroidJavaException("recorder released");
                var heard = Microphone.Hearing(s_Rate);
                int start = heard == null ? -1 : Array.FindIndex(heard, x => Math.Abs(x) >= volume);
                if (start >= 0)
                {
                    lock (s_Lock) { s_Heard = heard; s_Start = start; s_End = start; }
                    return;
                }
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The voice ends after its last sample at the stop volume, within the recording's length; the call
        /// returns when it has been spoken, in the app's time.
        /// </summary>
        static void FindSilence(float volume)
        {
            int session;
            lock (s_Lock)
            {
                if (s_Heard == null) throw new AndroidJavaException("recorder released");
                session = s_Session;
                int last = Math.Min(s_Heard.Length, s_Start + s_Duration * s_Rate);
                s_End = s_Start;
                for (int i = s_Start; i < last; i++) if (Math.Abs(s_Heard[i]) >= volume) s_End = i + 1;
            }
            float until = Time.time + (float)(s_End - s_Start) / s_Rate;
            while (Time.time < until)
            {
                lock (s_Lock) if (session != s_Session) throw new AndroidJavaException("recorder released");
                Thread.Sleep(5);
            }
        }
    }
}
