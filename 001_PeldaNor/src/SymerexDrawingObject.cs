using UnityEngine;
using System.Collections;

/// <summary>
/// Shows the printed picture as a texture on m_meshObject. Detection starts one grab, which copies
/// the camera region once the target is on screen and again once the camera holds still. Loss stops
/// the grab and notifies subscribers.
/// </summary>
public class SymerexDrawingObject : MonoBehaviour, Vuforia.ITrackableEventHandler
{
    // Vuforia observer status for tracking
    [Header("Vuforia script references")]
    public Vuforia.TrackableBehaviour m_imageTarget;
    // A link to the camera grabbing object
    public RegionCaptureElvirel m_regionCaptureObject2;
    
    // 3D object for obtaining the camera texture and placing att the tracked object
    [Header("3D Mesh (for the camera texture) and custom overlay")]
    public Renderer m_meshObject;
    // Custom runtime effects overlay when image is tracked
    public VisibleTrackingOverlay m_trackingOverlay;

    // Notifications for the UI text so the client knows what is happening
    [Header("SymerexTrackingEvent subscribers")]
    public SymerexTrackingEvent[] m_trackingSubscribers;
    public SymerexTrackingEvent m_trackingCanvas;

    // Stability thresholds in order to get camera texture more properly
    [Header("Texture grabbing stability parameters")]
    // We consider stability when difference between last and current camera position is less than this
    public float m_stableDeltaMagnitude = 0.0001f;
    // True while the target is being tracked, false once it is lost
    bool m_objectIsBeingTracked = false;

    /// <summary>
    /// Handle of the running grab, or null when none runs. It stops repeated detection statuses
    /// from starting a second grab.
    /// </summary>
    Coroutine m_grabCameraTexture = null;

    // Texture object where the camera is copied (copying necessary since the camera texture points to the GPU directly and it is not usable on C#)
    Texture2D m_meshCapturedTexture;

    // Shader property IDs
    int m_mainTexShaderID = -1;

    // Used to check whether it was instantiated
    public bool WasInstantiated {
        // Becomes true after the first copy; DeinstantiateARObject and OnDestroy set it back to
        // false.
        get{ return m_meshCapturedTexture != null; }
    }

    public Texture2D MeshCapturedTexture {
        get { return m_meshCapturedTexture; }
    }

    // This object has all AR rendering stuff, useful to deactivate/activate when AR target reappears
    public GameObject RenderingRoot { get; private set; }

    /// <summary>
    /// The first child must be the rendering root; it stays hidden until the first copy.
    /// </summary>
    void Start()
    {
        // Retrieve shader properties just in case
        m_mainTexShaderID = Shader.PropertyToID("_MainTex");

        // Retrieve the root game object for the AR augmentation in 3D, deactivated by default until the target is found
        RenderingRoot = this.transform.GetChild(0).gameObject;

        // Register for tracking status changed
        m_imageTarget.RegisterTrackableEventHandler(this);

        // Clean up screen and initially show the help texture
        RenderingRoot.SetActive(false);
        m_trackingOverlay.TargetStarted();
        this.notifyStart();
    }

    void OnDestroy()
    {
        // A Texture2D created at runtime holds native memory until Destroy is called, so it is
        // released here.
        if (m_meshCapturedTexture != null) { Destroy(m_meshCapturedTexture); m_meshCapturedTexture = null; }
    }

    public void DeinstantiateARObject()
    {
        if (m_meshCapturedTexture != null) { Destroy(m_meshCapturedTexture); m_meshCapturedTexture = null; }
    }

    /// <summary>
    /// Runs at the end of the frame, not inside the Vuforia callback.
    /// </summary>
    IEnumerator trackableDetected()
    {
        yield return new WaitForEndOfFrame();

        // Provide new target to the region capture object
        m_regionCaptureObject2.SetTrackingImageTarget(m_imageTarget);

        // The status can move from DETECTED to TRACKED without a loss between, so later statuses
        // only notify again.
        if (m_grabCameraTexture == null)
        {
            m_objectIsBeingTracked = true;
            m_grabCameraTexture = StartCoroutine(grabCameraTexture());
        }
        this.notifyDetected();
    }

    IEnumerator trackableLost()
    {
        yield return new WaitForEndOfFrame();

        // Provide new target to the region capture object
        m_regionCaptureObject2.SetTrackingImageTarget(null);

        if (m_grabCameraTexture != null)
        {
            // Stopping the grab from outside skips its own cancel branches, so the handle is
            // cleared here.
            StopCoroutine(m_grabCameraTexture);
            m_grabCameraTexture = null;
        }

        m_trackingOverlay.TargetLost();
        this.notifyLost();
        // Cleared last; a grab that is still waiting reads this flag and cancels itself.
        m_objectIsBeingTracked = false;
    }

