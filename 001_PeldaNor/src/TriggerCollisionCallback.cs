using UnityEngine;
using UnityEngine.Events;
using System;

/// <summary>
/// Use this class to catch OnCollisionEnter and OnTriggerEnter events.
/// </summary>
public class TriggerCollisionCallback : MonoBehaviour
{

    /// <summary>
    /// custom UnityEvent to process OnTriggerEvents.
    /// </summary>
    [Serializable]
    public class TriggerEvent : UnityEvent<Collider>
    {
    }

    /// <summary>
    /// custom UnityEvent to process OnCollisionEvents.
    /// </summary>
    [Serializable]
    public class CollisionEvent : UnityEvent<Collision>
    {
    }

    /// <summary>
    /// custom UnityEvent callback to attach to.
    /// </summary>
    public TriggerEvent TriggerEnterCallback;

    /// <summary>
    /// custom UnityEvent callback to attach to.
    /// </summary>
    public TriggerEvent TriggerStayCallback;

    /// <summary>
    /// custom UnityEvent callback to attach to.
    /// </summary>
    public CollisionEvent CollisionCallback;

    /// <summary>
    /// OnCollisionEnter callback.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        // Only entry contacts are forwarded, not stay or exit collisions; nothing happens when no
        // event is assigned.
        if (CollisionCallback != null)
        {
            CollisionCallback.Invoke(collision);
        }
    }

    /// <summary>
    /// OnTriggerEnter callback.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        // Called once per collider entering this trigger; Unity needs a Rigidbody on one of the
        // two objects.
        if (TriggerEnterCallback != null)
        {
            TriggerEnterCallback.Invoke(other);
        }
    }

    /// <summary>
    /// OnTriggerStay callback.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        // Runs on every physics step while the other collider overlaps, so listeners here should
        // be cheap.
        if (TriggerStayCallback != null)
        {
            TriggerStayCallback.Invoke(other);
        }
    }
}
