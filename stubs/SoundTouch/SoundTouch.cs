// Stand-in for SoundTouch (C# port, pitch/tempo processor; no served package): keeps the settings and hands the samples back unchanged, in order.
using System;
using System.Collections;
using System.Collections.Generic;

namespace SoundTouch
{
    public enum SettingId { UseAntiAliasFilter, AntiAliasFilterLength, UseQuickseek, SequenceDurationMs, SeekwindowDurationMs, OverlapDurationMs }

    public partial class SoundTouch<TSampleType, TLongSampleType> where TSampleType : struct where TLongSampleType : struct
    {
        readonly Queue<TSampleType> m_Fifo = new Queue<TSampleType>();
        readonly Dictionary<SettingId, int> m_Settings = new Dictionary<SettingId, int>();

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

        /// <summary>Queues numSamples frames (numSamples * channels values) from samples.</summary>
        public void PutSamples(Utility.ArrayPtr<TSampleType> samples, int numSamples)
        {
            for (int i = 0; i < numSamples * Channels; i++) m_Fifo.Enqueue(samples[i]);
        }

        /// <summary>Moves at most maxSamples frames into output; returns the frames moved.</summary>
        public int ReceiveSamples(Utility.ArrayPtr<TSampleType> output, int maxSamples)
        {
            int frames = Math.Min(maxSamples, m_Fifo.Count / Channels);
            for (int i = 0; i < frames * Channels; i++) output[i] = m_Fifo.Dequeue();
            return frames;
        }

        public void Flush() { }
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
