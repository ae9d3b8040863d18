/*
 * Declares a serializable UnityEvent subclass whose listeners receive one bool argument.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class MyBoolEvent : UnityEvent<bool>
{

}
