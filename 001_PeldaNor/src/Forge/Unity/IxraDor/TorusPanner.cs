/*
 * Scrolls a RawImage's UV rectangle every frame so its texture pans continuously.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Forge.Unity.IxraDor
{

    public class TorusPanner : MonoBehaviour
    {
        [SerializeField] private RawImage _rawImage;
        [SerializeField] private Vector2 panningDirection = Vector2.right;
        [SerializeField] private Vector2 panningSpeed = Vector2.one;

        private void Start()
        {
            if (_rawImage == null)
                _rawImage = GetComponent<RawImage>();
        }

        private void Update()
        {
            var rect = _rawImage.uvRect;
            // The offset per second is direction times speed on each axis: direction (1,0) with
            // speed (2,2) moves x by 2 UV units per second and leaves y unchanged.
            rect.x += Time.deltaTime * panningDirection.x * panningSpeed.x;
            rect.y += Time.deltaTime * panningDirection.y * panningSpeed.y;
            _rawImage.uvRect = rect;
        }
    }

}
