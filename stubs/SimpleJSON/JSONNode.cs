// Stand-in for SimpleJSON: a JSON node tree read through indexers and As* accessors; parsing handed on to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static partial class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }

    public abstract partial class JSONNode : IEnumerable<JSONNode>
    {
        /// <summary>
        /// A non-container node gives a lazy node here, while SimpleJSON's base indexers give null.
        /// In this stub all the indexers are read-only, whereas SimpleJSON's have setters, and
        /// there, assigning through a missing key builds the node.
        /// </summary>
        public virtual JSONNode this[string aKey] { get { return new JSONLazyCreator(); } }
        public virtual JSONNode this[int aIndex] { get { return new JSONLazyCreator(); } }
        public virtual string Value { get { return ""; } }
        public virtual int Count { get { return 0; } }
        public virtual IEnumerable<JSONNode> Children { get { yield break; } }

        internal virtual void Add(string aKey, JSONNode aItem) { }
        internal void Add(JSONNode aItem) { Add(null, aItem); }

        public virtual double AsDouble
        {
            get
            {
                double v;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0.0;
            }
        }
        public virtual int AsInt { get { return (int)AsDouble; } }
        public virtual bool AsBool
        {
            get
            {
                bool v;
                if (bool.TryParse(Value, out v)) return v;
                return !string.IsNullOrEmpty(Value);
            }
        }
        public virtual JSONArray AsArray { get { return this as JSONArray; } }

        internal abstract void WriteTo(StringBuilder sb);

        public override string ToString()
        {
            var sb = new StringBuilder();
            WriteTo(sb);
            return sb.ToString();
        }

        public IEnumerator<JSONNode> GetEnumerator() { return Children.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }

        // A missing key (lazy node) and a JSON null compare equal to null, as SimpleJSON's callers test.
        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            bool aNull = ReferenceEquals(a, null) || a is JSONNull || a is JSONLazyCreator;
            bool bNull = ReferenceEquals(b, null) || b is JSONNull || b is JSONLazyCreator;
            if (aNull && bNull) return true;
            return !aNull && a.Equals(b);
        }
        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object obj) { return ReferenceEquals(this, obj); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON)) return null;
            JToken token;
            using (var reader = new JsonTextReader(new System.IO.StringReader(aJSON ?? "")))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                token = JToken.ReadFrom(reader);
            }
            return FromToken(token);
        }

        private static JSONNode FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var obj = new JSONObject();
                    foreach (var p in ((JObject)token).Properties()) obj.Add(p.Name, FromToken(p.Value));
                    return obj;
                case JTokenType.Array:
                    var arr = new JSONArray();
                    foreach (var t in (JArray)token) arr.Add(FromToken(t));
                    return arr;
                case JTokenType.Integer:
                    return new JSONNumber(Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture));
                case JTokenType.Float:
                    return new JSONNumber((double)token);
                case JTokenType.Boolean:
                    return new JSONBool((bool)token);
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return new JSONNull();
                default:
                    return new JSONString((string)token);
            }
        }

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append(JsonConvert.ToString(s));
        }
    }

    public partial class JSONArray : JSONNode
    {
        private readonly List<JSONNode> m_List = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            get { return aIndex < 0 || aIndex >= m_List.Count ? new JSONLazyCreator() : m_List[aIndex]; }
        }
        public override int Count { get { return m_List.Count; } }
        public override IEnumerable<JSONNode> Children { get { return m_List.ToArray(); } }
        internal override void Add(string aKey, JSONNode aItem) { m_List.Add(ReferenceEquals(aItem, null) ? new JSONNull() : aItem); }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < m_List.Count; i++)
            {
                if (i > 0) sb.Append(',');
                m_List[i].WriteTo(sb);
            }
            sb.Append(']');
        }
    }

    public partial class JSONObject : JSONNode
    {
        private readonly List<KeyValuePair<string, JSONNode>> m_Dict = new List<KeyValuePair<string, JSONNode>>();

        private int IndexOf(string aKey)
        {
            for (int i = 0; i < m_Dict.Count; i++) if (m_Dict[i].Key == aKey) return i;
            return -1;
        }

        public override JSONNode this[string aKey]
        {
            get { int i = IndexOf(aKey); return i < 0 ? new JSONLazyCreator() : m_Dict[i].Value; }
        }
        public override JSONNode this[int aIndex]
        {
            get { return aIndex < 0 || aIndex >= m_Dict.Count ? new JSONLazyCreator() : m_Dict[aIndex].Value; }
        }
        public override int Count { get { return m_Dict.Count; } }
        public override IEnumerable<JSONNode> Children
        {
            get { foreach (var kv in m_Dict.ToArray()) yield return kv.Value; }
        }
        internal override void Add(string aKey, JSONNode aItem)
        {
            if (ReferenceEquals(aItem, null)) aItem = new JSONNull();
            int i = IndexOf(aKey);
            var kv = new KeyValuePair<string, JSONNode>(aKey, aItem);
            if (i < 0) m_Dict.Add(kv); else m_Dict[i] = kv;
        }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < m_Dict.Count; i++)
            {
                if (i > 0) sb.Append(',');
                WriteString(sb, m_Dict[i].Key);
                sb.Append(':');
                m_Dict[i].Value.WriteTo(sb);
            }
            sb.Append('}');
        }
    }

    public partial class JSONString : JSONNode
    {
        private readonly string m_Data;
        public JSONString(string aData) { m_Data = aData ?? ""; }
        public override string Value { get { return m_Data; } }
        internal override void WriteTo(StringBuilder sb) { WriteString(sb, m_Data); }
    }

    public partial class JSONNumber : JSONNode
    {
        private readonly string m_Text;
        private readonly double m_Data;
        public JSONNumber(double aData) { m_Data = aData; m_Text = aData.ToString("R", CultureInfo.InvariantCulture); }
        /// <summary>
        /// Keeps the integer's literal text for Value and output, whereas SimpleJSON's JSONNumber
        /// stores only a double.
        /// </summary>
        internal JSONNumber(string aText)
        {
            m_Text = aText;
            double.TryParse(aText, NumberStyles.Float, CultureInfo.InvariantCulture, out m_Data);
        }
        public override string Value { get { return m_Text; } }
        public override double AsDouble { get { return m_Data; } }
        public override bool AsBool { get { return m_Data != 0; } }
        internal override void WriteTo(StringBuilder sb) { sb.Append(m_Text); }
    }

    public partial class JSONBool : JSONNode
    {
        private readonly bool m_Data;
        public JSONBool(bool aData) { m_Data = aData; }
        public override string Value { get { return m_Data ? "true" : "false"; } }
        public override bool AsBool { get { return m_Data; } }
        public override double AsDouble { get { return m_Data ? 1 : 0; } }
        internal override void WriteTo(StringBuilder sb) { sb.Append(Value); }
    }

    public partial class JSONNull : JSONNode
    {
        public override string Value { get { return "null"; } }
        public override bool AsBool { get { return false; } }
        internal override void WriteTo(StringBuilder sb) { sb.Append("null"); }
    }

    // What a missing key or index reads as: empty value, 0, false, no children; compares equal to null.
    internal partial class JSONLazyCreator : JSONNode
    {
        public override bool AsBool { get { return false; } }
        /// <summary>
        /// This writes nothing, so a lazy node's ToString is empty here, while SimpleJSON's lazy
        /// creator writes null.
        /// </summary>
        internal override void WriteTo(StringBuilder sb) { }
    }
}
