// Stand-in for Unity's UnityEngine.JsonUtility (the engine is not rebuilt): Unity's field rules, handed on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
        };

        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            return JsonConvert.SerializeObject(obj, settings);
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            try
            {
                // Newtonsoft.Json also accepts a top-level array or primitive here, whereas
                // Unity's JsonUtility only reads a JSON object into a class or struct.
                return JsonConvert.DeserializeObject<T>(json, settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        // Public and [SerializeField] instance fields, base classes first; no properties, no [NonSerialized].
        private class UnityFieldResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                Stack<Type> types = new Stack<Type>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    types.Push(t);
                }
                List<JsonProperty> properties = new List<JsonProperty>();
                foreach (Type t in types)
                {
                    BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                    foreach (FieldInfo field in t.GetFields(flags))
                    {
                        if (field.IsInitOnly || field.IsNotSerialized || !IsSupported(field.FieldType)
                            || (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true)))
                        {
                            continue;
                        }
                        JsonProperty property = CreateProperty(field, memberSerialization);
                        property.Readable = true;
                        property.Writable = true;
                        if (field.FieldType == typeof(string))
                        {
                            property.ValueProvider = new NullAsEmpty(property.ValueProvider);
                        }
                        properties.Add(property);
                    }
                }
                return properties;
            }

            private static bool IsSupported(Type t)
            {
                if (t.IsArray)
                {
                    return IsSupported(t.GetElementType());
                }
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return IsSupported(t.GetGenericArguments()[0]);
                }
                if (t.IsPrimitive || t.IsEnum || t == typeof(string))
                {
                    return true;
                }
                if (typeof(Object).IsAssignableFrom(t) || (t.Namespace != null && t.Namespace.StartsWith("System")))
                {
                    return false;
                }
                return t.IsSerializable || (t.IsValueType && t.Namespace == "UnityEngine");
            }
        }

        // Unity writes a null string as "".
        private class NullAsEmpty : IValueProvider
        {
            private readonly IValueProvider inner;

            public NullAsEmpty(IValueProvider inner)
            {
                this.inner = inner;
            }

            public object GetValue(object target)
            {
                return inner.GetValue(target) ?? "";
            }

            public void SetValue(object target, object value)
            {
                inner.SetValue(target, value);
            }
        }
    }
}
