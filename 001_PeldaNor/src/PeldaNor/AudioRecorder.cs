/*
 * Records from the default microphone into a clip and saves it as a WAV file, handing a
 * RecordResult back through a typed coroutine. StartRecording begins the recording, and
 * StopRecording ends it early through a shared flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
	public class AudioRecorder : MonoBehaviour
	{
		public static string RECORD_FILE_EXTENSION = "wav";

		private Coroutine<RecordResult> currentRecording;
		private bool exitEarly;

		public Coroutine<RecordResult> StartRecording(string filePath, int maxDurationSec = 20)
		{
			exitEarly = false;

			currentRecording = this.StartCoroutine<RecordResult>(RecordLoop(filePath, maxDurationSec));
			return currentRecording;
		}

		public void StopRecording()
		{
			exitEarly = true;
		}

		private IEnumerator RecordLoop(string filePath, int maxDurationSec)
		{
			this.Log("Started record");
			// A null device means the default microphone; with loop false, recording stops by
			// itself after maxDurationSec seconds at 44100 Hz.
			AudioClip clip = Microphone.Start(null, false, maxDurationSec, 44100);

			RecordResult result = new RecordResult();
			if (clip == null)
			{
				result.error = "Unable to start recording";
				yield return result;
				yield break;
			}

			float recordDuration = 0;
			while (Microphone.IsRecording(null))
			{
				// exitEarly is set by StopRecording and ends the capture; IsRecording then turns
				// false and the loop exits on a later frame.
				if (exitEarly)
                {
					Microphone.End(null);
				}
				yield return null;
				// The duration is summed from frame times, so it approximates the real recording
				// length; it is the value that Save receives.
				recordDuration += Time.deltaTime;
			}

			this.Log("Record finished " + recordDuration);


			this.Log("Saving record to " + filePath);
			Coroutine<bool> serializationResult = this.StartCoroutine<bool>(WavSerializer.Save(filePath, clip, recordDuration));
			yield return serializationResult;
			bool saveResult = serializationResult.Value;
			this.Log("Saved record " + saveResult);
			if (saveResult)
			{
				result.success = true;
				result.durationSec = recordDuration;
				result.filePath = filePath;
			}

			currentRecording = null;
			yield return result;
		}

		public class RecordResult
		{
			public bool success;
			public string error;
			public string filePath;
			public float durationSec;
		}
	}
}
