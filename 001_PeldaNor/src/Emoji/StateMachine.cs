/*
 * Non-generic, serializable UnityEvent subclasses taking a string or an object argument, so that
 * Unity can serialize them and show them in the Inspector.
 */
using UnityEngine;

namespace Emoji {
    [System.Serializable]
    public class UnityEventString : UnityEngine.Events.UnityEvent<string> {
    }
    [System.Serializable]
    public class UnityEventObject : UnityEngine.Events.UnityEvent<object> {

    }
}
