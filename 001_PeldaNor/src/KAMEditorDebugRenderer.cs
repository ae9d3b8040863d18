/*
 * Shows a debug overlay and wires its exit button to hide the overlay and notify a named scene
 * object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class KAMEditorDebugRenderer : MonoBehaviour
{
	public RectTransform root;
	public EventSystem eventSystem;
	public Button exitButton;

	public void RenderContent(string delegateName, string contentPath, string savePath)
	{
		eventSystem.gameObject.SetActive(true);
		root.gameObject.SetActive(true);

		// Clearing listeners first stops repeated calls from stacking up several exit handlers.
		exitButton.onClick.RemoveAllListeners();
		exitButton.onClick.AddListener(() => {
			root.gameObject.SetActive(false);
			// The target object is looked up by name when the button is clicked, not when
			// rendering.
			GameObject.Find(delegateName).SendMessage("OnKAMClosed");
		});
	}
}
