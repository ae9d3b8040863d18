using UnityEngine;

/// <summary>
/// Singleton scriptable object that extends the default features of the ScriptableObject.
/// The last enabled instance is referenced statically.
/// </summary>
/// <typeparam name="T">The implementing scriptable object type</typeparam>
public abstract class SingletonScriptableObject<T> : ScriptableObject where T : ScriptableObject
{
    /// <summary>
    /// The last OnEnable wins, and this stays null until some instance has been enabled.
    /// </summary>
    private static T _instance;

    /// <summary>
    /// Gets the instance of the singleton scriptable object
    /// </summary>
    public static T Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Registers this object as the static instance when it is enabled.
    /// </summary>
    protected virtual void OnEnable()
    {
        // Overrides must call base.OnEnable or the instance is never registered; a type that is
        // not T registers null.
        _instance = this as T;
    }
}
