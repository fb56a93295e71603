// Stand-in for Databox (save format): JSON via Newtonsoft.Json, optional XOR+Base64 encoding.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Databox
{
    /// <summary>
    /// File format: { "Table": { "Entry": { "Field": { "$type": "IntType", "Value": 3 } } } }.
    /// "$type" is the value type's full name (any loaded assembly); a field holding values of several
    /// types is an array of such objects. Values carry their public (and [SerializeField]) fields and
    /// public settable properties; enums may be written as numbers or names.
    /// Encoded form: Base64 of the UTF-8 JSON bytes XOR-ed with the bytes of Key.
    /// </summary>
    internal static class DataboxJson
    {
        const string Key = "Databox";

        static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            SerializationBinder = new NameBinder(),
            TypeNameHandling = TypeNameHandling.Auto,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        });

        public static string Write(Dictionary<string, Dictionary<string, DataboxObject.DatabaseEntry>> tables, bool encode)
        {
            // One line per field: { "Table": { "Entry": { "Field": {...}, ... } } }
            string Q(string s) => JsonConvert.ToString(s);
            var text = "{\n" + string.Join(",\n", tables.Select(t => " " + Q(t.Key) + ": {\n" + string.Join(",\n", t.Value.Select(e =>
                "  " + Q(e.Key) + ": {\n" + string.Join(",\n", e.Value.data.Select(f =>
                {
                    var values = f.Value.Values.Where(v => v != null).Select(ToJson).ToList();
                    return "   " + Q(f.Key) + ": " + (values.Count == 1 ? (JToken)values[0] : new JArray(values)).ToString(Formatting.None);
                })) + "\n  }")) + "\n }")) + "\n}\n";
            return encode ? Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text))) : text;
        }

        public static Dictionary<string, Dictionary<string, DataboxObject.DatabaseEntry>> Read(string text, bool encoded, string path)
        {
            JObject root;
            if (encoded)
            {
                try { root = JObject.Parse(Encoding.UTF8.GetString(Xor(Convert.FromBase64String(text.Trim())))); }
                catch (Exception e) { throw new Exception("Databox: unable to parse encrypted file " + path + " (" + e.Message + ")", e); }
            }
            else
            {
                try { root = JObject.Parse(text); }
                catch (JsonException e) { UnityEngine.Debug.LogError("Databox: invalid JSON in " + path + " (" + e.Message + ")"); return null; }
            }
            var tables = new Dictionary<string, Dictionary<string, DataboxObject.DatabaseEntry>>();
            foreach (var table in root.Properties())
            {
                var entries = tables[table.Name] = new Dictionary<string, DataboxObject.DatabaseEntry>();
                foreach (var entry in ((JObject)table.Value).Properties())
                {
                    var e = entries[entry.Name] = new DataboxObject.DatabaseEntry();
                    foreach (var field in ((JObject)entry.Value).Properties())
                    {
                        var values = e.data[field.Name] = new Dictionary<Type, DataboxType>();
                        foreach (var token in field.Value is JArray a ? a.ToArray() : new[] { field.Value })
                        {
                            var v = FromJson((JObject)token, path + ": " + table.Name + "/" + entry.Name + "/" + field.Name);
                            values[v.GetType()] = v;
                        }
                    }
                }
            }
            return tables;
        }

        /// <summary>A deep copy through the same serialization as the file.</summary>
        public static DataboxType Clone(DataboxType value) => value == null ? null : FromJson(ToJson(value), "copy");

        static JObject ToJson(DataboxType value)
        {
            var o = JObject.FromObject(value, Serializer);
            o.AddFirst(new JProperty("$type", value.GetType().FullName));
            return o;
        }

        static DataboxType FromJson(JObject o, string where)
        {
            var typeName = (string)o["$type"] ?? throw new Exception("Databox: missing $type at " + where);
            var type = NameBinder.Find(typeName);
            if (type == null || !typeof(DataboxType).IsAssignableFrom(type))
                throw new Exception("Databox: unknown field type " + typeName + " at " + where);
            var copy = (JObject)o.DeepClone();
            copy.Remove("$type");
            return (DataboxType)copy.ToObject(type, Serializer);
        }

        static byte[] Xor(byte[] bytes)
        {
            var key = Encoding.UTF8.GetBytes(Key);
            for (int i = 0; i < bytes.Length; i++) bytes[i] ^= key[i % key.Length];
            return bytes;
        }

        /// <summary>Unity-like members: public fields, [SerializeField] fields, public get/set properties; not [NonSerialized].</summary>
        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var members = new List<MemberInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsDefined(typeof(JsonIgnoreAttribute))
                            && (f.IsPublic || f.GetCustomAttributes().Any(a => a.GetType().Name == "SerializeField")))
                            members.Add(f);
                foreach (var p in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    if (p.CanRead && p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0
                        && !p.IsDefined(typeof(JsonIgnoreAttribute)) && members.All(m => m.Name != p.Name))
                        members.Add(p);
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        /// <summary>Writes a type as its full name; reads a name from any loaded (or referenced) assembly.</summary>
        sealed class NameBinder : ISerializationBinder
        {
            static readonly Dictionary<string, Type> Cache = new Dictionary<string, Type>();

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = serializedType.FullName;
            }

            public Type BindToType(string assemblyName, string typeName)
                => Find(typeName) ?? throw new JsonSerializationException("Databox: unknown type " + typeName);

            public static Type Find(string name)
            {
                if (!name.Contains('[')) name = name.Split(',')[0].Trim();
                lock (Cache)
                {
                    if (Cache.TryGetValue(name, out var cached)) return cached;
                    var type = Type.GetType(name) ?? Search(name);
                    if (type == null)
                    {
                        foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().ToList())
                            foreach (var reference in asm.GetReferencedAssemblies())
                                try { Assembly.Load(reference); } catch { }
                        type = Search(name);
                    }
                    if (type != null) Cache[name] = type;
                    return type;
                }
            }

            static Type Search(string name)
                => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
        }
    }
}
