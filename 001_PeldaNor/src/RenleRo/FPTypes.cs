/*
 * UI states of the blank sheet and its serializable starting colour settings.
 */
using System;
using UnityEngine;

namespace RenleRo
{
    public enum FPUIState
    {
        None,
        Main,
        ColorPencilSet
    }

    [Serializable]
    public class FPSettings
    {
        public Color StartColor = Color.red;
    }
}