    // Reacts to tracking status changes of the image target
    public void OnTrackableStateChanged(Vuforia.TrackableBehaviour.Status previousStatus, Vuforia.TrackableBehaviour.Status newStatus)
    {
        Debug.LogWarning("GrabRegionTexture State changed -> " + newStatus.ToString(), this.gameObject);

        // Is it detecting a trackable?
        if (newStatus == Vuforia.TrackableBehaviour.Status.DETECTED ||
            newStatus == Vuforia.TrackableBehaviour.Status.TRACKED ||
            newStatus == Vuforia.TrackableBehaviour.Status.EXTENDED_TRACKED)
        {
            StartCoroutine(this.trackableDetected());
        }

        // Lost detection or tracking of the trackable? We stop everything, lose texture, and return
        else {
            // Every status other than the three above counts as a loss.
            StartCoroutine(this.trackableLost());
        }
    }

    // Will attempt to grab a stable camera texture, we say it is stable but considering a certain threshold precision errors
    IEnumerator grabCameraTexture()
    {
        // Wait a little until the target is inside the screen
        Camera regionCaptureCamera = m_regionCaptureObject2.GetComponentInChildren<Camera>();
        regionCaptureCamera.enabled = true;
        m_trackingOverlay.TargetDetected();
        Debug.Log("grabCameraTexture(1) -> waiting for marker inside screen...", this.gameObject);
        
        // Help is shown once, after about 1.5 s, which is 15 or 16 polls of 0.1 s because of float
        // rounding, with the target still off screen.
        float timeBeforeMessage = 1.5f;
        bool showingHelpMessage = false;
        while (!m_regionCaptureObject2.TrackedTargetIsInsideScreen)
        {
            yield return new WaitForSeconds(0.1f);
            timeBeforeMessage -= 0.1f;

            // If it cancels, it will finish automatically
            if (!m_objectIsBeingTracked) { m_grabCameraTexture = null; this.notifyLost(); yield break; }

            // First time showing help?
            if (timeBeforeMessage < 0.0f && !showingHelpMessage)
            {
                showingHelpMessage = true;
                if (m_trackingCanvas != null) { m_trackingCanvas.TargetNeedsHelpScanning(); }
            }
        }

        // Copy camera to local object so we can do AR processing with it
        m_trackingOverlay.TargetProcessingTexture(); 
        // The first copy is taken as soon as the target is on screen. The stable copy later
        // overwrites the same Texture2D when the size is unchanged.
        this.copyCameraToLocalTexture(regionCaptureCamera.targetTexture);
        m_meshObject.material.SetTexture(m_mainTexShaderID, m_meshCapturedTexture);
        m_trackingOverlay.TargetTextureApplied();

        // Render object and overlay
        m_trackingOverlay.TargetModelLoaded();
        RenderingRoot.SetActive(true);
        this.notifyFinishedCapture();

        // Now let's inspect delta movements of the camera = will garantee stability of the captured texture
        Debug.Log("grabCameraTexture(2) -> waiting for stable marker...", this.gameObject);

        // First move of the camera to get a reliable stable texture to do image processing with
        yield return new WaitForSeconds(0.5f);

        // The smoothing starts from a high value so the first samples read as movement. With
        // weight 0.75, the samples 0, 0 give 24.75, then 6.19.
        float filteredDeltaPosition = 99.0f;
        float alphaWeight = 0.75f;
        Vector3 cameraDeltaPosition = Vector3.zero;
        Vector3 cameraLastPosition = m_regionCaptureObject2.m_vuforiaARCamera.transform.position;
        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            // If it cancels, it will finish automatically
            if (!m_objectIsBeingTracked) { regionCaptureCamera.enabled = false; m_grabCameraTexture = null; yield break; }

            // Change in position of the camera
            cameraDeltaPosition = m_regionCaptureObject2.m_vuforiaARCamera.transform.position - cameraLastPosition;
            cameraLastPosition = m_regionCaptureObject2.m_vuforiaARCamera.transform.position;

            // Prolongate highest change for MORE periods
            filteredDeltaPosition = this.simpleExponentialSmoothing(cameraDeltaPosition.sqrMagnitude, filteredDeltaPosition, alphaWeight);
            // The test uses squared distance. A threshold of 0.0001 means less than 0.01 units of
            // camera movement in 0.1 s, with the target still on screen.
            if (filteredDeltaPosition < m_stableDeltaMagnitude && m_regionCaptureObject2.TrackedTargetIsInsideScreen)
            {
                // We got a stable position for this marker, get out of the loop
                break;
            }
        }

