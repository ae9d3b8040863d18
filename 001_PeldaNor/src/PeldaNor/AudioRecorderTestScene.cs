/*
 * Drives an AudioRecorder that writes a randomly named WAV file under persistent data, then loads
 * that file back through WWW and plays it on the attached AudioSource. StartRecording must run
 * before PlayLastRecording so that lastRecordPath is set.
 */
using UnityEngine;
using System.Collections;

namespace PeldaNor
{

  public class AudioRecorderTestScene : MonoBehaviour
  {
    public AudioRecorder audioRecorder;
    private string lastRecordPath;

    public void StartRecording() {
      // Random.Range with ints excludes the maximum, so the suffix is 0 to 123122; names can
      // repeat and overwrite an earlier file.
      lastRecordPath = Application.persistentDataPath + "/sound" + Random.Range (0, 123123)
              .ToString () + ".wav";

      audioRecorder.StartRecording (lastRecordPath, 20);
    }

    public void StopRecording() {
      audioRecorder.StopRecording();
    }

    public void PlayLastRecording() {
      StartCoroutine(PlayLastRecordingEnumerator());
    }

    IEnumerator PlayLastRecordingEnumerator() {
      string escapedURL = System.Uri.EscapeUriString("file://" + lastRecordPath);

      WWW clipWWW = new WWW (escapedURL);
      yield return clipWWW;

      GetComponent<AudioSource>().clip = clipWWW.GetAudioClip(false);
      GetComponent<AudioSource>().Play();
    }
  }

}
