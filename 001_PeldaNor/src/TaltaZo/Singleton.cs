namespace TaltaZo
{
    /// <summary>
    /// TaltaZo's name for the app's singleton: X.instance and Singleton&lt;X&gt;.instance reach the
    /// same object as the global Singleton&lt;X&gt;.
    /// </summary>
    public class Singleton<T> : global::Singleton<T> where T : UnityEngine.MonoBehaviour
    {
    }
}
