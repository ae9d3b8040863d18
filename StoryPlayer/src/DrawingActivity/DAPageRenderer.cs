/*
 * Displays the coloring page as a drawable texture and turns a tap on it into a bucket fill or an
 * erase. Once the store is Ready, either at Start or on DAAssetsLoaded, it builds a
 * DrawableTextureContainer, fits the RawImage to the texture's aspect, computes the
 * screen-to-texture scale and adds a pinch-zoom camera controller. Update arms a fill on a press
 * that lands on the page and fires it on release if no two-finger gesture intervened. The fill
 * uses the store's current color, or white for the rubber, plays a sound and dispatches
 * DABucketFill.
 */
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace StoryPlayer.DrawingActivity
{
	[DefaultExecutionOrder( -300 )]
	public class DAPageRenderer : FluxBaseRenderer
	{
		[SerializeField]
		private RawImage m_Image;

		[SerializeField]
		private RectTransform m_PageContainer;

		[SerializeField]
		private AudioSource m_AudioSource;

		private bool m_Unregistered;

		private float m_ImageScale;

		private DAStore m_Store;

		private DrawableTextureContainer m_ImageContainer;

		private DACameraController m_CameraController;

		/// <summary>
		/// This is the fraction of screen width and height used for a blank canvas when no coloring
		/// page is given.
		/// </summary>
		private const float SCREEN_DRAW_AREA = 0.75f;

		/// <summary>
		/// True while a press that began on the page can still fill on release.
		/// </summary>
		private bool m_StarFill;

		private void Start ()
		{
			m_Store = FluxBaseMonoBehaviourStore<DAStore>.Instance;
			m_Store.RegisterObserver (this);

			if(m_Store.GameState >= MiniGameState.Ready)
				LoadAssets();
		}

		private void LoadAssets()
		{
			Sprite sprite = m_Store.ColoringPage;

			if(sprite == null)
			{
				// For example, a 1920x1080 screen gives a 1440x810 blank texture.
				var src = new Texture2D((int)(Screen.width * SCREEN_DRAW_AREA), (int)(Screen.height * SCREEN_DRAW_AREA), DrawableTextureContainer.GetSystemTextureFormat(), false);
				var rect = new Rect(0, 0, src.width, src.height);
				LoadColoringPage(src, rect);
			}
			else
			{
				LoadColoringPage (sprite);
			}

			m_CameraController = gameObject.AddComponent<DACameraController>();
			m_CameraController.EnableController(Camera.main);
		}

		private void OnDestroy ()
		{
			if (!m_Unregistered) 
			{
				m_Unregistered = true;

				if (m_Store != null)
					m_Store.UnregisterObserver (this);
			}
		}

		public override void Refresh (IFluxEvent refreshEvent)
		{
			if(refreshEvent is DAAssetsLoaded)
			{
				LoadAssets();
			}
		}

		private void LoadColoringPage(Sprite sprite)
		{
			LoadColoringPage(sprite.texture, sprite.rect);
		}

		private void LoadColoringPage(Texture2D src, Rect srcRect)
		{
			m_ImageContainer = new DrawableTextureContainer(src, srcRect, true, false);
			m_Image.texture = m_ImageContainer.GetTexture();

			//aspect
			float origW = m_Image.texture.width;
			float origH = m_Image.texture.height;
			AspectRatioFitter ratioFitter = m_Image.gameObject.GetComponent<AspectRatioFitter>();
			// Width drives height, so the image keeps the texture's aspect ratio.
			ratioFitter.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
			ratioFitter.aspectRatio = origW / origH;

			//buffered screen area
			float wFactor = m_PageContainer.rect.size.x / origW;
			float hFactor = m_PageContainer.rect.size.y / origH;

			// Every branch yields the smaller of the two factors. For example, an 800x600
			// container over a 1600x900 texture gives 0.5 and 0.667, so 0.5. Update divides by
			// this scale to map image points back to texture pixels.
			if (wFactor < 1f && hFactor < 1f)
				m_ImageScale = Mathf.Min(hFactor, wFactor);
			else if (wFactor < 1f)
				m_ImageScale = wFactor;
			else if (hFactor < 1f)
				m_ImageScale = hFactor;
			else
				m_ImageScale = Mathf.Min(hFactor, wFactor);
		}

		private void Update()
		{
			// Leaving play, having no page yet, or pinching cancels any armed fill.
			if(m_Store.GameState != MiniGameState.Playing || m_ImageContainer == null || m_CameraController.Moving)
			{
				m_StarFill = false;
				return;
			}
			
			Vector2 mousePos;
			bool insideImage = RectTransformUtility.ScreenPointToLocalPointInRectangle(m_Image.GetComponent<RectTransform>(), Input.mousePosition, Camera.main, out mousePos);

			// Presses over UI elements are ignored, and any armed fill is kept.
			if (EventSystem.current.IsPointerOverGameObject())
				return;
			
			if (insideImage) 
			{
				// Adding half the texture size moves the origin from the image's center to its
				// corner. For example, with scale 0.5 on a 1600x900 texture, the local point
				// (-100, 50) becomes pixel (600, 550).
				mousePos /= m_ImageScale;
				mousePos.x = mousePos.x + ((float)m_ImageContainer.Width / 2f);
				mousePos.y = mousePos.y + ((float)m_ImageContainer.Height / 2f);

				if (Input.GetMouseButtonDown (0)) 
				{
					// A fill is armed only when the press hits page pixels with no UI object
					// selected.
					if (EventSystem.current.currentSelectedGameObject == null && m_ImageContainer.IsInImageBounds ((int)mousePos.x, (int)mousePos.y)) 
					{
						if (!m_CameraController.Moving)
							m_StarFill = true;
					}
				}

				if (Input.GetMouseButton (0)) 
				{
					if (m_CameraController.Moving) 
					{
						m_StarFill = false;
					}
				}


				if(Input.GetMouseButtonUp(0))
				{
					if (m_StarFill) 
					{
						// The rubber erases by bucket-filling with white.
						Color32 c = FluxBaseMonoBehaviourStore<DAStore>.Instance.SelectedTool == DAStore.Tool.Bucket ? m_Store.CurrentColor : DrawableTextureContainer.White;
						bool didPaint	= m_ImageContainer.UsePaintBucketTool((int)mousePos.x, (int)mousePos.y, c);
						m_Image.texture = m_ImageContainer.GetTexture();



						if (didPaint) 
						{
							//audio
							AudioClip sound = FluxBaseMonoBehaviourStore<DAStore>.Instance.SelectedTool == DAStore.Tool.Bucket ? m_Store.PaintBucketSound : m_Store.EraseSound;
							PlayOneShot (sound);

							FluxDispatcher<SPDispatcher>.Instance.Dispatch (new DABucketFill () { FillColor = c });
						}
					}

					// Every release clears the armed fill, whether or not anything was painted.
					m_StarFill = false;
				}
			}
		}

		/// <summary>
		/// The sound is skipped while the source is already playing, so rapid fills don't stack
		/// sounds.
		/// </summary>
		private void PlayOneShot(AudioClip clip)
		{
			if (m_AudioSource != null && clip != null && !m_AudioSource.isPlaying)
				m_AudioSource.PlayOneShot(clip);
		}

		/// <summary>
		/// Uses the same screen-to-texture mapping as Update, for testing any screen point against
		/// the page pixels.
		/// </summary>
		public bool IsInImageBounds (Vector3 mousePosition)
		{
			Vector2 mousePos;
			bool insideImage = RectTransformUtility.ScreenPointToLocalPointInRectangle(m_Image.GetComponent<RectTransform>(), mousePosition, Camera.main, out mousePos);

			if (insideImage) 
			{
				mousePos /= m_ImageScale;
				mousePos.x = mousePos.x + ((float)m_ImageContainer.Width / 2f);
				mousePos.y = mousePos.y + ((float)m_ImageContainer.Height / 2f);

				return m_ImageContainer.IsInImageBounds((int)mousePos.x, (int)mousePos.y);
			}

			return false;
		}
	}
}
