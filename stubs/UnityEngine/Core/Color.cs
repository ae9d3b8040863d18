// Stand-in for UnityEngine (engine core): Color, Color32, Rect and Bounds computed for real.
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct Color : IEquatable<Color>
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public static Color red { get { return new Color(1, 0, 0, 1); } }
        public static Color green { get { return new Color(0, 1, 0, 1); } }
        public static Color blue { get { return new Color(0, 0, 1, 1); } }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
        public static Color black { get { return new Color(0, 0, 0, 1); } }
        public static Color yellow { get { return new Color(1, 0.921568632f, 0.0156862754f, 1); } }
        public static Color cyan { get { return new Color(0, 1, 1, 1); } }
        public static Color magenta { get { return new Color(1, 0, 1, 1); } }
        public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1); } }
        public static Color grey { get { return gray; } }
        public static Color clear { get { return new Color(0, 0, 0, 0); } }
        public float this[int i]
        {
            get { switch (i) { case 0: return r; case 1: return g; case 2: return b; case 3: return a; default: throw new IndexOutOfRangeException(); } }
            set { switch (i) { case 0: r = value; break; case 1: g = value; break; case 2: b = value; break; case 3: a = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        public float grayscale { get { return 0.299f * r + 0.587f * g + 0.114f * b; } }
        public float maxColorComponent { get { return Math.Max(r, Math.Max(g, b)); } }
        public Color linear { get { return new Color(Mathf.GammaToLinearSpace(r), Mathf.GammaToLinearSpace(g), Mathf.GammaToLinearSpace(b), a); } }
        public Color gamma { get { return new Color(Mathf.LinearToGammaSpace(r), Mathf.LinearToGammaSpace(g), Mathf.LinearToGammaSpace(b), a); } }
        public static Color Lerp(Color x, Color y, float t) { t = Mathf.Clamp01(t); return LerpUnclamped(x, y, t); }
        public static Color LerpUnclamped(Color x, Color y, float t) { return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t); }
        public static Color operator +(Color x, Color y) { return new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a); }
        public static Color operator -(Color x, Color y) { return new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a); }
        public static Color operator *(Color x, Color y) { return new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a); }
        public static Color operator *(Color x, float f) { return new Color(x.r * f, x.g * f, x.b * f, x.a * f); }
        public static Color operator *(float f, Color x) { return x * f; }
        public static Color operator /(Color x, float f) { return new Color(x.r / f, x.g / f, x.b / f, x.a / f); }
        public static bool operator ==(Color x, Color y) { return (Vector4)x == (Vector4)y; }
        public static bool operator !=(Color x, Color y) { return !(x == y); }
        public static implicit operator Vector4(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
        public static implicit operator Color(Vector4 v) { return new Color(v.x, v.y, v.z, v.w); }
        public static Color HSVToRGB(float h, float s, float v) { return HSVToRGB(h, s, v, true); }
        /// <summary>
        /// The hdr flag is ignored here, so no channel is ever clamped. Unity clamps r, g and b to
        /// 0..1 when hdr is false. For example, HSVToRGB(0, 1, 2, false) gives (1, 0, 0) in Unity
        /// but (2, 0, 0) here.
        /// </summary>
        public static Color HSVToRGB(float h, float s, float v, bool hdr)
        {
            if (s == 0f) return new Color(v, v, v, 1f);
            h = Mathf.Repeat(h, 1f) * 6f;
            int i = (int)Math.Floor(h); float f = h - i;
            float p = v * (1f - s), q = v * (1f - s * f), t = v * (1f - s * (1f - f));
            switch (i % 6)
            {
                case 0: return new Color(v, t, p);
                case 1: return new Color(q, v, p);
                case 2: return new Color(p, v, t);
                case 3: return new Color(p, q, v);
                case 4: return new Color(t, p, v);
                default: return new Color(v, p, q);
            }
        }
        public static void RGBToHSV(Color c, out float h, out float s, out float v)
        {
            float max = Math.Max(c.r, Math.Max(c.g, c.b)), min = Math.Min(c.r, Math.Min(c.g, c.b)), d = max - min;
            v = max; s = max > 0f ? d / max : 0f;
            if (d == 0f) { h = 0f; return; }
            if (max == c.r) h = ((c.g - c.b) / d) % 6f;
            else if (max == c.g) h = (c.b - c.r) / d + 2f;
            else h = (c.r - c.g) / d + 4f;
            h /= 6f; if (h < 0f) h += 1f;
        }
        public bool Equals(Color o) { return r == o.r && g == o.g && b == o.b && a == o.a; }
        public override bool Equals(object o) { return o is Color c && Equals(c); }
        public override int GetHashCode() { return ((Vector4)this).GetHashCode(); }
        public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
    }

    [Serializable]
    public partial struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        static byte ToByte(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }
        public static implicit operator Color32(Color c) { return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a)); }
        public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
        /// <summary>
        /// Converts both ends to Color, lerps there and rounds back, where Unity lerps each byte
        /// and truncates. Lerping 0 to 255 at t = 0.5 gives 127.5 per channel, which Math.Round
        /// turns into 128 here while Unity's cast gives 127.
        /// </summary>
        public static Color32 Lerp(Color32 x, Color32 y, float t) { return Color.Lerp(x, y, t); }
        public byte this[int i]
        {
            get { switch (i) { case 0: return r; case 1: return g; case 2: return b; case 3: return a; default: throw new IndexOutOfRangeException(); } }
            set { switch (i) { case 0: r = value; break; case 1: g = value; break; case 2: b = value; break; case 3: a = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        public override string ToString() { return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a); }
    }

    [Serializable]
    public partial struct Rect : IEquatable<Rect>
    {
        float xv, yv, wv, hv;
        public Rect(float x, float y, float width, float height) { xv = x; yv = y; wv = width; hv = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
        public Rect(Rect source) : this(source.x, source.y, source.width, source.height) { }
        public static Rect zero { get { return new Rect(0, 0, 0, 0); } }
        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) { return new Rect(xmin, ymin, xmax - xmin, ymax - ymin); }
        public float x { get { return xv; } set { xv = value; } }
        public float y { get { return yv; } set { yv = value; } }
        public float width { get { return wv; } set { wv = value; } }
        public float height { get { return hv; } set { hv = value; } }
        public Vector2 position { get { return new Vector2(xv, yv); } set { xv = value.x; yv = value.y; } }
        public Vector2 size { get { return new Vector2(wv, hv); } set { wv = value.x; hv = value.y; } }
        public Vector2 center { get { return new Vector2(xv + wv / 2f, yv + hv / 2f); } set { xv = value.x - wv / 2f; yv = value.y - hv / 2f; } }
        public Vector2 min { get { return new Vector2(xMin, yMin); } set { xMin = value.x; yMin = value.y; } }
        public Vector2 max { get { return new Vector2(xMax, yMax); } set { xMax = value.x; yMax = value.y; } }
        public float xMin { get { return xv; } set { float m = xMax; xv = value; wv = m - value; } }
        public float yMin { get { return yv; } set { float m = yMax; yv = value; hv = m - value; } }
        public float xMax { get { return xv + wv; } set { wv = value - xv; } }
        public float yMax { get { return yv + hv; } set { hv = value - yv; } }
        public bool Contains(Vector2 p) { return p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax; }
        public bool Contains(Vector3 p) { return Contains((Vector2)p); }
        /// <summary>
        /// allowInverse is ignored, so a rect with negative width or height contains no point here.
        /// Unity, when allowInverse is true, swaps min and max before testing.
        /// </summary>
        public bool Contains(Vector3 p, bool allowInverse) { return Contains((Vector2)p); }
        public bool Overlaps(Rect o) { return o.xMax > xMin && o.xMin < xMax && o.yMax > yMin && o.yMin < yMax; }
        /// <summary>
        /// allowInverse is ignored, so rects with negative sizes are never reordered, as Unity does
        /// when the flag is true.
        /// </summary>
        public bool Overlaps(Rect o, bool allowInverse) { return Overlaps(o); }
        public static Vector2 NormalizedToPoint(Rect r, Vector2 n) { return new Vector2(Mathf.Lerp(r.x, r.xMax, n.x), Mathf.Lerp(r.y, r.yMax, n.y)); }
        public static Vector2 PointToNormalized(Rect r, Vector2 p) { return new Vector2(Mathf.InverseLerp(r.x, r.xMax, p.x), Mathf.InverseLerp(r.y, r.yMax, p.y)); }
        public void Set(float x, float y, float width, float height) { xv = x; yv = y; wv = width; hv = height; }
        public static bool operator ==(Rect a, Rect b) { return a.Equals(b); }
        public static bool operator !=(Rect a, Rect b) { return !a.Equals(b); }
        public bool Equals(Rect o) { return xv == o.xv && yv == o.yv && wv == o.wv && hv == o.hv; }
        public override bool Equals(object o) { return o is Rect r && Equals(r); }
        public override int GetHashCode() { return xv.GetHashCode() ^ (wv.GetHashCode() << 2) ^ (yv.GetHashCode() >> 2) ^ (hv.GetHashCode() >> 1); }
        public override string ToString() { return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", xv, yv, wv, hv); }
    }

    [Serializable]
    public partial struct Bounds : IEquatable<Bounds>
    {
        Vector3 centerValue, extentsValue;
        public Bounds(Vector3 center, Vector3 size) { centerValue = center; extentsValue = size * 0.5f; }
        public Vector3 center { get { return centerValue; } set { centerValue = value; } }
        public Vector3 size { get { return extentsValue * 2f; } set { extentsValue = value * 0.5f; } }
        public Vector3 extents { get { return extentsValue; } set { extentsValue = value; } }
        public Vector3 min { get { return centerValue - extentsValue; } set { SetMinMax(value, max); } }
        public Vector3 max { get { return centerValue + extentsValue; } set { SetMinMax(min, value); } }
        public void SetMinMax(Vector3 mn, Vector3 mx) { extentsValue = (mx - mn) * 0.5f; centerValue = mn + extentsValue; }
        public void Encapsulate(Vector3 p) { SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p)); }
        public void Encapsulate(Bounds b) { Encapsulate(b.center - b.extents); Encapsulate(b.center + b.extents); }
        public void Expand(float amount) { extentsValue += new Vector3(amount, amount, amount) * 0.5f; }
        public void Expand(Vector3 amount) { extentsValue += amount * 0.5f; }
        public bool Contains(Vector3 p) { var a = min; var b = max; return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z; }
        public bool Intersects(Bounds o) { var a = min; var b = max; var c = o.min; var d = o.max; return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z; }
        public Vector3 ClosestPoint(Vector3 p) { return Vector3.Max(min, Vector3.Min(max, p)); }
        public float SqrDistance(Vector3 p) { return (ClosestPoint(p) - p).sqrMagnitude; }
        public static bool operator ==(Bounds a, Bounds b) { return a.center == b.center && a.extents == b.extents; }
        public static bool operator !=(Bounds a, Bounds b) { return !(a == b); }
        public bool Equals(Bounds o) { return centerValue.Equals(o.centerValue) && extentsValue.Equals(o.extentsValue); }
        public override bool Equals(object o) { return o is Bounds b && Equals(b); }
        public override int GetHashCode() { return centerValue.GetHashCode() ^ (extentsValue.GetHashCode() << 2); }
        public override string ToString() { return "Center: " + centerValue + ", Extents: " + extentsValue; }
    }
}
