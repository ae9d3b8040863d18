using System;
using UnityEngine;

/// <summary>
/// A MonoBehaviour that exists once. Instance returns the live one, else the one found in the
/// scene, else creates it: from the Resources prefab that [Prefab] on T names, or on a new
/// GameObject. UnitySingleton&lt;T&gt; and TaltaZo.Singleton&lt;T&gt; derive from it, so every
/// spelling reaches the same instance.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T _Instance;

    readonly bool _Persistent = true;
    bool _SetUp;

    protected Singleton()
    {
    }

    /// <param name="persistent">The instance survives scene loads.</param>
    /// <param name="automatic">Instance creates it when none exists (always so here).</param>
    protected Singleton(bool persistent, bool automatic)
    {
        _Persistent = persistent;
    }

    public static T Instance
    {
        get
        {
            // Unity's == null: a destroyed instance counts as missing and is made again.
            if (_Instance == null)
            {
                _Instance = FindObjectOfType<T>();
                if (_Instance == null)
                {
                    _Instance = Create();
                }

                var singleton = _Instance as Singleton<T>;
                if (singleton != null)
                {
                    singleton.SetUp();
                }
            }
            return _Instance;
        }
    }

    /// <summary>
    /// The same instance, under the name TaltaZo's callers use.
    /// </summary>
    public static T instance
    {
        get { return Instance; }
    }

    /// <summary>
    /// Whether one exists now (made, or placed in a loaded scene); never creates it.
    /// </summary>
    public static bool HasInstance
    {
        get { return _Instance != null || FindObjectOfType<T>() != null; }
    }

    static T Create()
    {
        var prefabAttribute = Attribute.GetCustomAttribute(typeof(T), typeof(PrefabAttribute)) as PrefabAttribute;
        if (prefabAttribute != null)
        {
            var prefab = Resources.Load<GameObject>(prefabAttribute.Name);
            if (prefab != null)
            {
                var go = Instantiate(prefab);
                // A prefab held out of the scene as an inactive template comes out active, as an
                // instance of a prefab asset does.
                if (!go.activeSelf)
                {
                    go.SetActive(true);
                }
                var component = go.GetComponent<T>();
                return component != null ? component : go.AddComponent<T>();
            }
            Debug.LogWarning("Prefab '" + prefabAttribute.Name + "' for " + typeof(T).Name + " not found; creating it on a new GameObject.");
        }
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }

    protected virtual void Awake()
    {
        // A second copy (e.g. the one in a reloaded scene) removes itself.
        if (_Instance != null && !ReferenceEquals(_Instance, this))
        {
            Destroy(gameObject);
            return;
        }
        _Instance = this as T;
        SetUp();
    }

    void SetUp()
    {
        if (_SetUp)
        {
            return;
        }
        _SetUp = true;

        // As in Unity, only a root object can be kept across scene loads.
        if (_Persistent && transform.parent == null)
        {
            DontDestroyOnLoad(gameObject);
        }
        Initialize();
    }

    /// <summary>
    /// Runs once, when the instance is made or first found.
    /// </summary>
    protected virtual void Initialize()
    {
    }
}

/// <summary>
/// The same singleton under its other name: UnitySingleton&lt;T&gt;.Instance and
/// Singleton&lt;T&gt;.Instance are one object.
/// </summary>
public class UnitySingleton<T> : Singleton<T> where T : MonoBehaviour
{
}

/// <summary>
/// Resources path of the prefab a singleton is created from.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class PrefabAttribute : Attribute
{
    public readonly string Name;

    public PrefabAttribute(string name)
    {
        Name = name;
    }
}
