/*
 * Represents one planet item as a 3D pin on the globe plus a 2D badge button on the scene canvas.
 * SetInfo creates the badge, shows the unanswered count and loads the thumbnail. It also wires a
 * click that dispatches PLANET_OPEN_DETAIL. Every Update projects the pin's Head into canvas
 * coordinates and sizes the badge by how directly the pin faces world back, so badges on the far
 * side shrink to nothing. Invalidate refreshes the count after answers change.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaNor
{
	public class PlanetPin : MonoBehaviour
	{
	private const float MAX_IMAGE_SIZE = 2f;
	private const float MIN_IMAGE_SIZE = 0.1f;
	public Transform Head;
	public Texture2D Texture;
	public GameObject PinControl;
	public Font NumberFont;
	private RectTransform m_CanvasRect;
	private Canvas m_SceneCanvas;
	private RawImage m_Image;
	private RectTransform m_ImageRect;
	private Vector2 m_ImageSize;
	private PlanetItem m_PlanetItem;
	private Text m_BackText;

	public void SetInfo(PlanetItem pi, Canvas sceneCanvas)
	{
		m_SceneCanvas = sceneCanvas;
		// With no canvas the pin disables itself, so Update, which needs the canvas rect, never
		// runs.
		if (m_SceneCanvas == null)
		{
			this.LogError("SceneCanvas is null");
			gameObject.SetActive(false);
			return;
		}
		m_CanvasRect = m_SceneCanvas.GetComponent<RectTransform> ();
		m_PlanetItem = pi;
		GameObject pinControlInstance =  GameObject.Instantiate(this.PinControl) as GameObject;
		this.m_Image = pinControlInstance.GetComponent< RawImage >();
		// The count text sits two levels under the control's root.
		this.m_BackText = pinControlInstance.transform.GetChild (0).GetChild (0).GetComponent<Text> ();
		this.m_BackText.font = this.NumberFont;
		this.m_BackText.text = pi.UnAnsweredItems.Count.ToString ();
		this.m_Image.rectTransform.sizeDelta = new Vector2(1f, 1f); 
		this.m_Image.texture = this.Texture;
		var button = pinControlInstance.AddComponent< Button >();
		button.targetGraphic = this.m_Image;
		button.onClick.AddListener(() => { this.ClickMeNows(); } );
		pinControlInstance.transform.SetParent (m_SceneCanvas.transform, false);
		this.m_ImageRect = pinControlInstance.GetComponent< RectTransform >();
		// The size stays zero until the first Update computes it.
		this.m_ImageSize = Vector2.zero;
		this.m_ImageRect.localScale = new Vector3(60f, 60f, 0);
		ImageHelper.LoadIntoRawImage(m_Image, pi.thumbnail);
	}

	private void ThumbCallback(ulong id, object resource)
	{
		this.m_Image.texture = (Texture2D) resource;
	}

	private void Update()
	{
		// The pin's downward axis is compared with world back to measure how far the pin faces
		// away.
		var up = this.transform.up * (-1);
		float angle = Vector3.Angle(up, Vector3.back);
		float size = 0f;
		float fontSize = 1f;
		// Past 75 degrees the size is 0, which hides the badge. For example, 0 degrees gives size
		// 2 and font 40; 40 degrees gives size 1.4 and font 30.
		if (angle < 75f)
		{
			size = 2f - angle * 0.015f;
			fontSize = 40f - angle * 0.25f;
		}
		this.m_BackText.fontSize = (int) fontSize;
		this.m_ImageSize.x = this.m_ImageSize.y = size;
		this.m_ImageRect.sizeDelta = m_ImageSize;
		Vector2 position = Camera.main.WorldToViewportPoint ( Head.position);
		// Viewport 0..1 is mapped onto a centre-anchored canvas. For a canvas 1000 wide, x = 0.75
		// becomes 250, and 0.5 becomes 0.
		var canvasPosition = new Vector2(position.x * m_CanvasRect.sizeDelta.x - m_CanvasRect.sizeDelta.x * 0.5f,position.y * m_CanvasRect.sizeDelta.y - m_CanvasRect.sizeDelta.y * 0.5f);
		this.m_ImageRect.anchoredPosition = canvasPosition;

		float parentScale =  this.transform.parent.localScale.x;
		float scaleRatio = 7.3f;
		// The badge scale follows the parent's x scale times a fixed ratio, so zooming the globe
		// grows the badges.
		float finalScale = parentScale * scaleRatio;
		this.m_ImageRect.localScale = new Vector3(finalScale, finalScale, finalScale);
	}

	public void Invalidate()
	{
		// Does nothing until SetInfo has bound an item.
		if (m_PlanetItem == null)
		{
			return;
		}
		m_BackText.text = m_PlanetItem.UnAnsweredItems.Count.ToString ();
	}

	public void ClickMeNows()
	{
		Flux.FluxDispatcher.Instance.Dispatch(new Flux.FluxAction(Flux.FluxActionType.PLANET_OPEN_DETAIL, m_PlanetItem));
	}
	}
}
