// Stand-in for the engine's JsonUtility: reads and writes what the engine serializes (public and [SerializeField]
// instance fields, never properties) through Newtonsoft.Json; the top level must be an object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver(),
            DateParseHandling = DateParseHandling.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static string ToJson(object _obj)
        {
            if (_obj == null) return string.Empty;
            return JsonConvert.SerializeObject(_obj, Formatting.None, s_settings);
        }

        public static T FromJson<T>(string _json)
        {
            if (string.IsNullOrEmpty(_json)) return default;
            JToken token = JsonConvert.DeserializeObject<JToken>(_json, s_settings);
            if (!(token is JObject))
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            // A MonoBehaviour or ScriptableObject type is built here like any other, whereas Unity
            // throws an ArgumentException because it cannot deserialize JSON into new instances of
            // those.
            return token.ToObject<T>(JsonSerializer.Create(s_settings));
        }

        /// <summary>Takes exactly the fields the engine serializes: public or [SerializeField], not [NonSerialized], static or readonly.</summary>
        private sealed class FieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type _objectType)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                for (Type type = _objectType; type != null && type != typeof(object); type = type.BaseType)
                {
                    members.InsertRange(0, type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(_f => !_f.IsInitOnly && !_f.IsNotSerialized && (_f.IsPublic || _f.GetCustomAttribute<SerializeField>() != null) && IsSerializable(_f.FieldType, true)));
                }
                return members;
            }

            /// <summary>Primitives, strings, enums, engine objects, [Serializable] classes and structs, and one level of array or List of them.</summary>
            private static bool IsSerializable(Type _type, bool _allowList)
            {
                // Engine object references are written here as nested objects holding their
                // serialized fields, unlike Unity, which writes only an instance id for them.
                if (_type.IsPrimitive || _type.IsEnum || _type == typeof(string) || typeof(Object).IsAssignableFrom(_type)) return true;
                if (_type.IsArray) return _allowList && _type.GetArrayRank() == 1 && IsSerializable(_type.GetElementType(), false);
                if (_type.IsGenericType && _type.GetGenericTypeDefinition() == typeof(List<>)) return _allowList && IsSerializable(_type.GetGenericArguments()[0], false);
                return _type.IsSerializable && _type.Assembly != typeof(object).Assembly && !_type.IsGenericType && !_type.IsAbstract && !typeof(Delegate).IsAssignableFrom(_type);
            }

            protected override JsonProperty CreateProperty(MemberInfo _member, MemberSerialization _memberSerialization)
            {
                JsonProperty property = base.CreateProperty(_member, _memberSerialization);
                property.Readable = true;
                property.Writable = true;
                property.Ignored = false;
                return property;
            }
        }
    }
}
