// Stand-in for UnityEngine (engine core): Transform hierarchy with local and world placement computed for real, and RectTransform.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public partial class Transform : Component, IEnumerable
    {
        Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPositionValue;
        Quaternion localRotationValue = Quaternion.identity;
        Vector3 localScaleValue = Vector3.one;

        public bool hasChanged { get; set; }

        internal IEnumerable<Transform> Children() { return children.ToList(); }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        internal void CopyFrom(Transform old)
        {
            localPositionValue = old.localPositionValue; localRotationValue = old.localRotationValue; localScaleValue = old.localScaleValue;
            parentValue = old.parentValue;
            if (parentValue != null) parentValue.children[parentValue.children.IndexOf(old)] = this;
            foreach (var c in old.children) { c.parentValue = this; children.Add(c); }
            old.children.Clear();
        }

        // ---- hierarchy ----
        public Transform parent { get { return parentValue; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (t.parentValue != null) t = t.parentValue; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        /// <summary>
        /// A root transform always reports 0 here and SetSiblingIndex ignores it; in Unity, root
        /// objects have their own order within the scene.
        /// </summary>
        public int GetSiblingIndex() { return parentValue == null ? 0 : parentValue.children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if (parentValue == null) return;
            var list = parentValue.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { if (parentValue != null) SetSiblingIndex(parentValue.children.Count); }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentValue) if (t == p) return true; return false; }
        public void DetachChildren() { foreach (var c in children.ToList()) c.SetParent(null, true); }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentValue) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool wasActive = gameObject != null && gameObject.activeInHierarchy;
            SetParentRaw(p);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(ps.x != 0 ? ws.x / ps.x : ws.x, ps.y != 0 ? ws.y / ps.y : ws.y, ps.z != 0 ? ws.z / ps.z : ws.z);
            }
            if (gameObject == null || gameObject.constructing) return;
            bool nowActive = gameObject.activeInHierarchy;
            if (wasActive != nowActive)
            {
                if (nowActive) EngineHost.OnBecameActive(gameObject); else EngineHost.OnBecameInactive(gameObject);
            }
        }

        internal void SetParentRaw(Transform p)
        {
            if (parentValue != null) parentValue.children.Remove(this);
            parentValue = p;
            if (p != null) p.children.Add(this);
            else if (gameObject != null) gameObject.sceneValue = SceneManagement.SceneManager.sceneForNewObjects;
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                t = part == ".." ? t.parentValue : t.children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string path) { return Find(path); }

        // ---- local placement ----
        public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; hasChanged = true; } }
        public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; hasChanged = true; } }
        public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get { return localRotationValue.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        // ---- world placement ----
        public Vector3 position
        {
            get { return parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue); }
            set { localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue; }
            set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        /// <summary>
        /// Only the scale vectors are multiplied here, so parent rotation has no effect; Unity's
        /// lossy scale reflects rotated, non-uniformly scaled parents.
        /// </summary>
        public Vector3 lossyScale { get { return parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Matrix4x4 localToWorldMatrix { get { var m = Matrix4x4.TRS(localPositionValue, localRotationValue, localScaleValue); return parentValue == null ? m : parentValue.localToWorldMatrix * m; } }
        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localPositionValue + localRotationValue * Vector3.Scale(localScaleValue, p);
            return parentValue == null ? local : parentValue.TransformPoint(local);
        }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = parentValue == null ? p : parentValue.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRotationValue) * (local - localPositionValue);
            return new Vector3(Div(v.x, localScaleValue.x), Div(v.y, localScaleValue.y), Div(v.z, localScaleValue.z));
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        public Vector3 TransformVector(Vector3 v) { return TransformPoint(v) - TransformPoint(Vector3.zero); }
        public Vector3 InverseTransformVector(Vector3 v) { return InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero); }
        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public void Translate(Vector3 t) { Translate(t, Space.Self); }
        public void Translate(Vector3 t, Space relativeTo) { position += relativeTo == Space.World ? t : TransformDirection(t); }
        public void Translate(Vector3 t, Transform relativeTo) { position += relativeTo != null ? relativeTo.TransformDirection(t) : t; }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
        public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotationValue * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
        public void Rotate(float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z), relativeTo); }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            var q = Quaternion.AngleAxis(angle, relativeTo == Space.Self ? TransformDirection(axis) : axis);
            rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) { if (target != null) LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { if (target != null) LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, worldUp);
        }
    }

    public sealed partial class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        Vector2 anchorMinValue = new Vector2(0.5f, 0.5f), anchorMaxValue = new Vector2(0.5f, 0.5f), pivotValue = new Vector2(0.5f, 0.5f);
        Vector2 sizeDeltaValue = new Vector2(100f, 100f);

        internal RectTransform CloneRect()
        {
            return new RectTransform { anchorMinValue = anchorMinValue, anchorMaxValue = anchorMaxValue, pivotValue = pivotValue, sizeDeltaValue = sizeDeltaValue };
        }

        public Vector2 anchorMin { get { return anchorMinValue; } set { anchorMinValue = value; } }
        public Vector2 anchorMax { get { return anchorMaxValue; } set { anchorMaxValue = value; } }
        public Vector2 pivot { get { return pivotValue; } set { pivotValue = value; } }
        public Vector2 sizeDelta { get { return sizeDeltaValue; } set { sizeDeltaValue = value; } }
        public Vector2 anchoredPosition
        {
            // anchoredPosition is read and written as localPosition here, ignoring anchors and the
            // parent's pivot; Unity measures it from the anchor reference point.
            get { var lp = localPosition; return new Vector2(lp.x, lp.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        public Vector3 anchoredPosition3D
        {
            get { return localPosition; }
            set { localPosition = value; }
        }

        Vector2 ParentSize { get { return parent is RectTransform p ? p.rect.size : Vector2.zero; } }
        public Rect rect
        {
            get
            {
                var ps = ParentSize;
                var size = sizeDeltaValue + Vector2.Scale(ps, anchorMaxValue - anchorMinValue);
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDeltaValue, pivotValue); }
            set { var d = value - offsetMin; sizeDeltaValue -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivotValue); }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue); }
            set { var d = value - offsetMax; sizeDeltaValue += d; anchoredPosition += Vector2.Scale(d, pivotValue); }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var ps = ParentSize;
            var s = sizeDeltaValue;
            int i = (int)axis;
            s[i] = size - ps[i] * (anchorMaxValue[i] - anchorMinValue[i]);
            sizeDeltaValue = s;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            var amin = anchorMinValue; var amax = anchorMaxValue;
            amin[axis] = end ? 1f : 0f; amax[axis] = amin[axis];
            anchorMinValue = amin; anchorMaxValue = amax;
            var s = sizeDeltaValue; s[axis] = size; sizeDeltaValue = s;
            var p = anchoredPosition; p[axis] = end ? -inset - size * (1f - pivotValue[axis]) : inset + size * pivotValue[axis];
            anchoredPosition = p;
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
        /// <summary>
        /// Empty here because rect is computed on each read; Unity uses this call to force cached
        /// rect data to update.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }
}
