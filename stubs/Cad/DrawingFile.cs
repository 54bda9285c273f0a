// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): drawing files of the stand-in, a JSON text of the drawing's objects and settings.
#if NANOCAD
namespace Teigha.DatabaseServices
#else
namespace Autodesk.AutoCAD.DatabaseServices
#endif
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text.Json;
    using System.Text.Json.Nodes;
#if NANOCAD
    using Teigha.Runtime;
#else
    using Autodesk.AutoCAD.Runtime;
#endif
    using Exception = Runtime.Exception;

    /// <summary>
    /// Writes and reads a drawing as JSON: { "database": {settings}, "objects": [ { "handle", "type", "fields" } ] }.
    /// Every object is written with its fields; ids are written as {"$id": "handle"}, other values by their fields.
    /// </summary>
    internal static class DrawingFile
    {
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static void Write(Database db, string fileName)
        {
            var objects = new JsonArray();
            foreach (var o in db.Objects.OrderBy(o => o.Handle.Value))
            {
                objects.Add(new JsonObject
                {
                    ["handle"] = o.Handle.ToString(),
                    ["type"] = o.GetType().Name,
                    ["fields"] = Fields(o, typeof(DBObject)),
                });
            }

            var root = new JsonObject
            {
                ["database"] = Fields(db, null),
                ["objects"] = objects,
            };
            File.WriteAllText(fileName, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        public static void Read(Database db, string fileName)
        {
            if (!File.Exists(fileName))
                throw new Exception(ErrorStatus.FileNotFound, fileName);
            JsonObject root;
            try
            {
                root = JsonNode.Parse(File.ReadAllText(fileName)) as JsonObject;
            }
            catch (JsonException e)
            {
                throw new Exception(ErrorStatus.NoInputFiler, fileName + ": " + e.Message);
            }

            if (root == null || !(root["objects"] is JsonArray objects))
                throw new Exception(ErrorStatus.NoInputFiler, fileName);
            var byHandle = new Dictionary<string, DBObject>(StringComparer.OrdinalIgnoreCase);
            foreach (JsonObject o in objects)
            {
                var type = typeof(DBObject).Assembly.GetType(typeof(DBObject).Namespace + "." + (string)o["type"])
                           ?? throw new Exception(ErrorStatus.NoInputFiler, "unknown type " + o["type"]);
                var obj = (DBObject)RuntimeHelpers.GetUninitializedObject(type);
                byHandle.Add((string)o["handle"], obj);
            }

            foreach (JsonObject o in objects)
            {
                var obj = byHandle[(string)o["handle"]];
                SetFields(obj, (JsonObject)o["fields"], byHandle);
                db.Load(obj, new Handle(long.Parse((string)o["handle"], NumberStyles.HexNumber, CultureInfo.InvariantCulture)));
            }

            if (root["database"] is JsonObject settings)
                SetFields(db, settings, byHandle);
            db.Filename = fileName;
        }

        private static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(Instance))
                {
                    if (f.GetCustomAttribute<NonStateAttribute>() != null || typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsInitOnly && t == typeof(Database))
                        continue;
                    if (t == typeof(Database) && (f.FieldType == typeof(TransactionManager) || f.FieldType == typeof(ObjectContextManager)))
                        continue;
                    yield return f;
                }
            }
        }

        private static JsonObject Fields(object obj, Type skipBelow)
        {
            var result = new JsonObject();
            foreach (var f in AllFields(obj.GetType()))
                result[f.DeclaringType.Name + "." + f.Name] = Encode(f.GetValue(obj));
            return result;
        }

        private static void SetFields(object obj, JsonObject fields, Dictionary<string, DBObject> byHandle)
        {
            foreach (var f in AllFields(obj.GetType()))
            {
                if (fields.TryGetPropertyValue(f.DeclaringType.Name + "." + f.Name, out var node))
                    f.SetValue(obj, Decode(node, f.FieldType, byHandle));
            }
        }

        private static JsonNode Encode(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string s:
                    return JsonValue.Create(s);
                case bool b:
                    return JsonValue.Create(b);
                case char c:
                    return JsonValue.Create(c.ToString());
                case Enum e:
                    return JsonValue.Create(e.ToString());
                case double d:
                    return JsonValue.Create(d);
                case float f:
                    return JsonValue.Create(f);
                case int or long or short or byte or uint or ulong or ushort or sbyte:
                    return JsonValue.Create(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                case ObjectId id:
                    return new JsonObject { ["$id"] = id.IsNull || id.IsErased ? null : id.Handle.ToString() };
                case Handle h:
                    return JsonValue.Create(h.ToString());
                case DBObject d when d.Database == null:
                    return new JsonObject { ["$type"] = d.GetType().Name, ["fields"] = Fields(d, typeof(DBObject)) };
                case IDictionary dictionary:
                {
                    var a = new JsonArray();
                    foreach (DictionaryEntry e in dictionary)
                        a.Add(new JsonArray(Encode(e.Key), Encode(e.Value)));
                    return new JsonObject { ["$type"] = Name(value.GetType()), ["entries"] = a };
                }

                case IEnumerable list when !(value is ResultBuffer):
                {
                    var a = new JsonArray();
                    foreach (var item in list)
                        a.Add(Encode(item));
                    return new JsonObject { ["$type"] = Name(value.GetType()), ["items"] = a };
                }

                default:
                {
                    var o = new JsonObject { ["$type"] = Name(value.GetType()) };
                    if (value is ResultBuffer rb)
                    {
                        o["items"] = new JsonArray(rb.Select(v => (JsonNode)new JsonArray(JsonValue.Create((int)v.TypeCode), Encode(v.Value), JsonValue.Create(v.Value == null ? null : Name(v.Value.GetType())))).ToArray());
                        return o;
                    }

                    foreach (var f in AllFields(value.GetType()))
                        o[f.Name] = Encode(f.GetValue(value));
                    return o;
                }
            }
        }

        private static object Decode(JsonNode node, Type type, Dictionary<string, DBObject> byHandle)
        {
            if (node == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string))
                return (string)node;
            if (type == typeof(char))
                return ((string)node)[0];
            if (type.IsEnum)
                return Enum.Parse(type, (string)node);
            if (type == typeof(bool))
                return (bool)node;
            if (type == typeof(double))
                return (double)node;
            if (type == typeof(float))
                return (float)node;
            if (type.IsPrimitive)
                return Convert.ChangeType((long)node, type, CultureInfo.InvariantCulture);
            if (type == typeof(Handle))
                return new Handle(long.Parse((string)node, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
            if (Nullable.GetUnderlyingType(type) is Type inner)
                return Decode(node, inner, byHandle);
            if (type == typeof(ObjectId))
            {
                var h = (string)node["$id"];
                return h != null && byHandle.TryGetValue(h, out var o) ? new ObjectId(o) : ObjectId.Null;
            }

            var obj = (JsonObject)node;
            var actual = type;
            if (obj.TryGetPropertyValue("$type", out var typeName))
            {
                var name = (string)typeName;
                actual = typeof(DBObject).Assembly.GetType(typeof(DBObject).Namespace + "." + name)
                         ?? Resolve(name)
                         ?? type;
            }

            if (typeof(DBObject).IsAssignableFrom(actual))
            {
                var d = RuntimeHelpers.GetUninitializedObject(actual);
                SetFields(d, (JsonObject)obj["fields"], byHandle);
                return d;
            }

            if (actual == typeof(ResultBuffer))
            {
                var rb = new ResultBuffer();
                foreach (JsonArray v in (JsonArray)obj["items"])
                {
                    var vt = v[2] == null ? typeof(object) : Resolve((string)v[2]) ?? typeof(string);
                    rb.Add(new TypedValue((int)v[0], Decode(v[1], vt, byHandle)));
                }

                return rb;
            }

            if (typeof(IDictionary).IsAssignableFrom(actual))
            {
                var d = (IDictionary)Activator.CreateInstance(actual);
                var args = actual.GetGenericArguments();
                foreach (JsonArray e in (JsonArray)obj["entries"])
                    d.Add(Decode(e[0], args[0], byHandle), Decode(e[1], args[1] == typeof(object) ? typeof(string) : args[1], byHandle));
                return d;
            }

            if (typeof(IList).IsAssignableFrom(actual) && obj["items"] is JsonArray items)
            {
                var element = actual.IsArray ? actual.GetElementType() : actual.GetGenericArguments().FirstOrDefault() ?? typeof(object);
                var values = items.Select(i => Decode(i, element, byHandle)).ToList();
                if (actual.IsArray)
                {
                    var a = Array.CreateInstance(element, values.Count);
                    for (var i = 0; i < values.Count; i++)
                        a.SetValue(values[i], i);
                    return a;
                }

                var l = (IList)Activator.CreateInstance(actual);
                foreach (var v in values)
                    l.Add(v);
                return l;
            }

            var result = RuntimeHelpers.GetUninitializedObject(actual);
            foreach (var f in AllFields(actual))
            {
                if (obj.TryGetPropertyValue(f.Name, out var v))
                    f.SetValue(result, Decode(v, f.FieldType, byHandle));
            }

            return result;
        }

        private static string Name(Type t) => t.Assembly == typeof(DBObject).Assembly ? t.FullName : t.AssemblyQualifiedName;

        private static Type Resolve(string name) => typeof(DBObject).Assembly.GetType(name) ?? Type.GetType(name);
    }
}
