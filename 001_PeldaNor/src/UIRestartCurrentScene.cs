using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Restarts the current scene as soon as the button is pressed.
/// </summary>
public class UIRestartCurrentScene : MonoBehaviour {

    public void UI_RestartScenePressed() {
        Debug.Log("Restarting current scene!");
        // Reloads by build index, so the active scene must be listed in the build settings.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
