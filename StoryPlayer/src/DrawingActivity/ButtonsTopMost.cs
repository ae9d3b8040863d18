/*
 * After one frame, walks the elements two levels below the page container and gives
 * TopMostMaterial to the Image of each element that has a trigger detector, a name containing
 * "element" and a valid tap action. If any object on the path to the container is missing, the
 * coroutine ends with no changes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace StoryPlayer.DrawingActivity {
    public class ButtonsTopMost : MonoBehaviour {
        public Material TopMostMaterial;

        IEnumerator Start() {
            // Waits to the end of the frame so objects created earlier in this frame are already
            // in the hierarchy.
            yield return new WaitForEndOfFrame();

            GameObject sceneRoot = GameObject.Find("StoryPlayerSceneRoot");
            if (sceneRoot == null) yield break;

            Transform pageCanvas = sceneRoot.transform.Find("Page canvas");
            if (pageCanvas == null) yield break;

            Transform pageContainer = pageCanvas.Find("Common Page Container");
            if (pageContainer == null) yield break;

            //hack: fix for the page container containing page pages
            for (int i = 0; i < pageContainer.childCount; i++) {
                for (int j = 0; j < pageContainer.GetChild(i).childCount; j++) {
                    Transform elemT = pageContainer.GetChild(i).GetChild(j);

                    if (elemT != null) {
                        GameObject elem = elemT.gameObject;

                        // The name match ignores case, so "StoryElement_3" qualifies.
                        if (elem.GetComponent<StoryTriggerDetector>() != null
                            && elem.name.ToLowerInvariant().Contains("element")) {

                            if (elem.GetComponent<StoryElementRenderer>() != null
                                && elem.GetComponent<StoryElementRenderer>().Element.OnTapAction.IsValid) {
                                if (elem.GetComponent<Image>() != null) {                                                                
                                    elem.GetComponent<Image>().material = TopMostMaterial;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
