/*
 * Resizes a BoxCollider2D to its object's RectTransform once, at the end of the first frame.
 * Objects missing either component are left unchanged.
 */
using UnityEngine;
using System.Collections;

namespace QuariRio
{
    public class PDBoxColliderScaler : MonoBehaviour
    {
        private void Start()
        {
            StartCoroutine(Scale());
        }

        private IEnumerator Scale()
        {
            yield return new WaitForEndOfFrame();

            RectTransform rect = GetComponent<RectTransform>();

            BoxCollider2D col = GetComponent<BoxCollider2D>();

            if (rect == null || col == null)
                yield break;

            // For example, a 200 by 80 rect gives a collider 200 wide and 80 high.
            col.size = new Vector2(rect.rect.width, rect.rect.height);
        }
    }
}
