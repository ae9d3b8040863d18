/*
 * Detects a three-touch marker placed over this object's UI Image and fires OnTrigger. FixedUpdate
 * checks whether the first three touches form a triangle whose every interior angle lies between
 * 50 and 75 degrees. If their average point falls inside the Image's screen rect, EventDetected
 * sends an analytics event and then invokes OnTrigger. WaitForTrigger sets currentTrigger, which
 * EventDetected and InvokeTriggerIfIs read. Depending on the trigger type, it schedules a delayed
 * call, enables raycasts on the Image, or waits for a sibling renderer and subscribes OnTrigger to
 * its last-animation event. Marker detection fires at most once per enable, because _ToyDetected
 * is cleared only in OnEnable.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using MKExternal;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
  public class StoryToyDetector : MonoBehaviour
  {
    /// <summary>
    /// Set by WaitForTrigger; EventDetected and InvokeTriggerIfIs read its Type, so it must be
    /// assigned before either runs.
    /// </summary>
    public StoryTrigger currentTrigger;
    /// <summary>
    /// Bounds in degrees for every interior angle of the touch triangle; since the angles sum to
    /// 180, an equilateral 60-60-60 passes while 90-45-45 fails.
    /// </summary>
    const float MIN_ANGLE = 50.0f;
    const float MAX_ANGLE = 75.0f;
    /// <summary>
    /// Set on the first detection and cleared only in OnEnable, so detection fires once per enable.
    /// </summary>
    bool _ToyDetected;
    float _LastDetectTime;
    /// <summary>
    /// Starts as an empty delegate, so it can be invoked before anything subscribes.
    /// </summary>
    public Action OnTrigger = () => { };

    float d1Avg = 0;
    float d2Avg = 0;
    float d3Avg = 0;
    int count = 1;
    
    void OnEnable ()
    {
      // Resets the detection state; with _LastDetectTime at 0, detection also waits until
      // Time.time exceeds 0.5.
      _ToyDetected = false;
      _LastDetectTime = 0;
    }
    
    /// <summary>
    /// Should be called after toy is detected.
    /// </summary>
    void EventDetected ()
    {
      Debug.Log ("New Toy Detected");
      // The label is built by appending the story name, the page name or index, and the trigger
      // type.
      string TrackingActiveGame = "Magic Content - ";
      string TrackingEventType = "ToyUsed";
      string TrackingLabel = "Page - ";
      
      try {
        if (MKExternalInterface.Instance.GetAppContext == null) {
        }
        
        if (StoryNavigationStore.InstanceExists) {
          Story CurrentStory = StoryNavigationStore.Instance.CurrentStory;
          if (CurrentStory != null) {
            TrackingActiveGame += CurrentStory.Name;
            // Falls back to the page index when Pages is null, the index is past the end, or the
            // page name is empty, e.g. index 2 with an empty name yields "Page - 2".
            if (CurrentStory.Pages != null && StoryNavigationStore.Instance.CurrentPageIndex < CurrentStory.Pages.Length && CurrentStory.Pages[StoryNavigationStore.Instance.CurrentPageIndex].Name != "") {
              TrackingLabel += CurrentStory.Pages[StoryNavigationStore.Instance.CurrentPageIndex].Name;
            } else {
              TrackingLabel += StoryNavigationStore.Instance.CurrentPageIndex;
            }
          }					
        }
        // Sits outside the store check, so it runs even with no current story and always reads
        // currentTrigger.
        TrackingLabel += " - " + currentTrigger.Type.ToString();
        
        
        Debug.Log("TrackAnalyticsEvent (" + TrackingActiveGame + ", " + TrackingEventType + ", " + TrackingLabel + ")");
        MKExternalInterface.Instance.TrackAnalyticsEvent (TrackingActiveGame, TrackingEventType, TrackingLabel, null);
        
      } catch (System.Exception e) {
        Debug.Log ("Error on StoryPlayer Toy Detection.");
        Debug.Log(e.ToString());
      }
      
      // Runs after the try block, so OnTrigger fires even when tracking threw and was logged.
      Trigger ();
    }

    void FixedUpdate ()
    {
      // Calculate the angles between the touched points to ensure that the points form the marker,
      // and only call events when the middle point lies on this image
      
      if (Input.touchCount > 2) {
        
        // Calcul Angle Between touchs
        Vector2 l_v1 = Input.touches [0].position - Input.touches [1].position;
        Vector2 l_v2 = Input.touches [0].position - Input.touches [2].position;
        
        // This is the angle at touch 0 between its edges to touches 1 and 2; the next two blocks
        // measure the angles at touches 1 and 2.
        float l_angle1 = Vector2.Angle (l_v1, l_v2);
        
        l_v1 = Input.touches [1].position - Input.touches [0].position;
        l_v2 = Input.touches [1].position - Input.touches [2].position;
        
        float l_angle2 = Vector2.Angle (l_v1, l_v2);
        
        l_v1 = Input.touches [2].position - Input.touches [0].position;
        l_v2 = Input.touches [2].position - Input.touches [1].position;
        
        float l_angle3 = Vector2.Angle (l_v1, l_v2);
        
        
        
        // If all angles are within range, the touches form the toy's marker
        if (l_angle1 >= MIN_ANGLE && l_angle1 <= MAX_ANGLE && 
          l_angle2 >= MIN_ANGLE && l_angle2 <= MAX_ANGLE && 
          l_angle3 >= MIN_ANGLE && l_angle3 <= MAX_ANGLE
        ) {
          // Requires no earlier detection since enable and more than half a second since the last
          // detection time.
          if (!_ToyDetected && Time.time - _LastDetectTime > 0.5f) {
            
            // The midpoint is the average of the first three touches, the same touches the angles
            // were measured on.
            Vector2 middlePoint = GetMiddlePoint ();
            
            Image img = gameObject.GetComponent<Image> ();
            Canvas parentCanvas = null;
            GameObject parent = gameObject;
            // Prevents Infinite loop just in case there is a Image component without a canvas
            for (int i = 0; parentCanvas == null && i < 10; i++) {
              if (parent.GetComponent<Canvas> () == null) {
                parent = parent.transform.parent.gameObject;
              } else {
                parentCanvas = parent.GetComponent<Canvas> ();
              }
            }
            // Points and Rects use bottom-left as origin so it needs to be flipped
            middlePoint.y = Screen.height - middlePoint.y;
            
            // Counts only when a canvas was found within the ten levels and the Image's screen
            // rect contains the flipped midpoint.
            if (parentCanvas != null && img.rectTransform.GetScreenRect (parentCanvas).Contains (middlePoint)) {
              //images own rect contains the middle point
              _LastDetectTime = Time.time;
              _ToyDetected = true;
              EventDetected ();
            }
          }
          return;
        }
      }
    }
    
    Vector2 GetMiddlePoint ()
    {
      if (Input.touchCount == 0) {
        Debug.LogError ("Tried to calculate mid of touches, but there are no touches");
        return Vector2.zero;
      }
      // Averages at most the first three touches, with the divisor clamped to 1 to 3, e.g. x
      // positions 0, 30 and 60 give 30.
      float count = Mathf.Clamp (Input.touchCount, 1, 3);
      Vector2 res = Vector2.zero;
      for (int i = 0; i < count; i++)
        res += Input.touches [i].position;
      
      res = res / count;
      return res;
    }

    public void WaitForTrigger (StoryTrigger Trigger)
    {
      currentTrigger = Trigger;
      
      if (Trigger.Type == StoryTriggerType.OnEnterPage) {
        // Invoke calls the private Trigger by name after DelayInSeconds.
        Invoke ("Trigger", Trigger.DelayInSeconds);
      }
      if (Trigger.Type == StoryTriggerType.OnClick ||
          Trigger.Type == StoryTriggerType.OnTouchDown ||
          Trigger.Type == StoryTriggerType.OnTouchUp ||
          Trigger.Type == StoryTriggerType.OnToyPresent
      ) {
        // Touch and toy triggers need the Image to receive pointer raycasts.
        EnsureThatPointerDownCanBeReceived ();
      }
      if (Trigger.Type == StoryTriggerType.OnSiblingElementFinishedAnimating) {
        StartCoroutine (WaitForElementToFinishAnimations (Trigger.SiblingElement.ElementId));
      }
    }

    IEnumerator WaitForElementToFinishAnimations (string elementId)
    {
      // Polls once per frame until the current page renderer returns this element's renderer, then
      // subscribes.
      StoryPageRenderer pr = StoryPageRenderer.CurrentPageRenderer;
      StoryElementRenderer er;
      do {
        er = pr.GetElementRenderer (elementId);
        yield return null;
      } while (er == null);
      
      // Adds the delegate OnTrigger holds right now, so a later reassignment of OnTrigger does not
      // reach this subscription.
      er.OnLastAnimationFinished += OnTrigger;
    }

    /// <summary>
    /// Kept as a named method so Invoke can schedule it by its string name.
    /// </summary>
    void Trigger ()
    {
      OnTrigger ();
    }

    void InvokeTriggerIfIs (StoryTriggerType triggerType)
    {
      // Fires only when the current trigger's type matches the one given.
      if (currentTrigger.Type == triggerType) {
        OnTrigger ();
      }
    }

    void EnsureThatPointerDownCanBeReceived ()
    {
      // Without an Image on this object, the raycast setting is left as it is.
      Image i = gameObject.GetComponent<Image> ();
      if (i != null) {
        i.raycastTarget = true;
      }
    }
  }
}