        // So we are pretty much STABLE for this moment, let's STOP RegionCapture object rendering so battery is preserved, copy camera texture
        regionCaptureCamera.enabled = false;
        // The camera is already disabled; the copy reads what the render texture last held.
        this.copyCameraToLocalTexture(regionCaptureCamera.targetTexture);
        m_meshObject.material.SetTexture(m_mainTexShaderID, m_meshCapturedTexture);
        // Cleared so that a later detection can run a whole new grab.
        m_grabCameraTexture = null;
        this.notifyFinishedStableCapture();
        Debug.Log("grabCameraTexture(3) -> STABLE! capture finished", this.gameObject);
    }

    // Texture needs to be copied as pixel data, since it is A) dinamically generated, and B) on the GPU while using it from C# requires a copy to CPU memory which this function does
    void copyCameraToLocalTexture(RenderTexture cameraRenderTexture)
    {
        // Texture resolution change? Important for pre-loading moments where the composition might be different from the real tracking
        if (m_meshCapturedTexture != null)
        {
            // ReadPixels copies the full render texture rect, so the Texture2D must have the same
            // size; otherwise it is recreated.
            if (m_meshCapturedTexture.width != cameraRenderTexture.width || m_meshCapturedTexture.height != cameraRenderTexture.height)
            {
                Destroy(m_meshCapturedTexture);
                m_meshCapturedTexture = null;
            }
        }

        // Copy pixel data manually from the camera render texture
        if (m_meshCapturedTexture == null)
        {
            m_meshCapturedTexture = new Texture2D(cameraRenderTexture.width, cameraRenderTexture.height);
        }
        // ReadPixels reads from RenderTexture.active, which is global state, so the previous
        // target is restored afterwards.
        RenderTexture originalRenderTexture = RenderTexture.active;
        RenderTexture.active = cameraRenderTexture;
        m_meshCapturedTexture.ReadPixels(new Rect(0, 0, cameraRenderTexture.width, cameraRenderTexture.height), 0, 0);
        // Uploads the read pixels to the GPU; without it the material keeps showing the old
        // contents.
        m_meshCapturedTexture.Apply();
        RenderTexture.active = originalRenderTexture;
    }

    // Smooth algorithm to eliminate peaks or analyze signals
    float simpleExponentialSmoothing(float currentSample, float previousSmoothingValue, float alphaWeight)
    {
        // Example: previous 99, sample 0.0001, alpha 0.75 gives 99 + 0.75 × (0.0001 − 99) ≈ 24.75.
        float result = previousSmoothingValue + alphaWeight * (currentSample - previousSmoothingValue);
        return result;
    }

    /// <summary>
    /// m_trackingSubscribers must not be null; m_trackingCanvas may be. All notify methods follow
    /// this order: subscribers first, then the canvas.
    /// </summary>
    void notifyStart()
    {
        // Every subscriber to be notified each time a status is changed
        int numSubscribers = m_trackingSubscribers.Length;
        for (int i = 0; i < numSubscribers; i++)
        {
            m_trackingSubscribers[i].TargetStarted(this);
        }

        // The UI subscriber that updates the user's help for scanning the AR image
        if (m_trackingCanvas != null)
        {
            m_trackingCanvas.TargetStarted(this);
        }        
    }

    void notifyDetected()
    {
        // Every subscriber to be notified each time a status is changed
        int numSubscribers = m_trackingSubscribers.Length;
        for (int i = 0; i < numSubscribers; i++)
        {
            m_trackingSubscribers[i].TargetDetected();
        }

        // The UI subscriber that updates the user's help for scanning the AR image
        if (m_trackingCanvas != null)
        {
            m_trackingCanvas.TargetDetected();
        }
    }

    void notifyLost()
    {
        // Every subscriber to be notified each time a status is changed
        int numSubscribers = m_trackingSubscribers.Length;
        for (int i = 0; i < numSubscribers; i++)
        {
            m_trackingSubscribers[i].TargetLost();
        }

        // The UI subscriber that updates the user's help for scanning the AR image
        if (m_trackingCanvas != null)
        {
            m_trackingCanvas.TargetLost();
        }
    }

    void notifyFinishedCapture()
    {
        // Every subscriber to be notified each time a status is changed
        int numSubscribers = m_trackingSubscribers.Length;
        for (int i = 0; i < numSubscribers; i++)
        {
            m_trackingSubscribers[i].TargetFinishedCapture();
        }

        // The UI subscriber that updates the user's help for scanning the AR image
        if (m_trackingCanvas != null)
        {
            m_trackingCanvas.TargetFinishedCapture();
        }
    }

    void notifyFinishedStableCapture()
    {
        // Every subscriber to be notified each time a status is changed
        int numSubscribers = m_trackingSubscribers.Length;
        for (int i = 0; i < numSubscribers; i++)
        {
            m_trackingSubscribers[i].TargetFinishedStableCapture();
        }

        // The UI subscriber that updates the user's help for scanning the AR image
        if (m_trackingCanvas != null)
        {
            m_trackingCanvas.TargetFinishedStableCapture();
        }
    }

    /// <summary>
    /// This is the editor callback that fills references by search. It needs a TrackableBehaviour
    /// among the parents and a Canvas in the scene.
    /// </summary>
    void Reset()
    {
        m_regionCaptureObject2 = FindObjectOfType<RegionCaptureElvirel>();
        m_meshObject = GetComponentInChildren<Renderer>();
        m_imageTarget = GetComponentInParent<Vuforia.TrackableBehaviour>();
        m_trackingOverlay = m_imageTarget.GetComponentInChildren<VisibleTrackingOverlay>();
        m_trackingSubscribers = GetComponentsInChildren<SymerexTrackingEvent>(true);
        m_trackingCanvas = FindObjectOfType<Canvas>().GetComponent<SymerexTrackingEvent>();
        m_stableDeltaMagnitude = 0.0001f;
    }
}
