// Stand-in for the Firebase Realtime Database (namespace Firebase.Database): one JSON tree kept in the memory of the
// process. Values read back as the SDK gives them: string, long, double, bool, Dictionary<string, object>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    public sealed class FirebaseDatabase
    {
        private static readonly object s_sync = new object();
        private static readonly FirebaseDatabase s_default = new FirebaseDatabase();
        private static JObject s_root = new JObject();

        public static FirebaseDatabase DefaultInstance { get { return s_default; } }

        public DatabaseReference RootReference { get { return new DatabaseReference(new string[0]); } }

        public DatabaseReference GetReference(string _path) { return new DatabaseReference(Tree.Split(_path)); }

        /// <summary>Stand-in only: empties the tree.</summary>
        public static void Reset()
        {
            lock (s_sync) s_root = new JObject();
        }

        /// <summary>Runs _work on a worker thread with the tree locked, as a call to the service.</summary>
        internal static Task<T> Call<T>(Func<JObject, T> _work)
        {
            return Task.Run(() =>
            {
                lock (s_sync) return _work(s_root);
            });
        }
    }

    public sealed class DatabaseReference
    {
        private readonly string[] m_path;

        internal DatabaseReference(string[] _path) { m_path = _path; }

        public DatabaseReference Child(string _path) { return new DatabaseReference(m_path.Concat(Tree.Split(_path)).ToArray()); }

        public Task<DataSnapshot> GetValueAsync()
        {
            return FirebaseDatabase.Call(_root => Snapshot(_root));
        }

        /// <summary>Writes a string, number, bool, dictionary or list (null removes the node).</summary>
        public Task SetValueAsync(object _value)
        {
            JToken value = Tree.FromObject(_value);
            return FirebaseDatabase.Call(_root => Tree.Set(_root, m_path, value));
        }

        public Task SetRawJsonValueAsync(string _json)
        {
            JToken value = Tree.FromJson(Tree.Parse(_json));
            return FirebaseDatabase.Call(_root => Tree.Set(_root, m_path, value));
        }

        public Task RemoveValueAsync()
        {
            return FirebaseDatabase.Call(_root => Tree.Set(_root, m_path, null));
        }

        /// <summary>Runs the handler on the current value; a success writes the value it left, atomically.</summary>
        public Task<DataSnapshot> RunTransaction(Func<MutableData, TransactionResult> _handler)
        {
            return FirebaseDatabase.Call(_root =>
            {
                MutableData data = new MutableData(Tree.Get(_root, m_path)?.DeepClone());
                // The handler runs exactly once here, on a copy of the stored value. The SDK may
                // run it several times, often first with null from its local cache, before it sees
                // the server's value.
                TransactionResult result = _handler(data);
                if (result == null) throw new InvalidOperationException("The transaction handler returned no result.");
                if (result.success) Tree.Set(_root, m_path, data.token);
                return Snapshot(_root);
            });
        }

        public override string ToString() { return "/" + string.Join("/", m_path); }

        private DataSnapshot Snapshot(JObject _root)
        {
            return new DataSnapshot(m_path.LastOrDefault(), Tree.Get(_root, m_path)?.DeepClone());
        }
    }

    /// <summary>An unchanging copy of a node read from the tree.</summary>
    public sealed class DataSnapshot
    {
        private readonly JToken m_token;

        internal DataSnapshot(string _key, JToken _token)
        {
            Key = _key;
            m_token = _token;
        }

        public string Key { get; }
        public object Value { get { return Tree.ToValue(m_token); } }
        public bool HasChildren { get { return m_token is JObject node && node.Count > 0; } }

        public IEnumerable<DataSnapshot> Children
        {
            get
            {
                if (!(m_token is JObject node)) return Enumerable.Empty<DataSnapshot>();
                // Children come back in ordinal order of their keys here. The SDK sorts keys that
                // parse as integers numerically and puts them ahead of the other keys, so "2"
                // comes before "10" there but after it here.
                return node.Properties().OrderBy(_p => _p.Name, StringComparer.Ordinal).Select(_p => new DataSnapshot(_p.Name, _p.Value)).ToList();
            }
        }

        public DataSnapshot Child(string _path)
        {
            string[] path = Tree.Split(_path);
            return new DataSnapshot(path.LastOrDefault() ?? Key, m_token is JObject node ? Tree.Get(node, path) : null);
        }
    }

    /// <summary>The value a transaction handler reads and changes.</summary>
    public sealed class MutableData
    {
        internal JToken token;

        internal MutableData(JToken _token) { token = _token; }

        public object Value
        {
            get { return Tree.ToValue(token); }
            set { token = Tree.FromObject(value); }
        }
    }

    public sealed class TransactionResult
    {
        internal readonly bool success;

        private TransactionResult(bool _success) { success = _success; }

        /// <summary>
        /// The argument is ignored here: RunTransaction commits the MutableData it passed to the
        /// handler. The SDK commits the data given to Success.
        /// </summary>
        public static TransactionResult Success(MutableData _data) { return new TransactionResult(true); }
    }

    /// <summary>The tree's rules: nodes are objects keyed by strings, empty nodes vanish.</summary>
    internal static class Tree
    {
        public static string[] Split(string _path)
        {
            string[] keys = (_path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string key in keys)
            {
                if (key.IndexOfAny(new[] { '.', '#', '$', '[', ']' }) >= 0) throw new ArgumentException("Invalid key in path: " + _path);
            }
            return keys;
        }

        /// <summary>Parses JSON keeping date-like strings as text.</summary>
        public static JToken Parse(string _json)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(_json)) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.Load(reader);
            }
        }

        public static JToken Get(JObject _root, string[] _path)
        {
            JToken node = _root;
            foreach (string key in _path)
            {
                node = (node as JObject)?[key];
                if (node == null) return null;
            }
            return node;
        }

        /// <summary>Puts the value at the path (null removes it), then drops the nodes left empty.</summary>
        public static bool Set(JObject _root, string[] _path, JToken _value)
        {
            if (_path.Length == 0)
            {
                if (_value != null && !(_value is JObject)) throw new ArgumentException("The root can only hold children.");
                _root.RemoveAll();
                if (_value is JObject node) foreach (JProperty property in node.Properties()) _root.Add(property.Name, property.Value);
                return true;
            }
            JObject parent = _root;
            for (int i = 0; i < _path.Length - 1; i++)
            {
                if (!(parent[_path[i]] is JObject next))
                {
                    if (_value == null) return true;
                    parent[_path[i]] = next = new JObject();
                }
                parent = next;
            }
            if (_value == null) parent.Remove(_path[_path.Length - 1]);
            else parent[_path[_path.Length - 1]] = _value;
            Prune(_root);
            return true;
        }

        public static JToken FromObject(object _value)
        {
            switch (_value)
            {
                case null: return null;
                case string text: return new JValue(text);
                case bool flag: return new JValue(flag);
                case float _: case double _: case decimal _: return new JValue(Convert.ToDouble(_value, CultureInfo.InvariantCulture));
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _: case ulong _:
                    return new JValue(Convert.ToInt64(_value, CultureInfo.InvariantCulture));
                case IDictionary map:
                    JObject node = new JObject();
                    foreach (DictionaryEntry entry in map)
                    {
                        JToken child = FromObject(entry.Value);
                        if (child != null) node[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = child;
                    }
                    return node.Count == 0 ? null : node;
                default: throw new ArgumentException("Cannot store a value of type " + _value.GetType().FullName);
            }
        }

        public static JToken FromJson(JToken _token)
        {
            switch (_token)
            {
                case JObject map:
                    JObject node = new JObject();
                    foreach (JProperty property in map.Properties())
                    {
                        JToken child = FromJson(property.Value);
                        if (child != null) node[property.Name] = child;
                    }
                    return node.Count == 0 ? null : node;
                case JValue value when value.Type == JTokenType.Null: return null;
                case JValue value when value.Type == JTokenType.Integer || value.Type == JTokenType.Float || value.Type == JTokenType.Boolean:
                    return new JValue(value.Value);
                default: return new JValue((string)_token);
            }
        }

        public static object ToValue(JToken _token)
        {
            switch (_token)
            {
                case null: return null;
                case JObject node: return node.Properties().ToDictionary(_p => _p.Name, _p => ToValue(_p.Value));
                case JValue value when value.Type == JTokenType.Boolean: return (bool)value;
                case JValue value when value.Type == JTokenType.Integer: return (long)value;
                case JValue value when value.Type == JTokenType.Float:
                    double number = (double)value;
                    return Math.Floor(number) == number && Math.Abs(number) < 9e18 ? (object)(long)number : number;
                default: return _token.ToString();
            }
        }

        private static void Prune(JObject _node)
        {
            foreach (JProperty property in _node.Properties().ToList())
            {
                if (property.Value is JObject child)
                {
                    Prune(child);
                    if (child.Count == 0) property.Remove();
                }
            }
        }
    }
}
