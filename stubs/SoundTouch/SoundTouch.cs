// Stand-in for SoundTouch (C# port, pitch/tempo processor; no served package): shifts the samples' pitch by its semitones with the served NAudio.Core's pitch shifter, keeping their length (the code sets no tempo change).
using System;
using System.Collections;
using System.Collections.Generic;
using NAudio.Effects;
using NAudio.Wave;

namespace SoundTouch
{
    public enum SettingId { UseAntiAliasFilter, AntiAliasFilterLength, UseQuickseek, SequenceDurationMs, SeekwindowDurationMs, OverlapDurationMs }

    public partial class SoundTouch<TSampleType, TLongSampleType> where TSampleType : struct where TLongSampleType : struct
    {
        readonly Queue<TSampleType> m_Fifo = new Queue<TSampleType>();
        readonly Dictionary<SettingId, int> m_Settings = new Dictionary<SettingId, int>();
        PitchShiftEffect m_Shifter;
        // Output values still to drop: the shifter's delay, so the shifted voice starts where the input did.
        int m_Skip;

        public int SampleRate { get; private set; }
        public int Channels { get; private set; } = 1;
        public double RateChange { get; private set; }
        public double PitchSemiTones { get; private set; }
        public double TempoChange { get; private set; }

        public void SetSampleRate(int rate) { SampleRate = rate; }
        public void SetChannels(int channels) { if (channels < 1) throw new ArgumentException("channels"); Channels = channels; }
        public void SetRateChange(double change) { RateChange = change; }
        public void SetPitchSemiTones(double semitones) { PitchSemiTones = semitones; }
        public void SetTempoChange(double change) { TempoChange = change; }
        public bool SetSetting(SettingId id, int value) { m_Settings[id] = value; return true; }

        /// <summary>Shifts numSamples frames (numSamples * channels values) from samples and queues what comes out.</summary>
        public void PutSamples(Utility.ArrayPtr<TSampleType> samples, int numSamples)
        {
            var block = new float[numSamples * Channels];
            for (int i = 0; i < block.Length; i++) block[i] = samples[i] is short s ? s / 32768f : Convert.ToSingle(samples[i]);
            Shift(block);
        }

        void Shift(float[] block)
        {
            if (PitchSemiTones != 0 && m_Shifter == null)
            {
                m_Shifter = new PitchShiftEffect { PitchSemitones = (float)PitchSemiTones };
                m_Shifter.Configure(WaveFormat.CreateIeeeFloatWaveFormat(SampleRate, Channels));
                m_Skip = m_Shifter.LatencySamples * Channels;
            }
            if (m_Shifter != null) m_Shifter.Process(block);
            foreach (float x in block)
            {
                if (m_Skip > 0) m_Skip--;
                else m_Fifo.Enqueue(typeof(TSampleType) == typeof(short) ? (TSampleType)(object)(short)Math.Clamp(Math.Round(x * 32768f), -32768, 32767) : (TSampleType)(object)x);
            }
        }

        /// <summary>Moves at most maxSamples frames into output; returns the frames moved.</summary>
        public int ReceiveSamples(Utility.ArrayPtr<TSampleType> output, int maxSamples)
        {
            int frames = Math.Min(maxSamples, m_Fifo.Count / Channels);
            for (int i = 0; i < frames * Channels; i++) output[i] = m_Fifo.Dequeue();
            return frames;
        }

        /// <summary>Pushes the shifter's delay of silence through, so the last input comes out.</summary>
        public void Flush() { if (m_Shifter != null) Shift(new float[m_Shifter.LatencySamples * Channels]); }
    }
}

namespace SoundTouch.Utility
{
    /// <summary>An array with an offset, moved on with +.</summary>
    public partial struct ArrayPtr<T>
    {
        readonly T[] m_Array;
        readonly int m_Index;

        public ArrayPtr(T[] array, int index) { m_Array = array; m_Index = index; }

        public T this[int i] { get { return m_Array[m_Index + i]; } set { m_Array[m_Index + i] = value; } }

        public static explicit operator ArrayPtr<T>(T[] array) { return new ArrayPtr<T>(array, 0); }
        public static ArrayPtr<T> operator +(ArrayPtr<T> ptr, int offset) { return new ArrayPtr<T>(ptr.m_Array, ptr.m_Index + offset); }
    }

    /// <summary>count items of an array from offset, enumerated.</summary>
    public partial class ArraySegmentEnumerable<T> : IEnumerable<T>
    {
        readonly ArraySegment<T> m_Segment;

        public ArraySegmentEnumerable(T[] array, int offset, int count) { m_Segment = new ArraySegment<T>(array, offset, count); }

        public IEnumerator<T> GetEnumerator() { return ((IEnumerable<T>)m_Segment).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
