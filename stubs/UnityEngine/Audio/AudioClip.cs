// Stand-in for UnityEngine.AudioClip: sample data kept in a real float array (no audio output).
using System;
using System.IO;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }

    public partial class AudioClip : Object
    {
        float[] m_Data = new float[0];
        int m_Samples;
        int m_Channels = 1;
        int m_Frequency = 44100;
        AudioDataLoadState m_LoadState = AudioDataLoadState.Loaded;

        public int samples { get { return m_Samples; } }
        public int channels { get { return m_Channels; } }
        public int frequency { get { return m_Frequency; } }
        public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }
        public AudioDataLoadState loadState { get { return m_LoadState; } }
        public bool isReadyToPlay { get { return m_LoadState == AudioDataLoadState.Loaded; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            // stream is ignored, so the clip always holds all its samples, like a Unity clip that
            // is not streamed.
            var clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = lengthSamples;
            clip.m_Channels = channels;
            clip.m_Frequency = frequency;
            clip.m_Data = new float[lengthSamples * channels];
            return clip;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || m_Data.Length == 0) return false;
            int start = offsetSamples * m_Channels;
            for (int i = 0; i < data.Length; i++)
                data[i] = m_Data[(start + i) % m_Data.Length];
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || m_Data.Length == 0) return false;
            int start = offsetSamples * m_Channels;
            for (int i = 0; i < data.Length; i++)
                m_Data[(start + i) % m_Data.Length] = data[i];
            return true;
        }

        /// <summary>
        /// Only the load state changes, and GetData still reads the samples; Unity frees the clip's
        /// audio data.
        /// </summary>
        public bool UnloadAudioData() { m_LoadState = AudioDataLoadState.Unloaded; return true; }

        /// <summary>Reads a PCM .wav file's samples; any other audio file gives a one-second silent clip of its name.</summary>
        internal static AudioClip FromFile(string path)
        {
            return FromBytes(Path.GetFileNameWithoutExtension(path), File.ReadAllBytes(path));
        }

        internal static AudioClip FromBytes(string name, byte[] bytes)
        {
            var clip = ReadWav(name, bytes);
            if (clip == null) clip = Create(name, 44100, 1, 44100, false);
            return clip;
        }

        /// <summary>A clip whose load failed (its file missing or unread): no samples, load state Failed.</summary>
        internal static AudioClip Failed(string name)
        {
            var clip = new AudioClip { m_LoadState = AudioDataLoadState.Failed };
            clip.name = name;
            return clip;
        }

        static AudioClip ReadWav(string name, byte[] b)
        {
            if (b == null || b.Length < 44 || b[0] != 'R' || b[1] != 'I' || b[2] != 'F' || b[3] != 'F') return null;
            int pos = 12, channels = 1, rate = 44100, bits = 16;
            while (pos + 8 <= b.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(b, pos + 10);
                    rate = BitConverter.ToInt32(b, pos + 12);
                    bits = BitConverter.ToInt16(b, pos + 22);
                }
                else if (id == "data")
                {
                    int bytesPer = Math.Max(1, bits / 8);
                    size = Math.Min(size, b.Length - pos - 8);
                    int count = size / bytesPer;
                    if (count < channels) return null;
                    var data = new float[count];
                    for (int i = 0; i < count; i++)
                    {
                        int o = pos + 8 + i * bytesPer;
                        if (bits == 8) data[i] = (b[o] - 128) / 128f;
                        else if (bits == 16) data[i] = BitConverter.ToInt16(b, o) / 32768f;
                        else if (bits == 32) data[i] = BitConverter.ToSingle(b, o);
                        else data[i] = ((b[o] << 8 | b[o + 1] << 16 | b[o + 2] << 24) >> 8) / 8388608f;
                    }
                    var clip = Create(name, count / channels, channels, rate, false);
                    Array.Copy(data, clip.m_Data, clip.m_Data.Length);
                    return clip;
                }
                pos += 8 + size + (size & 1);
            }
            return null;
        }
    }
}
