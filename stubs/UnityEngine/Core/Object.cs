// Stand-in for UnityEngine (engine core): Object with Unity's destroyed-is-null, Destroy, Instantiate and Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public partial class Object
    {
        static int nextInstanceId = 1;
        readonly int instanceId = nextInstanceId++;
        string objectName = "";
        internal bool destroyed;
        internal bool destroyPending;

        public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return instanceId; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override int GetHashCode() { return instanceId; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return false;
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        // ---- destruction ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t > 0f) { EngineHost.Schedule(t, () => Destroy(obj)); return; }
            if (obj.destroyPending) return;
            obj.destroyPending = true;
            EngineHost.pendingDestroy.Add(obj);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// allowDestroyingAssets is ignored here, and any live object is destroyed at once; Unity
        /// refuses to destroy an asset unless that argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (!IsNull(obj)) obj.DestroyNow(); }
        internal virtual void DestroyNow() { destroyed = true; }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // For a child object this stub moves its whole root hierarchy; Unity accepts only root
            // objects, or components on them, and otherwise just logs a warning.
            go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.dontDestroyScene);
        }

        // ---- finding ----
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object { return (T)FindObjectsOfType(typeof(T), includeInactive).FirstOrDefault(); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object { return FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type) { return FindObjectsOfType(type, false); }
        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var result = new List<Object>();
            foreach (var go in EngineHost.AllGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (var c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) result.Add(c);
            }
            foreach (var so in EngineHost.scriptableObjects)
                if (!so.destroyed && type.IsInstanceOfType(so)) result.Add(so);
            return result.ToArray();
        }

        // ---- instantiation ----
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Instantiate(original, position, rotation, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return CloneObject(original, parent, false, t => { t.position = position; t.rotation = rotation; });
        }
        public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return CloneObject(original, parent, instantiateInWorldSpace, null); }
        public static Object Instantiate(Object original) { return CloneObject(original, null, false, null); }

        static Object CloneObject(Object original, Transform parent, bool worldStays, Action<Transform> place)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopySerialized(original, copy, null);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) so.Created();
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneTree(srcGo, map, pairs);
            clone.name = srcGo.name + "(Clone)";
            foreach (var pair in pairs) CopySerialized(pair.Key, pair.Value, map);
            clone.transform.SetParentRaw(parent);
            if (parent != null && !worldStays)
            {
                clone.transform.localPosition = srcGo.transform.localPosition;
                clone.transform.localRotation = srcGo.transform.localRotation;
                clone.transform.localScale = srcGo.transform.localScale;
            }
            else if (parent != null)
            {
                clone.transform.position = srcGo.transform.position;
                clone.transform.rotation = srcGo.transform.rotation;
            }
            place?.Invoke(clone.transform);
            clone.MoveToScene(parent != null ? parent.gameObject.scene : SceneManagement.SceneManager.sceneForNewObjects);
            clone.Activate(true);
            return original is GameObject ? clone : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name, true);
            go.tag = src.tag; go.layer = src.layer;
            go.SetActiveSelfRaw(src.activeSelf);
            map[src] = go;
            var st = src.transform;
            if (st is RectTransform srt) go.ReplaceTransform(srt.CloneRect());
            var t = go.transform;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            map[st] = t;
            foreach (var c in src.components.ToList())
            {
                if (c is Transform || c.destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.name = src.name;
                cc.AttachClone(go, c);
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform child in st.Children())
            {
                var cgo = CloneTree(child.gameObject, map, pairs);
                cgo.transform.SetParentRaw(t);
                var ct = cgo.transform;
                ct.localPosition = child.localPosition; ct.localRotation = child.localRotation; ct.localScale = child.localScale;
            }
            return go;
        }

        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType) chain.Add(t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerializedField(f)) yield return f;
        }

        internal static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map != null && map.TryGetValue(o, out var m) ? m : o;
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || v is string || depth > 8) return v;
            if (type.IsArray)
            {
                var arr = (Array)((Array)v).Clone();
                for (int i = 0; i < arr.Length; i++) arr.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                return arr;
            }
            if (v is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            if ((type.IsDefined(typeof(SerializableAttribute), false) || v is Events.UnityEventBase) && !typeof(Delegate).IsAssignableFrom(type) && type.Namespace != "System")
            {
                object clone = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                    ? CloneMethod.Invoke(v, null) : Activator.CreateInstance(type, true);
                foreach (var f in SerializedFields(type)) f.SetValue(clone, CopyValue(f.GetValue(v), map, depth + 1));
                return clone;
            }
            // A field value of any other reference type, such as a class without [Serializable] or
            // a dictionary, is returned as is, so the clone shares that instance with the
            // original. Unity does not serialize such fields, so its clone keeps whatever its own
            // construction set.
            return v;
        }

        static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static void CopySerialized(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
        }
    }
}
