// Stand-in for UnityEngine.KeyCode: the keys the code asks about, with Unity's values.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Space = 32, Escape = 27, A = 97, O = 111, P = 112, U = 117, RightArrow = 275, LeftArrow = 276
    }
}
