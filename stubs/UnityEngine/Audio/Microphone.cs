// Stand-in for UnityEngine.Microphone: the device's one microphone, hearing silence until the host has it hear a recording (`mic FILE`).
namespace UnityEngine
{
    public partial class Microphone
    {
        static AudioClip s_Heard;
        static bool s_Recording;
        static bool s_Loop;
        static float s_End;

        /// <summary>What the microphone hears from now on, over and over: a .wav file (the host's `mic FILE`); null is silence.</summary>
        public static void Hear(string wavFile) { s_Heard = wavFile == null ? null : AudioClip.FromFile(wavFile); }

        /// <summary>What it hears as mono samples at that rate (nearest sample), or null for silence.</summary>
        internal static float[] Hearing(int frequency)
        {
            var heard = s_Heard;
            if (heard == null) return null;
            var data = new float[heard.samples * heard.channels];
            heard.GetData(data, 0);
            var mono = new float[(int)((long)heard.samples * frequency / heard.frequency)];
            for (int i = 0; i < mono.Length; i++)
            {
                int at = (int)((long)i * heard.frequency / frequency) * heard.channels;
                for (int c = 0; c < heard.channels; c++) mono[i] += data[at + c] / heard.channels;
            }
            return mono;
        }

        /// <summary>A clip of that length holding what the microphone hears, from the recording's start.</summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            var clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            var heard = Hearing(frequency);
            if (heard != null && heard.Length > 0)
            {
                var data = new float[clip.samples];
                for (int i = 0; i < data.Length; i++) data[i] = heard[i % heard.Length];
                clip.SetData(data, 0);
            }
            s_Recording = true;
            s_Loop = loop;
            s_End = Time.time + lengthSec;
            return clip;
        }

        public static void End(string deviceName) { s_Recording = false; }

        public static bool IsRecording(string deviceName) { return s_Recording && (s_Loop || Time.time < s_End); }
    }
}
