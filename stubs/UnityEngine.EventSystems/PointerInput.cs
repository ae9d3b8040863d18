// Stand-in for UnityEngine.EventSystems (the input module): delivers the host's pointer presses, drags and releases to the
// handlers on an object and its parents, as the standalone input module does, and mirrors them in Input's mouse and touch.
using System;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public static class PointerInput
    {
        /// <summary>The object itself or its nearest parent holding an active handler of that kind, as the input module picks it.</summary>
        public static GameObject HandlerOf<T>(GameObject target) where T : class, IEventSystemHandler
        {
            for (var t = target != null ? target.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Any()) return t.gameObject;
            return null;
        }

        static T[] Handlers<T>(GameObject go) where T : class, IEventSystemHandler
        {
            return go.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>().ToArray();
        }

        static void Send<T>(GameObject go, PointerEventData data, Action<T, PointerEventData> call) where T : class, IEventSystemHandler
        {
            if (go == null) return;
            foreach (var h in Handlers<T>(go)) call(h, data);
        }

        /// <summary>The screen point of an object: its canvas position for UI, else the main camera's projection.</summary>
        public static Vector2 ScreenPoint(GameObject target)
        {
            var canvas = target.GetComponentInParent<Canvas>();
            if (target.transform is RectTransform && (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay))
                return target.transform.position;
            var cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera ?? Camera.main : Camera.main;
            return cam != null ? (Vector2)cam.WorldToScreenPoint(target.transform.position) : (Vector2)target.transform.position;
        }

        static PointerEventData Data(GameObject target, Vector2 position)
        {
            return new PointerEventData(EventSystem.current)
            {
                button = PointerEventData.InputButton.Left,
                position = position,
                pressPosition = position,
                pointerCurrentRaycast = Hit(target, position),
            };
        }

        /// <summary>The pointer's hit on the object: a world object's hit point lies at its depth under the screen point, as the physics raycaster finds it.</summary>
        static RaycastResult Hit(GameObject target, Vector2 position)
        {
            var cam = target.transform is RectTransform ? null : Camera.main;
            var world = cam == null ? (Vector3)position : cam.ScreenToWorldPoint(new Vector3(position.x, position.y, cam.WorldToScreenPoint(target.transform.position).z));
            return new RaycastResult { gameObject = target, screenPosition = position, worldPosition = world };
        }

        static void Pointer(Vector2 position, bool held, TouchPhase phase, Vector2 delta)
        {
            Input.mousePosition = position;
            Input.SetMouseButton(0, held);
            Input.SetTouches(new Touch { fingerId = 0, position = position, deltaPosition = delta, deltaTime = Time.deltaTime, phase = phase });
        }

        /// <summary>A press on anything but the selected object clears the selection, as the input module does.</summary>
        static void Deselect(GameObject target, PointerEventData data)
        {
            var system = EventSystem.current;
            if (system != null && system.currentSelectedGameObject != null && HandlerOf<ISelectHandler>(target) != system.currentSelectedGameObject)
                system.SetSelectedGameObject(null, data);
        }

        /// <summary>
        /// The release's events as the EventSystem's Update sends them: in the release frame, after the behaviours' Updates
        /// have seen the release (at once when the host steps no frame).
        /// </summary>
        static void Release(Action send, Action stepFrame)
        {
            bool sent = false;
            Action once = () => { if (!sent) { sent = true; send(); } };
            EngineHost.Schedule(0f, once);
            stepFrame();
            once();
            Input.SetTouches();
        }

        /// <summary>A tap on the object: pointer down, then up and click in the next frame, the host stepping the frames.</summary>
        public static void Tap(GameObject target, Action stepFrame)
        {
            var position = ScreenPoint(target);
            var data = Data(target, position);
            Pointer(position, true, TouchPhase.Began, Vector2.zero);
            Deselect(target, data);
            var down = HandlerOf<IPointerDownHandler>(target);
            var click = HandlerOf<IPointerClickHandler>(target);
            Send<IPointerDownHandler>(down, data, (h, d) => h.OnPointerDown(d));
            stepFrame();
            Pointer(position, false, TouchPhase.Ended, Vector2.zero);
            Release(() =>
            {
                Send<IPointerUpHandler>(down ?? HandlerOf<IPointerUpHandler>(target), data, (h, d) => h.OnPointerUp(d));
                Send<IPointerClickHandler>(click, data, (h, d) => h.OnPointerClick(d));
            }, stepFrame);
        }

        /// <summary>A drag on the object from one screen point to another: down, the drag events over some frames, drop and up.</summary>
        public static void Drag(GameObject target, Vector2 from, Vector2 to, int steps, Action stepFrame)
        {
            Drag(target, new[] { from, to }, steps, stepFrame);
        }

        /// <summary>A drag through the points in order, some frames for each stretch, released at the last.</summary>
        public static void Drag(GameObject target, Vector2[] points, int steps, Action stepFrame)
        {
            Vector2 from = points[0], to = points[points.Length - 1];
            var data = Data(target, from);
            Pointer(from, true, TouchPhase.Began, Vector2.zero);
            Deselect(target, data);
            var down = HandlerOf<IPointerDownHandler>(target);
            var drag = HandlerOf<IDragHandler>(target);
            Send<IPointerDownHandler>(down, data, (h, d) => h.OnPointerDown(d));
            Send<IInitializePotentialDragHandler>(drag, data, (h, d) => h.OnInitializePotentialDrag(d));
            stepFrame();
            Send<IBeginDragHandler>(HandlerOf<IBeginDragHandler>(target), data, (h, d) => h.OnBeginDrag(d));
            var last = from;
            for (int i = 1; i <= steps * (points.Length - 1); i++)
            {
                var point = Vector2.Lerp(points[(i - 1) / steps], points[(i - 1) / steps + 1], (float)((i - 1) % steps + 1) / steps);
                data.delta = point - last;
                data.position = point;
                data.pointerCurrentRaycast = Hit(target, point);
                last = point;
                Pointer(point, true, TouchPhase.Moved, data.delta);
                Send<IDragHandler>(drag, data, (h, d) => h.OnDrag(d));
                stepFrame();
            }
            data.delta = Vector2.zero;
            Pointer(to, false, TouchPhase.Ended, Vector2.zero);
            Release(() =>
            {
                Send<IEndDragHandler>(HandlerOf<IEndDragHandler>(target), data, (h, d) => h.OnEndDrag(d));
                Send<IDropHandler>(HandlerOf<IDropHandler>(target), data, (h, d) => h.OnDrop(d));
                Send<IPointerUpHandler>(down ?? HandlerOf<IPointerUpHandler>(target), data, (h, d) => h.OnPointerUp(d));
            }, stepFrame);
        }
    }
}
