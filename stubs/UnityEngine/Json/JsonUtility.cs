// Stand-in for UnityEngine.JsonUtility: Unity's serialization rules (public and [SerializeField] fields, nested objects never null, callbacks) over Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static partial class JsonUtility
    {
        const int MaxDepth = 10;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var type = obj.GetType();
            if (type.IsPrimitive || obj is string || type.IsEnum || IsList(type)) return "{}";
            var token = WriteObject(obj, 0);
            using (var sw = new StringWriter(CultureInfo.InvariantCulture))
            {
                using (var writer = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                    token.WriteTo(writer);
                return sw.ToString();
            }
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == null) throw new ArgumentNullException("type");
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var target = Create(type);
            ReadObject(target, ParseObject(json), 0);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException("objectToOverwrite");
            ReadObject(objectToOverwrite, ParseObject(json), 0);
        }

        static JObject ParseObject(string json)
        {
            JToken token;
            try { token = JToken.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            var obj = token as JObject;
            if (obj == null) throw new ArgumentException("JSON must represent an object type.");
            return obj;
        }

        // ---------- which fields ----------

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        static bool IsEngineValueType(Type t) { return t.IsValueType && t.Assembly == typeof(JsonUtility).Assembly && !t.IsEnum; }

        static Type ElementType(Type t) { return t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null; }

        static bool IsSerializableType(Type t, bool allowCollection)
        {
            // decimal is taken here, though Unity's serializer skips decimal fields.
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            var element = ElementType(t);
            if (element != null) return allowCollection && (!t.IsArray || t.GetArrayRank() == 1) && IsSerializableType(element, false);
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
            if (IsEngineValueType(t)) return true;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static FieldInfo[] FieldsOf(Type type)
        {
            lock (s_Fields)
            {
                FieldInfo[] cached;
                if (s_Fields.TryGetValue(type, out cached)) return cached;
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
                var fields = new List<FieldInfo>();
                bool engineStruct = IsEngineValueType(type);
                foreach (var t in chain)
                {
                    bool engineClass = !engineStruct && t.Assembly == typeof(JsonUtility).Assembly && (typeof(Object).IsAssignableFrom(t) || !t.IsDefined(typeof(SerializableAttribute), false));
                    if (engineClass) continue; // the engine's own bookkeeping is not serialized
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly && !engineStruct) continue;
                        // Compiler-generated backing fields are always dropped here, even with
                        // [field: SerializeField], which Unity serializes under the backing
                        // field's name.
                        if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)) continue;
                        if (!engineStruct && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                        if (!IsSerializableType(f.FieldType, true)) continue;
                        fields.RemoveAll(x => x.Name == f.Name);
                        fields.Add(f);
                    }
                }
                cached = fields.ToArray();
                s_Fields[type] = cached;
                return cached;
            }
        }

        static object Create(Type type)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return ScriptableObject.CreateInstance(type);
            try { return Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); }
        }

        static bool NeverNull(Type t) { return t == typeof(string) || ElementType(t) != null || (!t.IsValueType && !typeof(Object).IsAssignableFrom(t)); }

        // ---------- writing ----------

        static JObject WriteObject(object obj, int depth)
        {
            var receiver = obj as ISerializationCallbackReceiver;
            if (receiver != null) receiver.OnBeforeSerialize();
            var result = new JObject();
            // Fields come from the runtime type, so a nested value held in a base-typed field also
            // writes its subclass's fields, while Unity writes only the declared type's fields.
            foreach (var f in FieldsOf(obj.GetType()))
            {
                var token = WriteValue(f.GetValue(obj), f.FieldType, depth + 1);
                if (token != null) result[f.Name] = token;
            }
            return result;
        }

        static JToken WriteValue(object value, Type type, int depth)
        {
            if (type == typeof(string)) return new JValue((string)value ?? "");
            if (type.IsEnum) return new JValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (type == typeof(char)) return new JValue((int)(char)value);
            if (type.IsPrimitive || type == typeof(decimal)) return new JValue(value);
            if (typeof(Object).IsAssignableFrom(type))
            {
                var o = value as Object;
                return new JObject { ["instanceID"] = o != null ? o.GetInstanceID() : 0 };
            }
            var element = ElementType(type);
            if (element != null)
            {
                var array = new JArray();
                if (value != null)
                    foreach (var item in (IEnumerable)value)
                        array.Add(WriteValue(item, element, depth) ?? new JObject());
                return array;
            }
            if (depth > MaxDepth) return null;
            return WriteObject(value ?? Create(type), depth);
        }

        // ---------- reading ----------

        static void ReadObject(object target, JObject json, int depth)
        {
            foreach (var f in FieldsOf(target.GetType()))
            {
                JToken token;
                object current = f.GetValue(target);
                if (json != null && json.TryGetValue(f.Name, out token))
                    f.SetValue(target, ReadValue(token, f.FieldType, current, depth + 1));
                else if (current == null && NeverNull(f.FieldType) && depth < MaxDepth)
                    f.SetValue(target, ReadValue(null, f.FieldType, null, depth + 1));
            }
            var receiver = target as ISerializationCallbackReceiver;
            if (receiver != null) receiver.OnAfterDeserialize();
        }

        static object ReadValue(JToken token, Type type, object current, int depth)
        {
            if (token != null && token.Type == JTokenType.Null) token = null;
            if (type == typeof(string))
                return token == null ? "" : token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
            if (type.IsEnum)
            {
                if (token == null) return current ?? Activator.CreateInstance(type);
                if (token.Type == JTokenType.String)
                {
                    try { return Enum.Parse(type, (string)token, true); } catch (ArgumentException) { return current ?? Activator.CreateInstance(type); }
                }
                return Enum.ToObject(type, Convert.ToInt64(((JValue)token).Value, CultureInfo.InvariantCulture));
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                var v = token as JValue;
                if (v == null || v.Value == null) return current ?? Activator.CreateInstance(type);
                if (type == typeof(char)) return v.Type == JTokenType.String ? ((string)v + "\0")[0] : (char)Convert.ToInt32(v.Value, CultureInfo.InvariantCulture);
                if (type == typeof(bool) && v.Type == JTokenType.String) return bool.Parse((string)v);
                try { return Convert.ChangeType(v.Value, type, CultureInfo.InvariantCulture); }
                catch (Exception) { return current ?? Activator.CreateInstance(type); }
            }
            if (typeof(Object).IsAssignableFrom(type)) return current;
            var element = ElementType(type);
            if (element != null)
            {
                var items = new List<object>();
                var array = token as JArray;
                if (array != null)
                    foreach (var item in array)
                        items.Add(ReadValue(item, element, null, depth));
                if (type.IsArray)
                {
                    var result = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) result.SetValue(items[i], i);
                    return result;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            if (depth > MaxDepth) return current;
            var target = token != null || current == null ? Create(type) : current;
            if (token != null && current != null && type.IsValueType) target = current;
            ReadObject(target, token as JObject, depth);
            return target;
        }
    }
}
