/*
 * Holds one recorded painting input: its event kind, two points, colour, and rubber and outside
 * flags.
 */
using System;
using UnityEngine;

namespace MeldeRia
{
    [Serializable]
    public class PPRecordedStep
    {
        public PaintEvent Event;
        public Vector3    StartPoint;
        public Vector3    ControlPoint;

        public Color Color;
        public bool  Rubber;
        public bool  Outside;
    }
}
