// Part of the replacement server (stubs/DriverServer): walks Cyritia.Main.Mobile.SyncData's record trees, builds records
// from the seed's JSON and writes them back out as JSON for the dump endpoint.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Cyritia.Main.Mobile.SyncData;

namespace DriverServer
{
    /// <summary>A record, the list that holds it (null for an address slot) and its top-level record.</summary>
    public record Node(SyncBase Record, IList List, SyncBase Root);

    public static class Records
    {
        private static readonly Dictionary<Type, List<(string Name, Func<object, object> Get)>> _children = new();

        /// <summary>
        /// Getters for the record lists (ObjectList fields and properties) and address slots of a type.
        /// </summary>
        private static List<(string Name, Func<object, object> Get)> ChildGetters(Type type)
        {
            lock (_children)
            {
                if (_children.TryGetValue(type, out var getters))
                    return getters;
                getters = new List<(string Name, Func<object, object> Get)>();
                foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (p.GetIndexParameters().Length == 0 && (IsObjectList(p.PropertyType) || (p.PropertyType == typeof(Address) && p.CanWrite)))
                        getters.Add((p.Name, p.GetValue));
                foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                    if (IsObjectList(f.FieldType))
                        getters.Add((f.Name, f.GetValue));
                _children[type] = getters;
                return getters;
            }
        }

        public static bool IsObjectList(Type t)
        {
            for (; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ObjectList<>))
                    return true;
            return false;
        }

        public static Type ItemType(Type listType)
        {
            for (var t = listType; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ObjectList<>))
                    return t.GetGenericArguments()[0];
            return null;
        }

        /// <summary>The record lists a record holds, by member name.</summary>
        public static List<(string Name, IList List)> Lists(object rec) =>
            ChildGetters(rec.GetType()).Select(g => (g.Name, g.Get(rec) as IList)).Where(x => x.Item2 != null).ToList();

        /// <summary>
        /// Every record below the container, each once, parents before children.
        /// </summary>
        public static List<Node> Walk(SyncBase container)
        {
            var nodes = new List<Node>();
            var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
            void Visit(SyncBase parent, SyncBase root)
            {
                foreach (var (_, get) in ChildGetters(parent.GetType()))
                {
                    var value = get(parent);
                    if (value is IList list)
                    {
                        foreach (var item in list.Cast<object>().ToList())
                            if (item is SyncBase rec && seen.Add(rec))
                            {
                                nodes.Add(new Node(rec, list, root ?? rec));
                                Visit(rec, root ?? rec);
                            }
                    }
                    else if (value is SyncBase rec && seen.Add(rec))
                    {
                        nodes.Add(new Node(rec, null, root ?? rec));
                        Visit(rec, root ?? rec);
                    }
                }
            }
            Visit(container, null);
            return nodes;
        }

        /// <summary>
        /// Adds through the list's own Add, which keeps its id index (and parent) right.
        /// </summary>
        public static void Add(IList list, object rec) => ((dynamic)list).Add((dynamic)rec);

        public static void Remove(IList list, SyncBase rec) => ((dynamic)list).Remove((dynamic)rec);

        /// <summary>
        /// Fills a record's properties from a JSON object: scalars by property name, record lists
        /// and address slots from nested objects. A string "+N" or "-N" for a date means N hours from
        /// <paramref name="now"/>.
        /// </summary>
        public static void Fill(object target, JsonElement json, DateTime now)
        {
            foreach (var prop in json.EnumerateObject())
            {
                var type = target.GetType();
                var p = type.GetProperty(prop.Name, BindingFlags.Public | BindingFlags.Instance);
                var f = p == null ? type.GetField(prop.Name, BindingFlags.Public | BindingFlags.Instance) : null;
                var memberType = p?.PropertyType ?? f?.FieldType;
                if (memberType == null)
                    throw new InvalidOperationException($"{type.Name} has no member {prop.Name}");
                if (IsObjectList(memberType))
                {
                    var list = (IList)(p != null ? p.GetValue(target) : f.GetValue(target));
                    foreach (var element in prop.Value.EnumerateArray())
                        Add(list, Create(ItemType(memberType), element, now));
                }
                else
                {
                    object value = typeof(SyncBase).IsAssignableFrom(memberType)
                        ? Create(memberType, prop.Value, now)
                        : Scalar(memberType, prop.Value, now);
                    if (p != null) p.SetValue(target, value); else f.SetValue(target, value);
                }
            }
        }

        public static object Create(Type type, JsonElement json, DateTime now)
        {
            var rec = Activator.CreateInstance(type);
            // Server records are found by id only; a device's identity numbers must never match them.
            if (rec is SyncBase sb)
                sb.IdentityId = 0;
            Fill(rec, json, now);
            return rec;
        }

        private static object Scalar(Type type, JsonElement v, DateTime now)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (v.ValueKind == JsonValueKind.Null)
                return null;
            if (t == typeof(string)) return v.ToString();
            if (t == typeof(bool)) return v.ValueKind == JsonValueKind.String ? v.GetString() == "1" || v.GetString() == "true" : v.GetBoolean();
            if (t == typeof(int)) return v.GetInt32();
            if (t == typeof(decimal)) return v.GetDecimal();
            if (t.IsEnum) return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(t, v.GetInt32()) : Enum.Parse(t, v.GetString());
            if (t == typeof(DateTime))
            {
                var s = v.GetString();
                return s.StartsWith('+') || s.StartsWith('-')
                    ? now.AddHours(double.Parse(s, CultureInfo.InvariantCulture))
                    : DateTime.Parse(s, CultureInfo.InvariantCulture);
            }
            return JsonSerializer.Deserialize(v.GetRawText(), t);
        }

        /// <summary>
        /// A record with its plain values and its child records, for the dump.
        /// </summary>
        public static Dictionary<string, object> Dump(SyncBase rec)
        {
            var d = new Dictionary<string, object> { ["Table"] = rec.Table.ToString(), ["OFF_Id"] = rec.OFF_Id, ["XXX_Id"] = rec.XXX_Id };
            foreach (var p in rec.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                // A change value (object) holds one of these too.
                if (p.GetIndexParameters().Length > 0 || !(t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(byte[]) || t == typeof(object)))
                    continue;
                object value;
                try { value = p.GetValue(rec); } catch { continue; }
                // Binary data (photos) shows as its size.
                if (value is byte[] { Length: > 0 } bytes)
                    value = $"{bytes.Length} bytes";
                if (value is byte[] || value == null || (value is DateTime dt && dt == default) || (value is string s && s == "") || (value is bool b && !b) || (value is int i && i == 0) || (value is decimal m && m == 0))
                    continue;
                d[p.Name] = t.IsEnum ? value.ToString() : value;
            }
            foreach (var (name, get) in ChildGetters(rec.GetType()))
            {
                var value = get(rec);
                if (value is IList list && list.Count > 0)
                    d[name] = list.Cast<SyncBase>().Select(Dump).ToList();
                else if (value is SyncBase child)
                    d[name] = Dump(child);
            }
            return d;
        }
    }
}
