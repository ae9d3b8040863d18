/*
 * A serializable `UnityEvent` with a `LevelParameters` argument, so it can be wired in the
 * Inspector.
 */
using UnityEngine.Events;

namespace FlyAngry
{
    [System.Serializable]
    public class MapPinClickEvent : UnityEvent<LevelParameters> { }
}
