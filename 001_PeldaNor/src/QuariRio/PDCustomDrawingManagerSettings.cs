/*
 * Copies the inspector's start width, end width and overlap handling onto the PDStore drawing
 * manager after the first fixed update.
 */
using System.Collections;
using FluxUnity;
using UnityEngine;

namespace QuariRio
{
    public class PDCustomDrawingManagerSettings : MonoBehaviour
    {
        public float StartWidth, EndWidth, DrawnObjectsTargetZed;
        public PDOverlapHandlingChoices OverlapHanding;

        private void Start()
        {
            StartCoroutine(ApplySettings());
        }

        private IEnumerator ApplySettings()
        {
            // The values are written after one fixed update rather than in Start, replacing
            // whatever the manager held at that point.
            yield return new WaitForFixedUpdate();

            PDDrawingManager manager = FluxBaseMonoBehaviourStore<PDStore>.Instance.DrawingManager;

            manager.WidthStart = StartWidth;
            manager.WidthEnd = EndWidth;
            manager.OverlapHandling = OverlapHanding;
        }
    }
}
