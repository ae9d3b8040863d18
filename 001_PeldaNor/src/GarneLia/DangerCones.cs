/*
 * Records each child cone's local position and rotation in Start and restores them when the actor
 * is recycled, so knocked-over cones return to their original layout. The restore is skipped if
 * Start has not run or the number of children has changed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarneLia
{
    public class DangerCones : GameActor
    {
        private class ConePosition
        {
            public Vector3 Position;
            public Quaternion Rotation;
        }

        private List<ConePosition> _StartData;

        void Start()
        {        
            _StartData = new List<ConePosition>();
            for (int i = 0; i < transform.childCount; i++)
            {
                var pos = new ConePosition();
                var child = transform.GetChild(i).transform;
                pos.Position = child.localPosition;
                pos.Rotation = child.localRotation;
                _StartData.Add(pos);
            }
        }

        public override void OnRecycled()
        {
            base.OnRecycled();
            if (_StartData != null && _StartData.Count == transform.childCount)
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    var pos = _StartData[i];
                    var child = transform.GetChild(i).transform;
                    child.localPosition = pos.Position;
                    child.localRotation = pos.Rotation;
                }
            }
        }
    }
}
