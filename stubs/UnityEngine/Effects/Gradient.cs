// Stand-in for UnityEngine.Gradient: colour and alpha keys, evaluated for real.
using System.Linq;

namespace UnityEngine
{
    public enum GradientMode { Blend = 0, Fixed = 1 }

    public partial struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public partial struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [System.Serializable]
    public partial class Gradient
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        [field: SerializeField] public GradientMode mode { get; set; }

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set { m_ColorKeys = (value ?? new GradientColorKey[0]).OrderBy(k => k.time).ToArray(); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set { m_AlphaKeys = (value ?? new GradientAlphaKey[0]).OrderBy(k => k.time).ToArray(); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            Color c = Color.white;
            float a = 1f;
            if (m_ColorKeys.Length > 0)
                c = Sample(m_ColorKeys.Select(k => k.time).ToArray(), time, (i, j, t) => Color.Lerp(m_ColorKeys[i].color, m_ColorKeys[j].color, t));
            if (m_AlphaKeys.Length > 0)
                a = Sample(m_AlphaKeys.Select(k => k.time).ToArray(), time, (i, j, t) => Mathf.Lerp(m_AlphaKeys[i].alpha, m_AlphaKeys[j].alpha, t));
            c.a = a;
            return c;
        }

        T Sample<T>(float[] times, float t, System.Func<int, int, float, T> lerp)
        {
            if (t <= times[0]) return lerp(0, 0, 0f);
            for (int i = 1; i < times.Length; i++)
            {
                if (t <= times[i])
                {
                    if (mode == GradientMode.Fixed) return lerp(i, i, 0f);
                    float span = times[i] - times[i - 1];
                    return lerp(i - 1, i, span > 0f ? (t - times[i - 1]) / span : 1f);
                }
            }
            return lerp(times.Length - 1, times.Length - 1, 0f);
        }
    }
}
