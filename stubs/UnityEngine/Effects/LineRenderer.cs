// Stand-in for UnityEngine.LineRenderer: the line's points, widths and colours kept as state (nothing drawn).
using System;

namespace UnityEngine
{
    public partial class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

        [field: SerializeField] public bool useWorldSpace { get; set; } = true;
        [field: SerializeField] public bool loop { get; set; }
        [field: SerializeField] public Color startColor { get; set; } = Color.white;
        [field: SerializeField] public Color endColor { get; set; } = Color.white;
        [field: SerializeField] public float startWidth { get; set; } = 1f;
        [field: SerializeField] public float endWidth { get; set; } = 1f;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) throw new ArgumentOutOfRangeException("index", "LineRenderer.SetPosition index out of bounds");
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length) throw new ArgumentOutOfRangeException("index", "LineRenderer.GetPosition index out of bounds");
            return m_Positions[index];
        }

        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(positions, m_Positions, n);
        }

        public int GetPositions(Vector3[] positions)
        {
            if (positions == null) return 0;
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, n);
            return n;
        }
    }

    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public partial class Light : Behaviour
    {
        [field: SerializeField] public LightShadows shadows { get; set; }
    }

    public partial class Projector : Behaviour
    {
    }
}
