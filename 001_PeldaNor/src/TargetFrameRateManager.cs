/*
 * Keeps the app at 30 frames per second and raises it to 60 on a touch. About five seconds after
 * that touch it returns to 30. The object survives scene loads.
 */
using UnityEngine;

public class TargetFrameRateManager : MonoBehaviour {
  private float? lastTouchTime = null;
  private float currentTime;

  private void Start() {
    Application.targetFrameRate = 30;
    DontDestroyOnLoad(this.gameObject);
  }
  private void Update() {
    currentTime += Time.deltaTime;
    if (lastTouchTime.HasValue && currentTime - lastTouchTime.Value > 5) {
      Application.targetFrameRate = 30;
      lastTouchTime = null;
    } else if (!lastTouchTime.HasValue && Input.touchCount > 0) {
      lastTouchTime = Time.time;
      Application.targetFrameRate = 60;
    }
  }
}
