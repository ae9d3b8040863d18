using System.Collections.Generic;
using UnityEngine;

namespace FlyAngry
{
    /// <summary>
    /// One floor of a BuildingTower. It stays solid and kinematic until the tower is hit; then its
    /// bodies move to the activation layer and fall freely. It fades as the camera closes in.
    /// </summary>
    public class TowerFloor : MonoBehaviour
    {
        public List<Rigidbody> _BodyList = new List<Rigidbody>();

        private readonly List<Vector3> _StartPositions = new List<Vector3>();
        private readonly List<Quaternion> _StartRotations = new List<Quaternion>();
        private int _StartLayer;
        private MeshRenderer[] _Renderers;

        void Awake()
        {
            _StartLayer = gameObject.layer;
            for (int i = 0; i < _BodyList.Count; i++)
            {
                _StartPositions.Add(_BodyList[i].transform.localPosition);
                _StartRotations.Add(_BodyList[i].transform.localRotation);
            }
            _Renderers = GetComponentsInChildren<MeshRenderer>();
        }

        public void Activate(int layer)
        {
            gameObject.layer = layer;
            for (int i = 0; i < _BodyList.Count; i++)
            {
                _BodyList[i].gameObject.layer = layer;
                _BodyList[i].isKinematic = false;
                _BodyList[i].useGravity = true;
            }
        }

        public void DeActivate()
        {
            for (int i = 0; i < _BodyList.Count; i++)
            {
                _BodyList[i].isKinematic = true;
                _BodyList[i].useGravity = false;
            }
        }

        /// <summary>
        /// Puts every body back where the prefab had it, for the next use from the pool.
        /// </summary>
        public void Reset()
        {
            gameObject.layer = _StartLayer;
            for (int i = 0; i < _BodyList.Count && i < _StartPositions.Count; i++)
            {
                _BodyList[i].gameObject.layer = _StartLayer;
                _BodyList[i].velocity = Vector3.zero;
                _BodyList[i].transform.localPosition = _StartPositions[i];
                _BodyList[i].transform.localRotation = _StartRotations[i];
            }
            SetTransparent(1, 1);
        }

        /// <summary>
        /// Alpha is the squared distance over its maximum, never under 0.2; 1 or more is opaque.
        /// </summary>
        public void SetTransparent(float sqrDist, float maxDist)
        {
            float alpha = Mathf.Clamp(Mathf.Abs(sqrDist / maxDist), 0.2f, 1f);
            if (_Renderers == null)
            {
                return;
            }
            for (int i = 0; i < _Renderers.Length; i++)
            {
                Color c = _Renderers[i].material.color;
                c.a = alpha;
                _Renderers[i].material.color = c;
            }
        }
    }
}
