/*
 * Changes the pitch and tempo of interleaved audio with the SoundTouch library, for float or
 * 16-bit samples. Each public entry point builds a SoundTouchUtility and calls it in a fixed
 * order: initializeSoundTouch creates the processor with sample rate and channels,
 * setupSoundParameters sets pitch, tempo and timing settings, and processLoop streams the whole
 * input through it into a list. Times spent feeding, reading and appending are logged at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoundTouch;
using SoundTouch.Utility;
using System.Diagnostics;

public static class SoundTouchProgram
{
    /// <summary>
    /// Returns a new list, which stays empty if in_audioSamples is null because processLoop returns
    /// early.
    /// </summary>
    public static List<float> RunSoundTouchFloat(
        float[] in_audioSamples, 
        int in_audioFrequency, 
        int in_audioChannels, 
        float pitchDelta, 
        float ratePercentage)
    {
        SoundTouchUtility<float, double> utility = new SoundTouchUtility<float, double>();   

        utility.initializeSoundTouch(in_audioFrequency, in_audioChannels);
        utility.setupSoundParameters(pitchDelta, ratePercentage);

        List<float> convertedSamples = new List<float>();
        utility.processLoop(in_audioSamples, in_audioChannels, convertedSamples);

        return convertedSamples;
    }

    public static List<Int16> RunSoundTouchInt16(Int16[] in_audioSamples, int in_audioFrequency, int in_audioChannels, float pitchDelta, float ratePercentage)
    {
        SoundTouchUtility<Int16, Int64> utility = new SoundTouchUtility<Int16, Int64>();

        utility.initializeSoundTouch(in_audioFrequency, in_audioChannels);
        utility.setupSoundParameters(pitchDelta, ratePercentage);

        List<Int16> convertedSamples = new List<Int16>();
        utility.processLoop(in_audioSamples, in_audioChannels, convertedSamples);

        return convertedSamples;
    }
}

/// <summary>
/// TSampleType is the sample type, and TLongSampleType is the second type argument the processor
/// requires. The callers pair float with double and Int16 with Int64.
/// </summary>
internal class SoundTouchUtility<TSampleType, TLongSampleType> 
    where TSampleType : struct 
    where TLongSampleType : struct
{
    /// <summary>
    /// This is null until initializeSoundTouch runs, and the other methods assume it is set.
    /// </summary>
    private SoundTouch<TSampleType, TLongSampleType> m_soundTouch;

    internal void initializeSoundTouch(int audioFrequency, int audioChannels)
    {
        this.m_soundTouch = new SoundTouch<TSampleType, TLongSampleType>();

        this.m_soundTouch.SetSampleRate(audioFrequency);
        this.m_soundTouch.SetChannels(audioChannels);
    }

    internal void setupSoundParameters(float pitchDelta, float ratePercentage)
    {
        // The rate stays at 1.0, so only pitch (pitchDelta in semitones) and tempo
        // (ratePercentage) are changed.
        this.m_soundTouch.SetRateChange(1.0);
        this.m_soundTouch.SetPitchSemiTones(pitchDelta);
        this.m_soundTouch.SetTempoChange(ratePercentage);

        //This set up is for Normal music (not vocals) in real-time mode
        //(due to high memory/CPU requirements it usually can't be run on mobile)
        //if real-time is not required probably better to use Stream processing.
        this.m_soundTouch.SetSetting(SettingId.UseQuickseek, 1);       
        this.m_soundTouch.SetSetting(SettingId.UseAntiAliasFilter, 0);    
        this.m_soundTouch.SetSetting(SettingId.SequenceDurationMs, 40);   
        this.m_soundTouch.SetSetting(SettingId.SeekwindowDurationMs, 15); 
        this.m_soundTouch.SetSetting(SettingId.OverlapDurationMs, 8);
    }

    internal void processLoop(TSampleType[] in_audioSamples, int in_audioChannels, List<TSampleType> out_convertedSamples)
    {
        if (in_audioSamples == null || out_convertedSamples == null)
            return;

        int channels = in_audioChannels;

        // The chunk size counts samples, not frames. 6720 divides evenly by every channel count
        // from 1 to 8, so each full chunk holds whole frames. Channels must be nonzero, since
        // frame counts are divided by it.
        int sampleBufferStride = 6720;
        TSampleType[] sampleBuffer = new TSampleType[sampleBufferStride];

        int currentIndex = 0;
        int remainingSamples = in_audioSamples.Length;

        var writesStopwatch = new System.Diagnostics.Stopwatch();
        var readStopwatch = new System.Diagnostics.Stopwatch();
        var listWritesStopwatch = new System.Diagnostics.Stopwatch();

        while (remainingSamples > 0)
        {
            int numberOfSamples = UnityEngine.Mathf.Min(sampleBufferStride, remainingSamples);
            ArrayPtr<TSampleType> samplesSplit = (ArrayPtr<TSampleType>)in_audioSamples + currentIndex;

            writesStopwatch.Start();
            // PutSamples counts frames. With 2 channels and 10000 samples, the first pass feeds
            // 6720 samples as 3360 frames and the second feeds 3280 samples as 1640 frames.
            this.m_soundTouch.PutSamples(samplesSplit, numberOfSamples / channels);
            writesStopwatch.Stop();

            currentIndex += numberOfSamples;
            remainingSamples -= numberOfSamples;

            readStopwatch.Start();

            int processedSamplesForBuffer = 0;
            do
            {
                // This asks for at most 6720 / channels frames so the result fits in sampleBuffer.
                // The loop keeps draining until the processor returns zero frames.
                int processedSamples = this.m_soundTouch.ReceiveSamples((ArrayPtr<TSampleType>)sampleBuffer, sampleBufferStride / channels);
                listWritesStopwatch.Start();

                processedSamplesForBuffer = processedSamples * channels;
                // The next receive reuses sampleBuffer, so its first processedSamplesForBuffer
                // entries must be appended before looping.
                ArraySegmentEnumerable<TSampleType> rangeForBufferEnumerable = new ArraySegmentEnumerable<TSampleType>(sampleBuffer, 0, processedSamplesForBuffer);
                out_convertedSamples.AddRange(rangeForBufferEnumerable);

                listWritesStopwatch.Stop();
            }
            while (processedSamplesForBuffer != 0);

            readStopwatch.Stop();
        }

        readStopwatch.Start();

        // Flush pushes out audio still held inside the processor after the last chunk, and the
        // loop below drains it the same way.
        this.m_soundTouch.Flush();

        int processedSamplesForFlush = 0;
        do
        {
            int processedSamples = this.m_soundTouch.ReceiveSamples((ArrayPtr<TSampleType>)sampleBuffer, sampleBufferStride / channels);
            listWritesStopwatch.Start();

            processedSamplesForFlush = processedSamples * channels;
            ArraySegmentEnumerable<TSampleType> rangeForFlushEnumerable = new ArraySegmentEnumerable<TSampleType>(sampleBuffer, 0, processedSamplesForFlush);
            out_convertedSamples.AddRange(rangeForFlushEnumerable);

            listWritesStopwatch.Stop();
        }
        while (processedSamplesForFlush != 0);

        readStopwatch.Stop();

        // The times add up over all passes. Reads include the list appends, which are also timed
        // on their own.
        UnityEngine.Debug.Log(string.Format("SOUNDTOUCH elapsed times: writes => {0}   reads => {1}   listWrites => {2}", 
            writesStopwatch.Elapsed.TotalSeconds.ToString("0.00000"), 
            readStopwatch.Elapsed.TotalSeconds.ToString("0.00000"),
            listWritesStopwatch.Elapsed.TotalSeconds.ToString("0.00000")));
    }
}
