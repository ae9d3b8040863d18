using UnityEngine;

namespace TaltaZo
{
    /// <summary>
    /// Pointer gestures of the current frame, read from the mouse/first touch: a click (pressed
    /// and released without dragging), a horizontal drag in progress, and the pointer position.
    /// The state is brought up to date on the first read of each frame.
    /// </summary>
    public static class InputManager
    {
        /// <summary>
        /// Pixels the pointer must move from where it was pressed before a press counts as a drag.
        /// </summary>
        public static float DragThreshold = 10f;

        static int _Frame = -1;
        static bool _Click;
        static bool _Dragging;
        static bool _DragHorizontal;
        static Vector3 _PressPosition;

        public static bool click
        {
            get { Refresh(); return _Click; }
        }

        public static bool dragHorizontal
        {
            get { Refresh(); return _DragHorizontal; }
        }

        public static Vector3 position
        {
            get { return Input.mousePosition; }
        }

        static void Refresh()
        {
            if (_Frame == Time.frameCount)
            {
                return;
            }
            _Frame = Time.frameCount;
            _Click = false;

            if (Input.GetMouseButtonDown(0))
            {
                _PressPosition = Input.mousePosition;
                _Dragging = false;
                _DragHorizontal = false;
            }

            if (Input.GetMouseButton(0))
            {
                Vector3 delta = Input.mousePosition - _PressPosition;
                if (!_Dragging && delta.magnitude > DragThreshold)
                {
                    _Dragging = true;
                }
                _DragHorizontal = _Dragging && Mathf.Abs(delta.x) >= Mathf.Abs(delta.y);
            }

            if (Input.GetMouseButtonUp(0))
            {
                _Click = !_Dragging;
                _Dragging = false;
                _DragHorizontal = false;
            }
        }
    }
}
