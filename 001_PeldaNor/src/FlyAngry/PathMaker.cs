/*
 * Animates a LineRenderer drawing a list of world points as a flat path. DrawLines destroys old
 * vertices, works out a z extent rounded up to a whole 1000 and restarts the drawing coroutine.
 * That coroutine maps world x by 0.01 and z into y from -5 to 5, then grows each segment frame by
 * frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlyAngry
{
    public class PathMaker : MonoBehaviour
    {
        public GameObject VertexPrefab;
        private List<GameObject> _Vertices;
        private LineRenderer _LineRenderer;
        private Coroutine _DrawRoutine;
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void DrawLines(List<Vector3> pList)
        {

            // pList must hold at least one point.
            if (_LineRenderer == null)
            {
                _LineRenderer = GetComponent<LineRenderer>();
            }
            _LineRenderer.positionCount = 0;
            if (_Vertices != null)
            {
                for (int i = 0; i < _Vertices.Count; i++)
                {
                    Destroy(_Vertices[i]);
                }
                _Vertices.Clear();
            }
            else
                _Vertices = new List<GameObject>();
            // The last z plus 500, rounded up to a multiple of 1000: 1800 gives 2300, which
            // becomes 3000; 1500 gives exactly 2000.
            float maxZ = pList[pList.Count - 1].z + 500;
            maxZ /= 1000;
            int z = (int)maxZ;
            if (maxZ > z)
                z += 1;
            maxZ = z * 1000;

            // A running draw is stopped so that two coroutines do not write the same renderer.
            if (_DrawRoutine != null)
                StopCoroutine(_DrawRoutine);
            _DrawRoutine = StartCoroutine(DrawPath(pList, maxZ));
        }

        public void Reset()
        {
        }

        void OnEnable()
        {
            if (_LineRenderer == null)
            {
                _LineRenderer = GetComponent<LineRenderer>();
            }
            _LineRenderer.positionCount = 0;
        }

        IEnumerator DrawPath(List<Vector3> pList, float maxZ)
        {
            yield return new WaitForSeconds(.5f);

            Vector3 p0, p1;
            p0 = new Vector3(0, 0, -.1f);
            p0.x = pList[0].x * 0.01f;
            // With maxZ 3000, z=-500 maps to -5 and z=2500 maps to 5.
            p0.y = ((pList[0].z + 500) * 10f) / maxZ - 5;

            _LineRenderer.positionCount = 1;
            _LineRenderer.SetPosition(0, p0);
            for (int i = 1; i < pList.Count; i++)
            {

                p0 = _LineRenderer.GetPosition(i - 1);
                p1 = new Vector3
                {
                    z = -.1f
                };
                p1.x = pList[i].x * 0.01f;
                p1.y = ((pList[i].z + 500) * 10f) / maxZ - 5;

                _LineRenderer.positionCount = i + 1;
                float inc = 0;
                float mag = (p0 - p1).magnitude;

                // inc keeps growing while p0 moves toward p1, so p0 reaches p1 exactly once inc is
                // at least 1; one step is drawn per fixed update.
                while (p0 != p1)
                {
                    inc += Time.deltaTime * 1.5f / mag;
                    p0 = Vector3.Lerp(p0, p1, inc);
                    _LineRenderer.SetPosition(i, p0);
                    yield return new WaitForFixedUpdate();
                }
            }
        }
    }
}
