// Stand-in for UnityEngine (engine core): GameObject with its components, active state, tags and messages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        Transform transformComponent;
        bool activeSelfValue = true;
        internal bool constructing;
        internal Scene sceneValue;
        string tagValue = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { Activate(false); }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
            Activate(false);
        }
        internal GameObject(string name, bool deferred)
        {
            this.name = name;
            constructing = true;
            transformComponent = new Transform();
            AttachRaw(transformComponent);
            EngineHost.gameObjects.Add(this);
            sceneValue = SceneManager.sceneForNewObjects;
        }

        public Transform transform { get { return transformComponent; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy { get { return !destroyed && activeSelfValue && (transformComponent.parent == null || transformComponent.parent.gameObject.activeInHierarchy); } }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        /// <summary>
        /// Any string is stored, while Unity throws for a tag that is not defined in the tag
        /// manager.
        /// </summary>
        public string tag { get { return tagValue; } set { tagValue = value; } }
        /// <summary>
        /// Any value is kept, while Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public Scene scene { get { return transformComponent.root.gameObject.sceneValue; } }

        internal void SetActiveSelfRaw(bool value) { activeSelfValue = value; }

        internal void AttachRaw(Component c)
        {
            c.gameObjectValue = this;
            components.Add(c);
            if (c is MonoBehaviour mb) EngineHost.behaviours.Add(mb);
        }

        internal void ReplaceTransform(Transform replacement)
        {
            var old = transformComponent;
            replacement.gameObjectValue = this;
            replacement.CopyFrom(old);
            components[components.IndexOf(old)] = replacement;
            transformComponent = replacement;
            old.destroyed = true;
        }

        internal void MoveToScene(Scene s)
        {
            if (transformComponent.parent == null) sceneValue = s;
        }

        // finishes construction of a new tree: runs Awake/OnEnable where the tree is active
        internal void Activate(bool tree)
        {
            if (SceneManager.DeferActivation(this)) return;
            foreach (var go in SelfAndDescendants()) go.constructing = false;
            if (activeInHierarchy) EngineHost.OnBecameActive(this);
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform c in transformComponent.Children())
                foreach (var d in c.gameObject.SelfAndDescendants()) yield return d;
        }

        public void SetActive(bool value)
        {
            if (destroyed || value == activeSelfValue) return;
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            bool nowActive = activeInHierarchy;
            if (constructing || wasActive == nowActive) return;
            if (nowActive) EngineHost.OnBecameActive(this); else EngineHost.OnBecameInactive(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transformComponent;
            if (typeof(RectTransform).IsAssignableFrom(type))
            {
                if (transformComponent is RectTransform existing) return existing;
                ReplaceTransform((Transform)Activator.CreateInstance(type, true));
                return transformComponent;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = (Component)Activator.CreateInstance(type, true);
            c.name = name;
            AttachRaw(c);
            if (!constructing && activeInHierarchy) EngineHost.AwakeAndEnable(c);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (!c.destroyed && c is T t) return t; return default(T); }
        public Component GetComponent(Type type) { foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c; return null; }
        public Component GetComponent(string type) { foreach (var c in components) if (!c.destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }

        /// <summary>With self, the object itself is searched even when inactive (as GetComponentInChildren does in Unity), and its
        /// children by their own active state below it, as a prefab file's are (a template kept in an inactive holder).</summary>
        internal IEnumerable<Component> ComponentsInChildren(bool includeInactive, bool self = false)
        {
            if (!includeInactive && !activeInHierarchy && !self) yield break;
            foreach (var c in components) if (!c.destroyed) yield return c;
            foreach (Transform child in transformComponent.Children())
                foreach (var c in child.gameObject.ComponentsInChildren(includeInactive, self && child.gameObject.activeSelf)) yield return c;
        }
        internal IEnumerable<Component> ComponentsInParent(bool includeInactive)
        {
            for (var t = transformComponent; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.components) if (!c.destroyed) yield return c;
        }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return ComponentsInChildren(includeInactive, true).OfType<T>().FirstOrDefault(); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return ComponentsInChildren(includeInactive, true).FirstOrDefault(type.IsInstanceOfType); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return ComponentsInChildren(includeInactive).OfType<T>().ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>()); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return ComponentsInChildren(includeInactive).Where(type.IsInstanceOfType).ToArray(); }
        public T GetComponentInParent<T>() { return ComponentsInParent(false).OfType<T>().FirstOrDefault(); }
        public T GetComponentInParent<T>(bool includeInactive) { return ComponentsInParent(includeInactive).OfType<T>().FirstOrDefault(); }
        public Component GetComponentInParent(Type type) { return ComponentsInParent(false).FirstOrDefault(type.IsInstanceOfType); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return ComponentsInParent(includeInactive).OfType<T>().ToArray(); }

        // ---- tags and finding ----
        public bool CompareTag(string tag) { return tagValue == tag; }
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var root in EngineHost.AllGameObjects().Where(g => g.transform.parent == null && g.activeInHierarchy && g.name == parts[0]))
                {
                    var t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return EngineHost.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        /// <summary>
        /// A tag that is not defined gives null here, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { return EngineHost.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return EngineHost.AllGameObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray(); }

        /// <summary>
        /// This gives a bare object with only a Transform, while Unity adds a mesh, a renderer and
        /// a collider for the shape.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type) { return new GameObject(type.ToString()); }

        // ---- messages ----
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            // Receivers are called even when this object is inactive, while Unity sends no
            // messages to inactive objects.
            foreach (var c in components.ToList())
                if (c is MonoBehaviour mb && !c.destroyed) received |= EngineHost.SendTo(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored, so no error is logged when nothing receives the
            // message, unlike Unity with RequireReceiver.
            for (var t = transformComponent; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }
        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            // Here too the options argument is ignored, so RequireReceiver never logs an error.
            foreach (var go in SelfAndDescendants().ToList())
                if (go.activeInHierarchy) go.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transformComponent.Children().ToList()) child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (var c in components.ToList()) EngineHost.DestroyComponent(c, wasActive);
            transformComponent.SetParentRaw(null);
            destroyed = true;
            EngineHost.gameObjects.Remove(this);
        }
    }
}
