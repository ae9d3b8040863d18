/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using PeldaNor;
using FluxUnity;
using DG.Tweening;
using Object = UnityEngine.Object;

namespace PeldaNor
{
    public class NotificationBadgeReset : MonoBehaviour
    {
    }
}
