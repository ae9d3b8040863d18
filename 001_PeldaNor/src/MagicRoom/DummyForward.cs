/*
 * Placeholder that wires an exit button and a magic-drawing button in Start to handlers that only
 * write a log line.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MagicRoom
{
    public class DummyForward : MonoBehaviour
    {
        public Button button_Exit, button_MagicDrawing;

        public void GoToMagicDrawing()
        {
            Debug.Log("Go To Magic Drawing");
        }

        public void ExitRoom()
        {
            Debug.Log("Exiting Room");
        }

        void Start()
        {
            // Listeners are added in Start, so clicks before Start do nothing.
            button_Exit.onClick.AddListener(() => ExitRoom());
            button_MagicDrawing.onClick.AddListener(() => GoToMagicDrawing());
        }
    }
}
