/*
 * Click handler that closes external content through ContentManager. The first click acts and
 * every later click on the same component is ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeldaNor
{
    public class ReturnToPreviousSceneButton : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Guards against repeated clicks calling CloseExternalContent again; Start sets it false
        /// once.
        /// </summary>
        bool m_WasBackButtonPressed;

        void Start()
        {
            m_WasBackButtonPressed = false;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!m_WasBackButtonPressed)
            {
                m_WasBackButtonPressed = true;
                ContentManager.CloseExternalContent();
            }
        }
    }
}
