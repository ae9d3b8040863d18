/*
 * One serializable paint input: the pointer event, its points, the color and the rubber and
 * outside flags.
 */
using UnityEngine;

namespace PriteVik
{
    [System.Serializable]
    public class MPRecordedStep
    {
        public PaintEvent Event;

        public Vector3 StartPoint;
        public Vector3 ControlPoint;

        public Color Color;
        public bool Rubber;
        public bool Outside;
    }
}
