// Stand-in for UnityEngine.JsonUtility, handing the work to Newtonsoft.Json with Unity's field
// rules (see UnitySerialization below): public fields and [SerializeField] private fields, no
// properties, no dictionaries; [Serializable] classes and structs, arrays and lists of them;
// enums as numbers; a null string written as "" and a null array or list as []; a reference to
// an engine object as {"instanceID": n}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Writes JSON through Newtonsoft.Json with Unity's field rules, and reads it by filling a new
    /// instance made by UnitySerialization.New, so that a type without a parameterless constructor
    /// can still be read.
    /// </summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
                return "";
            var text = new StringWriter();
            using (var writer = new JsonTextWriter(text))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                // A top-level array, list or primitive is written here the way Newtonsoft.Json
                // writes it, as a JSON array or value; Unity's JsonUtility handles only an object
                // or struct at the top level and gives "{}" for an array.
                UnitySerialization.Create(false).Serialize(writer, obj);
            }
            return text.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var target = UnitySerialization.New(type);
            UnitySerialization.Populate(json, target, false);
            return target;
        }
    }

    /// <summary>Unity's serialization rules over Newtonsoft.Json, for JsonUtility and for the
    /// assets that Resources reads. In an asset a reference to another engine object is written
    /// as the Resources path of that object.</summary>
    static class UnitySerialization
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly stubs = typeof(Object).Assembly;

        internal static JsonSerializer Create(bool asset)
        {
            return JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = asset ? AssetResolver : PlainResolver,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                FloatParseHandling = FloatParseHandling.Double
            });
        }

        static readonly Resolver PlainResolver = new Resolver(false);
        static readonly Resolver AssetResolver = new Resolver(true);

        internal static void Populate(string json, object target, bool asset)
        {
            using (var reader = new JsonTextReader(new StringReader(json)))
                Create(asset).Populate(reader, target);
        }

        internal static object New(Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        static bool IsBaseEngineType(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);
        }

        internal static bool IsCustomSerializable(Type t)
        {
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t))
                return false;
            if (t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System"))
                return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsElementSerializable(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsCustomSerializable(t);
        }

        internal static Type ElementType(Type t)
        {
            if (t.IsArray && t.GetArrayRank() == 1)
                return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return t.GetGenericArguments()[0];
            return null;
        }

        internal static bool IsSerializableType(Type t)
        {
            var element = ElementType(t);
            if (element != null)
                return ElementType(element) == null && IsElementSerializable(element);
            return IsElementSerializable(t);
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && !IsBaseEngineType(t); t = t.BaseType)
                chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(Fields))
                    if (IsSerializedField(f))
                        yield return f;
        }

        /// <summary>Whether the engine serializes a field of a game type: a public or
        /// [SerializeField] instance field, not [NonSerialized], of a type it can write.</summary>
        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
                return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                return false;
            return IsSerializableType(f.FieldType);
        }

        /// <summary>What the engine has for a null string, array or list: "", an empty array, a new list.</summary>
        internal static object Empty(Type t)
        {
            if (t == typeof(string))
                return "";
            return t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t);
        }

        sealed class Resolver : DefaultContractResolver
        {
            readonly JsonConverter reference;

            public Resolver(bool asset)
            {
                reference = asset ? (JsonConverter)new AssetReferenceConverter() : new InstanceReferenceConverter();
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                contract.DefaultCreator = () => New(objectType);
                contract.DefaultCreatorNonPublic = false;
                return contract;
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return SerializedFields(objectType).Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                var type = ((FieldInfo)member).FieldType;
                property.Readable = true;
                property.Writable = true;
                property.Ignored = false;
                // Only strings, arrays and lists get an empty value in place of null, so a null
                // field of a [Serializable] class is written as null; Unity does not support null
                // for such a field and writes the fields of a default instance instead.
                if (type == typeof(string) || ElementType(type) != null)
                    property.ValueProvider = new NotNull(property.ValueProvider, type);
                if (typeof(Object).IsAssignableFrom(type))
                    property.Converter = reference;
                else if (ElementType(type) is Type element && typeof(Object).IsAssignableFrom(element))
                    property.ItemConverter = reference;
                return property;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                // Every serializable class is read field by field, even one that is a list-like type.
                if (ElementType(objectType) == null && !objectType.IsPrimitive && !objectType.IsEnum && objectType != typeof(string)
                    && (IsCustomSerializable(objectType) || typeof(Object).IsAssignableFrom(objectType)))
                    return CreateObjectContract(objectType);
                return base.CreateContract(objectType);
            }
        }

        // The engine writes a null string as "" and a null array or list as [].
        sealed class NotNull : IValueProvider
        {
            readonly IValueProvider inner;
            readonly Type type;

            public NotNull(IValueProvider inner, Type type)
            {
                this.inner = inner;
                this.type = type;
            }

            public void SetValue(object target, object value) => inner.SetValue(target, value);

            public object GetValue(object target)
            {
                return inner.GetValue(target) ?? Empty(type);
            }
        }

        // JsonUtility: {"instanceID": n}, found again among the live objects when read.
        sealed class InstanceReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = Newtonsoft.Json.Linq.JToken.Load(reader);
                int id = token.Type == Newtonsoft.Json.Linq.JTokenType.Object ? (int?)token["instanceID"] ?? 0 : 0;
                return id == 0 ? null : Object.live.FirstOrDefault(o => o.GetInstanceID() == id && objectType.IsInstanceOfType(o));
            }
        }

        // Resources assets: a reference is the Resources path of the other asset, loaded as the field's type.
        sealed class AssetReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteNull();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = Newtonsoft.Json.Linq.JToken.Load(reader);
                if (token is Newtonsoft.Json.Linq.JObject part && part["m_Script"] != null)
                    return Blanks.InlinePart(part, objectType, Resources.ScriptType((string)part["m_Script"]));
                // "." is the object being read itself: its component of the field's type.
                if (token.Type == Newtonsoft.Json.Linq.JTokenType.String && (string)token == ".")
                    return Blanks.Own(objectType);
                // "./a/b" is a part of it: the part named b in the part named a.
                if (token.Type == Newtonsoft.Json.Linq.JTokenType.String && ((string)token).StartsWith("./"))
                    return Blanks.Part(((string)token).Substring(2), objectType);
                return token.Type == Newtonsoft.Json.Linq.JTokenType.String ? Resources.Load((string)token, objectType) : null;
            }
        }
    }
}
