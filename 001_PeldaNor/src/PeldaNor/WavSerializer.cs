/*
 * Turns the first part of a recorded AudioClip into a 16-bit PCM WAV file in one coroutine step.
 * It reads the float samples, writes the 44-byte RIFF header, then writes each sample as a short.
 * Any exception is logged and yielded as false instead of being thrown.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// Writes a recorded clip as a 16-bit PCM WAV file (AudioRecorder).
    /// </summary>
    public static class WavSerializer
    {
        /// <summary>
        /// Saves the first seconds of the clip (the part recorded; the microphone clip is longer)
        /// and yields whether the file was written.
        /// </summary>
        public static IEnumerator Save(string filePath, AudioClip clip, float seconds)
        {
            bool saved = false;
            try
            {
                // Frames are per-channel sample points: 2.5 s at 44100 Hz gives 110250. The value
                // is clamped between zero and the clip's length in frames.
                int frames = Mathf.Clamp(Mathf.RoundToInt(seconds * clip.frequency), 0, clip.samples);
                var samples = new float[frames * clip.channels];
                if (samples.Length > 0)
                {
                    clip.GetData(samples, 0);
                }

                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
                using (var writer = new BinaryWriter(File.Create(filePath)))
                {
                    // Two bytes per 16-bit sample. The RIFF size 36 + dataSize counts everything
                    // after the first eight header bytes.
                    int dataSize = samples.Length * 2;
                    writer.Write(new[] { 'R', 'I', 'F', 'F' });
                    writer.Write(36 + dataSize);
                    writer.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
                    writer.Write(16);
                    writer.Write((short)1);
                    writer.Write((short)clip.channels);
                    writer.Write(clip.frequency);
                    writer.Write(clip.frequency * clip.channels * 2);
                    writer.Write((short)(clip.channels * 2));
                    writer.Write((short)16);
                    writer.Write(new[] { 'd', 'a', 't', 'a' });
                    writer.Write(dataSize);
                    foreach (float sample in samples)
                    {
                        // A sample of 0.5 becomes 16383. Values outside -1..1 are clamped first,
                        // so the cast stays in range.
                        writer.Write((short)(Mathf.Clamp(sample, -1f, 1f) * short.MaxValue));
                    }
                }
                saved = true;
            }
            catch (Exception e)
            {
                Debug.LogError("WavSerializer: " + filePath + ": " + e.Message);
            }
            yield return saved;
        }
    }
}
