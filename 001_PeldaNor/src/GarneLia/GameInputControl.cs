/*
 * Turns a horizontal swipe of the first touch into one of two UnityEvents. The x position is
 * recorded when the touch begins and compared with the x when it ends.
 */
using UnityEngine;
using UnityEngine.Events;

namespace GarneLia
{
    public class GameInputControl : MonoBehaviour
    {
        public UnityEvent OnSwipeLeftEvent;
        public UnityEvent OnSwipeRightEvent;

        private float _StartX;

        // Update is called once per frame
        void Update()
        {
            if (Input.touchCount > 0)
            {
                var touch = Input.touches[0];
                if (touch.phase == TouchPhase.Began)
                {
                    _StartX = touch.position.x;
                }
                else if (touch.phase == TouchPhase.Ended)
                {
                    var deltaX = touch.position.x - _StartX;
                    // A move beyond 50 pixels is needed. For example, starting at 300 and ending
                    // at 220 gives −80, a left swipe. A move within ±50 fires nothing.
                    if (deltaX < -50f)
                    {
                        OnSwipeLeftEvent.Invoke();
                    }
                    else if (deltaX > 50f)
                    {
                        OnSwipeRightEvent.Invoke();
                    }
                }
            }
        }
    }
}
