/*
 * Per-scene overrides for the shared ADDrawingManager. On Start it launches a coroutine that
 * copies the freeze, permanence, width and overlap settings onto the manager found through
 * ADStore.
 */
namespace DorraFen
{
    using System.Collections;
    using FluxUnity;
    using UnityEngine;

    public class ADCustomDrawingManagerSettings : MonoBehaviour
    {
        public bool FreezeWhileDrawing;

        public bool IsPermanent;

        public float StartWidth;
        public float EndWidth;
        public float DrawnObjectsTargetZed;
        public ADOverlapHandlingChoices OverlapHanding;

        private void Start()
        {
            StartCoroutine(this.ApplySettings());
        }

        private IEnumerator ApplySettings()
        {
            // Waits one physics step so the copy lands after ADDrawingManager.Start, which resets
            // these same fields to fixed defaults.
            yield return new WaitForFixedUpdate();
            ADDrawingManager drawingManager = FluxBaseMonoBehaviourStore<ADStore>.Instance.DrawingManager;
            // With no manager in the store there is nothing to configure.
            if (drawingManager == null)
            {
                yield break;
            }

            drawingManager.FreezeWhileDrawing = this.FreezeWhileDrawing;
            drawingManager.IsPermanent = this.IsPermanent;
            drawingManager.WidthStart = this.StartWidth;
            drawingManager.WidthEnd = this.EndWidth;
            drawingManager.OverlapHandling = this.OverlapHanding;
        }
    }
}
