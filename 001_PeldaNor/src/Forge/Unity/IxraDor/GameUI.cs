/*
 * Runs the in-game screen: a board with one card per level, a radar that plots fish positions as
 * either a rotating sonar sweep or a fixed compass, and a photo capture that renders one or two
 * cameras into render textures and crops the game area into textures shown as feedback. Awake
 * wires buttons and popups to private handlers that re-raise them as public events, computes the
 * game-area pixel rectangle and allocates the render textures. SetRadarTargets must fill
 * radarPoints before points are positioned or activated, SetScaleFactor must run before
 * SetRadarPoint, and InitBoard must run before SetCurrentTarget and the board show and hide
 * methods, since those read what these calls set.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Forge.Unity.IxraDor
{
  /// <summary>
  /// A tappable card for one fish: Set fills its image and localized texts from a FishData, and
  /// each of the three flags is mirrored into an Animator bool of the same name.
  /// </summary>
  public class AnimalCardUI : UIObject
  {
    // IMAGE SETS
    public Image previewImage;

    // LABELS SET
    public Text nameText;
    public Text sizeText;
    public Text weightText;
    public Text dietText;
    public ParticleSystem starParticleSys;

    // ANIMATOR VAR
    private bool _isKnown = false;
    private bool _isTarget = false;
    private bool _isUnlocked = false;

    private Button _cardBtn = null;


    public event Action onCardTapped;

    /// <summary>
    /// Stays None until Set runs; GameUI compares it with the target type and with the popup's
    /// type.
    /// </summary>
    public FishesTable.FishType FishType { get; private set; }
    public bool IsKnown
    {
      get { return _isKnown; }
      set
      {
        // The Animator is written only on a real change, so the repeated |= assignments from
        // GameUI do not set the parameter again.
        if (value != _isKnown)
        {
          _isKnown = value;
          Animator.SetBool("IsKnown", _isKnown);
        }
      }
    }

    public bool IsUnlocked
    {
      get { return _isUnlocked; }
      set
      {
        if (value != _isUnlocked)
        {
          _isUnlocked = value;
          Animator.SetBool("IsUnlocked", _isUnlocked);
        }
      }
    }

    public bool IsTarget
    {
      get { return _isTarget; }
      set
      {
        if (value != _isTarget)
        {
          _isTarget = value;
          Animator.SetBool("IsTarget", _isTarget);
        }
      }
    }

    private void Awake()
    {
      // Starting at None means a card or popup that was never Set matches no real fish type.
      FishType = FishesTable.FishType.None;

      _cardBtn = GetComponent<Button>();
      // Awake needs a Button component on the same GameObject.
      _cardBtn.onClick.AddListener(OnCardTapped);
    }

    public void Set(FishesTable.FishData fishData)
    {
      FishType = fishData.type;

      // Each image or text field is optional and is skipped when unassigned; texts are looked up
      // through Service.Instance.GetText with the data's keys.
      if (previewImage != null)
      {
        previewImage.sprite = fishData.sprite;
      }

      if (nameText != null)
      {
        nameText.text = Service.Instance.GetText(fishData.nameLocKey);
      }

      if (sizeText != null)
      {
        sizeText.text = Service.Instance.GetText(fishData.sizeLocKey);
      }

      if (dietText != null)
      {
        dietText.text = Service.Instance.GetText(fishData.dietLocKey);
      }
    }

    public void Unlock()
    {
      // Plays the unlock trigger and the star particles only; IsUnlocked is left unchanged, and
      // starParticleSys must be assigned.
      TriggerAnimation("TriggerUnlock");

      starParticleSys.Play();
    }

    private void OnCardTapped()
    {
      // The null check skips raising the event when nothing has subscribed.
      if (onCardTapped != null) onCardTapped();
    }
  }

  public class GameUI : GenericUI
  {
    public enum RadarType
    {
      Sonar, Compass
    };

    // FEEDBACK RENDERING
    [SerializeField] private Image fillImage = default;

    // OTHER Panels
    [Header("Panels")]
    [SerializeField] private Popup infoPanel = default;
    [SerializeField] private Popup tutorialPopup = default;
    [SerializeField] private Popup confirmPopup = default;
    [SerializeField] private StarPointsPanel _starPointsPanel = null;

    // FEEDBACK SETTINGS
    [SerializeField] private float feedbackTime = 2.0f;
    [SerializeField] private Button cameraButton = default;

    // RENDERING
    [SerializeField] private Camera renderCamera = default;
    [SerializeField] private Camera renderCameraBackground = default;
    [SerializeField] private CanvasGroup feedbackCanvasGroup = default;
    [SerializeField] private UIObject feedbackPanel = default;
    [SerializeField] private RectTransform gameAreaBounding = default;
    [SerializeField] private RawImage shotBackgroundImage = default;
    [SerializeField] private RawImage shotImage = default;
    [SerializeField] private Image okImage = default;
    [SerializeField] private Image noImage = default;

    // HELP & BACK BUTTONS
    [SerializeField] private Button backButton = default;
    [SerializeField] private Button helpButton = default;

    // Radar PARAMETERS
    [Header("RadarElements")]
    [SerializeField] private UIObject radarPanel = default;
    [SerializeField] private RadarPoint[] radarPoints = default;
    [SerializeField] private RadarPoint radarPointPrefab = default;
    [SerializeField] private RectTransform radarPointContainerRT = default;
    [SerializeField] private GameObject radarLine = default;
    [SerializeField] private Image radarFovImage = default;

    // Radar PARAMETERS
    [Header("RadarParameters")]
    [SerializeField] private RadarType radarType = RadarType.Sonar;
    [SerializeField] private float radarAnimationTime = 5.0f;
    [SerializeField] private float pointVisibilityTime = 2.0f;
    [SerializeField] private float angleRadarDelta = 20f;
    private Coroutine radarCoroutine = null;

    // Animal Board
    [Header("Animals Board Parameters")]
    [SerializeField] private HorizontalLayoutGroup animalBoardHLGrp = null;
    [SerializeField] private UIObject animalBoard = null;
    [SerializeField] private AnimalCardUI animalCardPrefab = null;
    [SerializeField] private AnimalCardUI[] animalCards = null;
    /// <summary>
    /// One shared detail popup, reused for every card tap and refilled for the current target.
    /// </summary>
    [SerializeField] private AnimalCardUI currAnimalPopup = null;
    [SerializeField] private float cardTweenDelay = 0.25f;

    // TUTORIAL POPUP
    [Header("Tutorial Popup Settings")]
    [SerializeField] private Animator tutorialAnimator;
    [SerializeField] private AnimatorOverrideController scannerTutorialAnimator;
    [SerializeField] private AnimatorOverrideController panTutorialAnimator;

    // Camera/Shuter UI
    [Header("Camera/Shutter Parameters")]
    [SerializeField] private UIObject sightUI = null;
    [SerializeField] private UIObject shutterUI = null;
    public UIObject submaskUI = null;
    public float shutterAnimationDuration = 1f;

    // private
    private Coroutine renderCoroutine = null;
    /// <summary>
    /// Radar pixels per world unit; it stays 0 until SetScaleFactor, which would put every point at
    /// the radar centre.
    /// </summary>
    private float scaleFactor = 0f;

    private Texture2D feedbackScreeshot = null;
    private Texture2D feedbackScreeshotBackground = null;
    /// <summary>
    /// x and y hold the lower corner of the game area in screen pixels, and z and w hold its width
    /// and height.
    /// </summary>
    private Vector4 gameAreaPixel = Vector4.zero;
    private RenderTexture rt = null;
    private RenderTexture rtBackground = null;

    private FishesTable.FishType currTargetType = FishesTable.FishType.None;
    /// <summary>
    /// Divides the sweep speed to give the activation angle; a speed of 72 gives 20 degrees.
    /// </summary>
    private const float ANGLE_ACTIVATION_SPAN_MULTIPLIER = 3.6f;

    // Events
    public event Action onInfoPanelPressed;
    public event Action onCameraButtonPressed;
    public event Action onBackButtonPressed;
    public event Action onQuitPopupConfirmed;
    public event Action onInfoButtonPressed;
    public event Action onRenderComplete;
    public event Action onCardPanelClosed;
    public event Action onCardPanelOpened;

    // PROPERTIES
    public float FeedbackTime { get { return feedbackTime; } }
    public UIObject RadarUI { get { return radarPanel; } }
    public UIObject AnimalBoard { get { return animalBoard; } }
    public AnimalCardUI CurrAnimalPopup { get { return currAnimalPopup; } }
    public StarPointsPanel StarPointsPanel { get { return _starPointsPanel; } }

    // MONOBEHAVIOUR
    private void Awake()
    {
      // INFO & CONFIM POPUP
      infoPanel.GetComponent<Button>().onClick.AddListener(OnInfoPanelPressed);
      // Cancelling the quit popup unpauses through GameManager, while confirming is only re-raised
      // as onQuitPopupConfirmed.
      confirmPopup.onCloseButtonPressed += OnQuitPopupCanceled;
      confirmPopup.onConfirmButtonPressed += OnQuitPopupConfirmed;

      // CAMERA 
      cameraButton.onClick.AddListener(OnCameraPressed);
      backButton.onClick.AddListener(BackButtonPressed);

      // HELP
      helpButton.onClick.AddListener(OnHelpButtonPressed);

      // DEFAULTS
      cameraButton.interactable = false;

      // Both result images start hidden until ShowFeedback picks one.
      okImage.gameObject.SetActive(false);
      noImage.gameObject.SetActive(false);

      feedbackCanvasGroup.alpha = 0.0f;

      // SetRadarEnabled(false) loops over radarPoints, so the serialized array and its entries
      // must be assigned at this point.
      SetRadarEnabled(false);
      radarLine.SetActive(radarType == RadarType.Sonar);

      // COMPUTE BOUNDS ON SCREEN FOR IMAGE TAKING
      Rect bounds = RectTransformUtility.PixelAdjustRect(gameAreaBounding, GetComponentInChildren<Canvas>());

      Vector2 refRes = GetComponentInChildren<CanvasScaler>().referenceResolution;
      Vector2 refResHalf = refRes * 0.5f;

      // compute in WORLD pixel position from bounds coordinates (they are in -W/2 => W/2 x -H/2 => H/2)
      Vector3 worldMinPixel = new Vector2(bounds.xMin, bounds.yMin) + refResHalf;
      Vector3 worldMaxPixel = new Vector2(bounds.xMax, bounds.yMax) + refResHalf;

      // ratios to pass from reference resolution to current resolution
      Vector3 ratios = new Vector3((float)Screen.width / refRes.x, (float)Screen.height / refRes.y, 0.0f);

      // esult min/max in current resolution
      Vector3 min = Vector3.Scale(worldMinPixel, ratios);

      Vector3 tlPos = min;
      Vector3 size = Vector3.Scale(worldMaxPixel, ratios) - min;

      // Example: with a reference resolution of 1080x1920 and bounds of -400..400 by -600..600,
      // the corners become (140,360) and (940,1560); on a 720x1280 screen both ratios are 2/3,
      // giving the rectangle (93,240,533,800).
      gameAreaPixel = new Vector4(Mathf.RoundToInt(tlPos.x), Mathf.RoundToInt(tlPos.y), Mathf.RoundToInt(size.x), Mathf.RoundToInt(size.y));

      // These are full-screen with a 16-bit depth buffer; cropping to gameAreaPixel happens only
      // when the pixels are read.
      rt = new RenderTexture(Screen.width, Screen.height, 16);
      rtBackground = new RenderTexture(Screen.width, Screen.height, 16);

      // The popup's child button reports closing through onCardPanelClosed.
      currAnimalPopup.GetComponentInChildren<Button>().onClick.AddListener(OnCardPanelClosed);
      submaskUI.Show();
    }

    public void FillCircle(float amount)
    {
      fillImage.fillAmount = amount;
    }

    public void SetInfoText(string infoTextString)
    {
      infoPanel.GetComponentInChildren<Text>().text = infoTextString;
    }

    private void OnInfoPanelPressed()
    {
      if (onInfoPanelPressed != null)
      {
        onInfoPanelPressed();
      }
    }

    private void OnQuitPopupCanceled()
    {
      GameManager.GetInstance().SetPauseEnabled(false);
    }

    private void OnQuitPopupConfirmed()
    {
      if (onQuitPopupConfirmed != null)
      {
        onQuitPopupConfirmed();
      }
    }

    public void SetCameraButtonEnabled(bool value)
    {
      cameraButton.interactable = value;
    }

    public void RenderPhoto()
    {
      // Stopping an unfinished capture first keeps only one coroutine writing the textures and
      // clearing renderCoroutine.
      if (renderCoroutine != null)
      {
        StopCoroutine(renderCoroutine);
        renderCoroutine = null;
      }

      renderCoroutine = StartCoroutine(RenderPhoto_Coroutine());
    }

    /// <summary>
    /// Renders the background camera (in ARCore mode only) and then the main camera into their
    /// textures, waits for the end of the frame, copies the game-area rectangle of each into a
    /// Texture2D, puts these on the feedback images and raises onRenderComplete.
    /// </summary>
    private IEnumerator RenderPhoto_Coroutine()
    {
      GameManager.GameRenderingMode renderingMode = ApplicationController.GetInstance().GetGameRenderingMode();

      // BACKGROUND render must be done at first
      if (renderingMode == GameManager.GameRenderingMode.ARCore)
      {
        // The background camera renders only in ARCore mode; in other modes rtBackground is still
        // made active below but is not read.
        renderCameraBackground.targetTexture = rtBackground;
        renderCameraBackground.Render();
      }

      // RENDERING CALL BACK COMPONENTS
      renderCamera.targetTexture = rt;
      renderCamera.Render();

      //render & get as TEXTURE2D
      yield return new WaitForEndOfFrame();

      //[1] GET SHOT BACKGROUND IMAGE 
      RenderTexture.active = rtBackground;

      // Textures are created once at game-area size and reused for every later shot.
      if (feedbackScreeshotBackground == null)
      {
        feedbackScreeshotBackground = new Texture2D((int)gameAreaPixel.z, (int)gameAreaPixel.w, TextureFormat.RGB24, false);
      }

      if (renderingMode == GameManager.GameRenderingMode.ARCore)
      {
        // ReadPixels copies from whichever RenderTexture is active, starting at the game-area
        // corner and writing at (0,0); Apply then uploads the pixels so the RawImage shows them.
        feedbackScreeshotBackground.ReadPixels(new Rect(gameAreaPixel.x, gameAreaPixel.y, gameAreaPixel.z, gameAreaPixel.w), 0, 0, false);
        feedbackScreeshotBackground.Apply();
      }

      //[2] GET SHOT FISH IMAGE
      RenderTexture.active = rt;

      if (feedbackScreeshot == null)
      {
        feedbackScreeshot = new Texture2D((int)gameAreaPixel.z, (int)gameAreaPixel.w, TextureFormat.RGB24, false);
      }

      feedbackScreeshot.ReadPixels(new Rect(gameAreaPixel.x, gameAreaPixel.y, gameAreaPixel.z, gameAreaPixel.w), 0, 0, false);
      feedbackScreeshot.Apply();

      // Resetting the active texture keeps later pixel reads from using rt.
      RenderTexture.active = null;

      // ASSIGN BACKGROUND PICTURE
      if (renderingMode == GameManager.GameRenderingMode.ARCore)
      {
        shotBackgroundImage.texture = feedbackScreeshotBackground;
        // A null targetTexture sends the camera back to rendering to the screen.
        renderCameraBackground.targetTexture = null;
      }

      // ASSIGN FISH PICTURE
      shotImage.texture = feedbackScreeshot;
      renderCamera.targetTexture = null;

      // Cleared before the event fires, so a handler that calls RenderPhoto again starts a new
      // capture instead of stopping a finished one.
      renderCoroutine = null;

      if (onRenderComplete != null)
      {
        onRenderComplete();
      }
    }

    public void ShowFeedback(bool result)
    {
      // Exactly one of the two result images is shown, with the matching sound.
      okImage.gameObject.SetActive(result);
      noImage.gameObject.SetActive(!result);
      AudioManager.Instance.PlayAndDestroySFX(result ? AudioClipEnum.RESULT_OK : AudioClipEnum.RESULT_KO);
      feedbackPanel.Show();
    }

    public void HideFeedback()
    {
      feedbackPanel.Hide();
    }

    private IEnumerator ShowFeedback_Coroutine(Vector4 targetRect, CanvasGroup canvasGroup)
    {
      float time = 0.0f;
      canvasGroup.alpha = 1.0f;

      while (time < feedbackTime)
      {
        time = time + Time.deltaTime;

        if (time > feedbackTime * 0.5f)
        {
          canvasGroup.alpha = 1.0f - (time - 0.5f * feedbackTime) / (0.5f * feedbackTime);
        }

        yield return null;
      }
    }

    private void OnCameraPressed()
    {
      if (onCameraButtonPressed != null)
      {
        onCameraButtonPressed();
      }
    }

    private void BackButtonPressed()
    {
      if (onBackButtonPressed != null)
      {
        onBackButtonPressed();
      }
    }

    private void OnHelpButtonPressed()
    {
      if (onInfoButtonPressed != null)
      {
        onInfoButtonPressed();
      }
    }

    /// <summary>
    /// Rebuilds the point set: every child of the container goes to Destroy, then fishTargetNumber
    /// new points are created from the prefab; a count of zero leaves an empty array, so the radar
    /// loops do nothing.
    /// </summary>
    public void SetRadarTargets(int fishTargetNumber)
    {
      //destroy old points
      foreach (Transform child in radarPointContainerRT)
      {
        Destroy(child.gameObject);
      }

      radarPoints = new RadarPoint[fishTargetNumber];

      for (int i = 0; i < fishTargetNumber; ++i)
      {
        radarPoints[i] = Instantiate(radarPointPrefab, radarPointContainerRT.transform, false);
      }
    }

    public void SetSonarParameters(float speed, float pointVisibilityTimePercentage)
    {
      // speed is in degrees per second: a speed of 72 gives a 5 s turn, a 0.4 share gives 2 s of
      // visibility, and the activation angle is 20 degrees. A running sweep keeps the period it
      // was started with.
      radarAnimationTime = 360.0f / speed;
      pointVisibilityTime = radarAnimationTime * pointVisibilityTimePercentage;
      angleRadarDelta = speed / ANGLE_ACTIVATION_SPAN_MULTIPLIER;
    }

    public void SetRadarFov(float cameraFov, float aspectRatio)
    {
      // Horizontal FOV is taken as the vertical FOV times the aspect ratio; 60 at 1.5 gives 90
      // degrees, a fill of 0.25 and a 45-degree turn that centres the wedge.
      float realFov = cameraFov * aspectRatio;
      radarFovImage.fillAmount = realFov / 360.0f;

      Vector3 rotation = radarFovImage.transform.localEulerAngles;
      rotation.z = realFov * 0.5f;
      radarFovImage.transform.localEulerAngles = rotation;
    }

    public void SetScaleFactor(float sphereRay)
    {
      // Panel width divided by the world radius; a width of 400 and a radius of 50 give 8 pixels
      // per unit.
      scaleFactor = radarPanel.RectTransform.rect.width / sphereRay;
    }

    public void SetRadarPointActive(int number, bool value)
    {
      // number must be a valid index into the array built by SetRadarTargets.
      radarPoints[number].isActive = value;
    }

    public void SetRadarPoint(Vector3 fish, int number)
    {
      // The world XZ plane maps onto the radar's XY plane and height is dropped: fish (10,3,-5) at
      // scale 8 becomes (80,-40,0).
      Vector3 posWorld = fish * scaleFactor;
      posWorld.y = posWorld.z;
      posWorld.z = 0;
      radarPoints[number].currentPosition = posWorld;

      if (radarType == RadarType.Compass)
      {
        // Compass points move at once; sonar points only store the position, and the image moves
        // there when the sweep passes it.
        radarPoints[number].pointImage.transform.localPosition = posWorld;
      }
    }

    public void SetRadarType(RadarType radarType)
    {
      this.radarType = radarType;
      radarLine.SetActive(radarType == RadarType.Sonar);
    }

    /// <summary>
    /// Disabling stops the sweep and hides every point image; enabling starts a sweep only if none
    /// is running, so repeated calls do not stack coroutines.
    /// </summary>
    public void SetRadarEnabled(bool value)
    {
      // end coroutine if the radar is deactivated just to be sure not to break the flow
      if (!value)
      {
        if (radarCoroutine != null)
        {
          StopCoroutine(radarCoroutine);
          radarCoroutine = null;
        }

        foreach (RadarPoint point in radarPoints)
        {
          point.pointImage.gameObject.SetActive(false);
        }
      }
      else if (radarCoroutine == null)
      {
        // The period is passed by value, so later changes to radarAnimationTime do not affect this
        // sweep.
        radarCoroutine = StartCoroutine(UpdateRadar_Coroutine(radarAnimationTime));
      }

      if (value) RadarUI.Show();
      else RadarUI.Hide();
    }

    private IEnumerator UpdateRadar_Coroutine(float radarAnimationTime)
    {
      float time = 0.0f;
      float angleRadar = 0;
      Vector3 angle = Vector3.zero;

      while (true)
      {
        if (radarType == RadarType.Sonar)
        {
          // Because C# % keeps the sign, the angle runs from 0 down to -360, a clockwise turn;
          // with a 5 s period, 1.25 s gives -90.
          angleRadar = -360.0f * time / radarAnimationTime % 360.0f;
          angle = radarLine.transform.localEulerAngles;
          angle.z = angleRadar;
          radarLine.transform.localEulerAngles = angle;
        }

        foreach (RadarPoint point in radarPoints)
        {
          if (radarType == RadarType.Sonar)
          {
            if (point.isActive && point.visiblityCoroutine == null)
            {
              // angle.z is the sweep angle itself, and the rotation that turns the point's
              // direction onto up is its opposite when the line lies on the point, so their sum is
              // near zero then; points already fading are skipped.
              float diffAngle = Mathf.Abs(Quaternion.FromToRotation(point.currentPosition.normalized, Vector3.up).eulerAngles.z + angle.z);
              if (diffAngle < angleRadarDelta)
              {
                point.pointImage.transform.localPosition = point.currentPosition;
                point.pointImage.color = Color.white;
                // The coroutine handle marks the point as busy, so the sweep does not trigger it
                // again until its fade ends.
                point.visiblityCoroutine = StartCoroutine(UpdateRadarVisibility(point, pointVisibilityTime));
              }
            }
          }
          else if (radarType == RadarType.Compass)
          {
            if (point.isActive)
            {
              // In compass mode, active points stay at full white, and a point that becomes
              // inactive while shown fades out once.
              if (!point.pointImage.gameObject.activeInHierarchy)
              {
                point.pointImage.color = Color.white;
                point.pointImage.gameObject.SetActive(true);
              }
            }
            else if (point.pointImage.gameObject.activeInHierarchy && point.visiblityCoroutine == null)
            {
              point.visiblityCoroutine = StartCoroutine(UpdateRadarVisibility(point, pointVisibilityTime));
            }
          }
        }

        // time grows without bound, and the modulo above keeps the angle within one turn.
        time += Time.deltaTime;

        yield return null;
      }
    }

    /// <summary>
    /// The point stays full white for the first half of visibilityTime, fades linearly to
    /// transparent over the second half, then hides and clears its handle so it can trigger again;
    /// with 2 s, at 1.5 s it is halfway faded.
    /// </summary>
    private IEnumerator UpdateRadarVisibility(RadarPoint point, float visibilityTime)
    {
      Image pointImage = point.pointImage;
      pointImage.gameObject.SetActive(true);
      float time = 0;

      Color finalColor = Color.white;
      finalColor.a = 0.0f;
      AudioManager.Instance.PlayAndDestroySFX(AudioClipEnum.RADAR_POINT);

      while (time < visibilityTime)
      {
        if (time > visibilityTime * 0.5f)
        {
          pointImage.color = Color.Lerp(Color.white, finalColor, (time - visibilityTime * 0.5f) / (visibilityTime * 0.5f));
        }

        time += Time.deltaTime;

        yield return null;
      }

      pointImage.gameObject.SetActive(false);

      point.visiblityCoroutine = null;
    }

    public void InitBoard(LevelsTable levelsTable, FishesTable fishesTable)
    {
      // One card per level, in level order, under the layout group, each showing that level's
      // target fish.
      animalCards = new AnimalCardUI[levelsTable.levels.Length];
      for (int i = 0; i < levelsTable.levels.Length; i++)
      {
        AnimalCardUI animalCardUI =
          Instantiate(animalCardPrefab, animalBoardHLGrp.transform);

        FishesTable.FishData fishData = fishesTable.GetFishData(levelsTable.levels[i].targetType);
        animalCardUI.Set(fishData);

        animalCardUI.IsUnlocked = levelsTable.levels[i].lockableObject.unlocked;
        // Unlocked implies known, and the |= never clears a known flag.
        animalCardUI.IsKnown |= animalCardUI.IsUnlocked;

        // fishData is declared inside the loop, so each card's handler captures its own fish.
        animalCardUI.onCardTapped += () => OnCardTapped(fishData);

        animalCards[i] = animalCardUI;
      }

      AnimalBoard.Hide();
    }

    private void OnCardTapped(FishesTable.FishData fishData)
    {
      // A tap on a different fish refills and shows the popup; a tap on the fish already shown
      // hides it; a tap on that fish while the popup is hidden shows it again.
      bool isDifferent = !(fishData.type == currAnimalPopup.FishType);

      if (isDifferent)
      {
        currAnimalPopup.Set(fishData);
      }

      if (isDifferent || !currAnimalPopup.IsVisible)
      {
        currAnimalPopup.Show();
        OnCardPanelOpened();
      }
      else
      {
        currAnimalPopup.Hide();
        OnCardPanelClosed();
      }
    }

    private void OnCardPanelOpened()
    {
      if (onCardPanelOpened != null) onCardPanelOpened();
    }

    private void OnCardPanelClosed()
    {
      if (onCardPanelClosed != null) onCardPanelClosed();
    }

    public void SetCurrentTarget(FishesTable.FishType targetType)
    {
      // Kept for UnwrapTargetCard, which unlocks the cards of this type.
      currTargetType = targetType;

      FishesTable.FishData targetData
        = ApplicationController.GetInstance().GetFishesTable().GetFishData(currTargetType);
      currAnimalPopup.Set(targetData);

      for (int i = 0; i < animalCards.Length; i++)
      {
        // Cards of this type become target and known; other cards lose the target flag but stay
        // known if they already were.
        animalCards[i].IsTarget = animalCards[i].FishType == targetType;
        animalCards[i].IsKnown |= animalCards[i].IsTarget;
      }
    }

    public void ShowFishBoard()
    {
      AnimalBoard.Show();

      for (int i = 0; i < animalCards.Length; i++)
      {
        // Invoke calls Show by name after a delay, so cards appear one after another: 0, 0.25, 0.5
        // s with the default delay.
        animalCards[i].Invoke("Show", i * cardTweenDelay);
      }
    }

    public void HideFishBoard()
    {
      for (int i = animalCards.Length - 1; i >= 0; i--)
      {
        // Hides in reverse order: with three cards, card 2 goes at 0.25 s and card 0 at 0.75 s.
        // The board object itself stays shown.
        animalCards[i].Invoke("Hide", (animalCards.Length - i) * cardTweenDelay);
      }
    }

    public void UnwrapTargetCard()
    {
      for (int i = 0; i < animalCards.Length; i++)
      {
        // Every card of the target type plays its unlock animation; the flags are not changed.
        if (animalCards[i].FishType == currTargetType)
        {
          animalCards[i].Unlock();
        }
      }
    }

    public void SetSight(bool isFocusing)
    {
      sightUI.Show();
      // The sight is always shown, and only its focusing animation state changes.
      sightUI.Animator.SetBool("IsFocusing", isFocusing);
    }

    public void TriggerShutter()
    {
      shutterUI.TriggerAnimation("TriggerShutter");
    }

    public Popup GetInfoPanel()
    {
      return infoPanel;
    }

    public Popup GetTutorialPopup()
    {
      return tutorialPopup;
    }

    public Popup GetConfirmPopup()
    {
      return confirmPopup;
    }

    public void SetARTutorialType(MoveCamera.MovementType movementType)
    {
      // Any movement type other than Scanner gets the pan tutorial animations.
      tutorialAnimator.runtimeAnimatorController = movementType == MoveCamera.MovementType.Scanner ? scannerTutorialAnimator : panTutorialAnimator;
    }
  }
}
