// Stand-in for Unity's UnityEngine.JsonUtility (engine not available here), handed on to Newtonsoft.Json with a
// contract resolver that follows Unity's serializer: public and [SerializeField] fields only (no properties, no
// [NonSerialized], no readonly), nested [Serializable] types, List<T> and arrays, enums as numbers, null strings written
// as "", null lists as [], objects created without running a parameterised constructor; references to
// UnityEngine.Object are not written as data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateParseHandling = DateParseHandling.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            TypeNameHandling = TypeNameHandling.None,
            NullValueHandling = NullValueHandling.Include,
            Error = (sender, args) => args.ErrorContext.Handled = true,
        };

        static readonly JsonSerializer s_Serializer = JsonSerializer.Create(s_Settings);

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            if (obj is Object uo && !uo) return "";
            var sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using (var writer = new JsonTextWriter(sw))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                // Arrays, lists and primitives passed straight in are written as JSON arrays or
                // bare values here, whereas Unity's JsonUtility only supports objects at the top
                // level.
                s_Serializer.Serialize(writer, obj, obj.GetType());
            }
            return sw.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (string.IsNullOrWhiteSpace(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            CheckSyntax(json);
            object target = Cloner.NewInstance(type);
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                s_Serializer.Populate(reader, target);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrWhiteSpace(json)) return;
            CheckSyntax(json);
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                s_Serializer.Populate(reader, objectToOverwrite);
        }

        static void CheckSyntax(string json)
        {
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                {
                    var token = JToken.ReadFrom(reader);
                    if (token.Type != JTokenType.Object) throw new ArgumentException("JSON must represent an object type.");
                    while (reader.Read()) { }
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }

    internal sealed class UnityContractResolver : DefaultContractResolver
    {
        const BindingFlags DeclaredFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static bool IsEngineBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
            || t == typeof(ScriptableObject) || t == typeof(object) || t == typeof(ValueType);

        protected override JsonContract CreateContract(Type objectType)
        {
            if (objectType.IsPrimitive || objectType.IsEnum || objectType == typeof(string) || objectType == typeof(decimal)
                || objectType.IsArray || typeof(IEnumerable).IsAssignableFrom(objectType)
                || Nullable.GetUnderlyingType(objectType) != null || objectType == typeof(object))
                return base.CreateContract(objectType);
            return CreateObjectContract(objectType);
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);
            contract.DefaultCreator = () => Cloner.NewInstance(objectType);
            contract.DefaultCreatorNonPublic = false;
            contract.OverrideCreator = null;
            return contract;
        }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var chain = new List<Type>();
            for (var t = objectType; t != null && !IsEngineBase(t); t = t.BaseType) chain.Insert(0, t);
            var members = new List<MemberInfo>();
            foreach (var t in chain)
            {
                bool stub = Cloner.IsStubType(t);
                foreach (var f in t.GetFields(DeclaredFields))
                {
                    if (f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!stub && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    // Unity writes a field that refers to a UnityEngine.Object as its instance ID;
                    // this stub leaves such fields out entirely, so they are neither written nor
                    // filled when reading.
                    if (IsObjectReference(f.FieldType)) continue;
                    if (!Cloner.IsSerializableType(f.FieldType, true)) continue;
                    members.Add(f);
                }
            }
            return members;
        }

        static bool IsObjectReference(Type t)
        {
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return typeof(Object).IsAssignableFrom(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return typeof(Object).IsAssignableFrom(t.GetGenericArguments()[0]);
            return false;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var p = base.CreateProperty(member, memberSerialization);
            p.Readable = true;
            p.Writable = true;
            p.Ignored = false;
            var ft = ((FieldInfo)member).FieldType;
            Func<object> substitute = null;
            // A null string, array or list and a null non-recursive class field are written as an
            // empty value, as in Unity. A null field whose class can contain itself stays null
            // here, whereas Unity fills it with new instances until its nesting depth limit.
            if (ft == typeof(string)) substitute = () => "";
            else if (ft.IsArray) { var et = ft.GetElementType(); substitute = () => Array.CreateInstance(et, 0); }
            else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) substitute = () => Activator.CreateInstance(ft);
            else if (!ft.IsValueType && !IsRecursive(ft)) substitute = () => Cloner.NewInstance(ft);
            if (substitute != null) p.ValueProvider = new NullSubstitutingProvider(p.ValueProvider, substitute);
            return p;
        }

        static readonly Dictionary<Type, bool> s_Recursive = new Dictionary<Type, bool>();

        /// <summary>Whether a serializable class can (directly or through other fields) contain itself.</summary>
        static bool IsRecursive(Type root)
        {
            lock (s_Recursive)
            {
                if (s_Recursive.TryGetValue(root, out var r)) return r;
                var seen = new HashSet<Type>();
                bool Visit(Type t)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        var ft = f.FieldType;
                        if (ft.IsArray) ft = ft.GetElementType();
                        else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) ft = ft.GetGenericArguments()[0];
                        if (ft.IsPrimitive || ft.IsEnum || ft == typeof(string) || typeof(Object).IsAssignableFrom(ft)) continue;
                        if (ft == root) return true;
                        if (!seen.Add(ft)) continue;
                        if (Visit(ft)) return true;
                    }
                    return false;
                }
                r = Visit(root);
                s_Recursive[root] = r;
                return r;
            }
        }

        sealed class NullSubstitutingProvider : IValueProvider
        {
            readonly IValueProvider m_Inner;
            readonly Func<object> m_Substitute;
            public NullSubstitutingProvider(IValueProvider inner, Func<object> substitute) { m_Inner = inner; m_Substitute = substitute; }
            public object GetValue(object target) => m_Inner.GetValue(target) ?? m_Substitute();
            public void SetValue(object target, object value) => m_Inner.SetValue(target, value);
        }
    }
}
