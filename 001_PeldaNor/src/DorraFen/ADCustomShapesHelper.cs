/*
 * Registers each custom shape definition set in the Inspector with the store after waiting one
 * fixed-update step. Each definition's reference contour is initialized just before the definition
 * is added.
 */
using FluxUnity;
using System.Collections;
using UnityEngine;

namespace DorraFen {
    public class ADCustomShapesHelper : MonoBehaviour {
        public ADCustomShapeDefinition[] CustomShapes;

        private void Start() {
            StartCoroutine(AddCustomShapes());
        }

        private IEnumerator AddCustomShapes() {
            // Defers registration until after the next fixed update.
            yield return new WaitForFixedUpdate();

            // Initializes any custom shape defined in the Editor
            foreach (var customShape in CustomShapes) {
                customShape.Initialize();
                FluxBaseMonoBehaviourStore<ADStore>.Instance.AddCustomShape(customShape);
            }
        }
    }
}
