/*
 * Hides objects on request: one method deactivates this component's own GameObject, the other
 * deactivates the assigned Target when it is set.
 */
using UnityEngine;

namespace EmojiMusic.UI
{
    public class EmojiMusic_AnimationHelper : MonoBehaviour
    {
        public GameObject Target;

        public void DeactivateSelf()
        {
            gameObject.SetActive(false);
        }

        public void DeactivateTarget()
        {
            if (Target != null)
            {
                Target.SetActive(false);
            }
        }
    }
}
