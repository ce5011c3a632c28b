// Stand-in for part of the Unity engine (JsonUtility), written for this project from what its scripts
// call. It is not the engine's code. Fields written and read: public and [SerializeField] instance
// fields (not [NonSerialized], not readonly) of strings, numbers, bools, enums (as ints), [Serializable]
// classes and structs, the engine's structs (Vector2/3, Color, ...), and arrays and List<> of those.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;
        static readonly Assembly EngineAssembly = typeof(JsonUtility).Assembly;

        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            using (var stream = new MemoryStream())
            {
                var options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
                using (var w = new Utf8JsonWriter(stream, options)) WriteObject(w, obj, 0);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        static object FromJson(string json, Type type)
        {
            var root = Parse(json);
            // A MonoBehaviour or ScriptableObject type is created here without error, whereas
            // Unity's FromJson throws an ArgumentException for types derived from
            // UnityEngine.Object and needs FromJsonOverwrite for them.
            var obj = New(type);
            ReadObject(root, obj, type);
            return obj;
        }

        static JsonElement Parse(string json)
        {
            try
            {
                using (var doc = JsonDocument.Parse(json ?? ""))
                {
                    if (doc.RootElement.ValueKind != JsonValueKind.Object)
                        throw new ArgumentException("JSON must represent an object type.");
                    return doc.RootElement.Clone();
                }
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        static object New(Type type)
        {
            if (type == typeof(string)) return "";
            if (type.IsValueType) return Activator.CreateInstance(type);
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            try { return Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); }
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                if (!(t.Assembly == EngineAssembly && typeof(Object).IsAssignableFrom(t))) chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // The engine's own structs (Vector3, Color, ...) are written with all their fields.
                    bool engineStruct = t.IsValueType && t.Assembly == EngineAssembly;
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!engineStruct && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!Supported(f.FieldType, 0)) continue;
                    yield return f;
                }
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
        static Type ElementType(Type t) { return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]; }

        static bool Supported(Type t, int nesting)
        {
            if (t.IsPrimitive && t != typeof(IntPtr) && t != typeof(UIntPtr) && t != typeof(char)) return true;
            if (t == typeof(string) || t.IsEnum) return true;
            if (t.IsArray || IsList(t)) return nesting == 0 && (t.IsArray ? t.GetArrayRank() == 1 : true) && Supported(ElementType(t), 1);
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsGenericTypeDefinition) return false;
            if (t.IsValueType && t.Assembly == EngineAssembly) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            foreach (var f in Fields(obj.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.FieldType, f.GetValue(obj), depth);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, Type t, object v, int depth)
        {
            if (t == typeof(string)) { w.WriteStringValue((string)v ?? ""); return; }
            if (t == typeof(bool)) { w.WriteBooleanValue((bool)v); return; }
            if (t.IsEnum) { w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return; }
            if (t == typeof(float) || t == typeof(double))
            {
                double d = Convert.ToDouble(v, CultureInfo.InvariantCulture);
                if (double.IsNaN(d) || double.IsInfinity(d)) w.WriteStringValue(d.ToString(CultureInfo.InvariantCulture));
                else if (t == typeof(float)) w.WriteNumberValue((float)v);
                else w.WriteNumberValue(d);
                return;
            }
            if (t == typeof(ulong)) { w.WriteNumberValue((ulong)v); return; }
            if (t.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return; }
            if (t.IsArray || IsList(t))
            {
                w.WriteStartArray();
                if (v != null) foreach (var e in (IEnumerable)v) WriteValue(w, ElementType(t), e, depth);
                w.WriteEndArray();
                return;
            }
            // A null [Serializable] class is written as a default one, as the serializer never leaves it null.
            if (depth >= MaxDepth) { w.WriteStartObject(); w.WriteEndObject(); return; }
            WriteObject(w, v ?? New(t), depth + 1);
        }

        static void ReadObject(JsonElement e, object obj, Type type)
        {
            foreach (var f in Fields(type))
            {
                if (!e.TryGetProperty(f.Name, out var value)) continue;
                if (TryRead(value, f.FieldType, f.GetValue(obj), out var result)) f.SetValue(obj, result);
            }
        }

        // Values of the wrong kind are left as they were.
        static bool TryRead(JsonElement e, Type t, object current, out object result)
        {
            result = null;
            var inv = CultureInfo.InvariantCulture;
            if (t == typeof(string))
            {
                if (e.ValueKind == JsonValueKind.String) result = e.GetString();
                else if (e.ValueKind == JsonValueKind.Number) result = e.GetRawText();
                else return false;
                return true;
            }
            if (t == typeof(bool))
            {
                if (e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False) { result = e.GetBoolean(); return true; }
                if (e.ValueKind == JsonValueKind.Number) { result = e.GetDouble() != 0; return true; }
                return false;
            }
            if (t.IsPrimitive || t.IsEnum)
            {
                double d;
                if (e.ValueKind == JsonValueKind.Number) d = e.GetDouble();
                else if (e.ValueKind != JsonValueKind.String || !double.TryParse(e.GetString(), NumberStyles.Float, inv, out d)) return false;
                try
                {
                    if (t.IsEnum) result = Enum.ToObject(t, (long)d);
                    else if (t == typeof(float)) result = (float)d;
                    else if (t == typeof(double)) result = d;
                    else result = Convert.ChangeType(Math.Truncate(d), t, inv);
                    return true;
                }
                catch (OverflowException) { return false; }
            }
            if (t.IsArray || IsList(t))
            {
                if (e.ValueKind != JsonValueKind.Array) return false;
                var et = ElementType(t);
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                foreach (var item in e.EnumerateArray())
                    list.Add(TryRead(item, et, null, out var r) ? r : New(et));
                if (t.IsArray)
                {
                    var arr = Array.CreateInstance(et, list.Count);
                    list.CopyTo(arr, 0);
                    result = arr;
                }
                else result = list;
                return true;
            }
            if (e.ValueKind != JsonValueKind.Object) return false;
            var obj = current ?? New(t);
            ReadObject(e, obj, t);
            result = obj;
            return true;
        }
    }
}
