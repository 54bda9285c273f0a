// The runner's model file: a JSON list of elements (class, name, category, type, level, location, parameters,
// connections) that the Revit stand-in's document is filled from and written back to.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace RevitHost
{
    /// <summary>Reads and writes models; lengths in the file are millimetres, in the document feet.</summary>
    public static class ModelFile
    {
        private const double MmInFt = 304.8;
        private static readonly Type[] ElementTypes = LoadableTypes(typeof(Element).Assembly)
            .Where(t => typeof(Element).IsAssignableFrom(t)).ToArray();

        public static Document Load(Application application, string path)
        {
            var root = JsonNode.Parse(File.ReadAllText(path))!.AsObject();
            var doc = new Document(application)
            {
                Title = (string)root["Title"] ?? Path.GetFileNameWithoutExtension(path),
                PathName = Path.GetFullPath(path)
            };
            var nextId = typeof(Document).GetField("_nextId", BindingFlags.NonPublic | BindingFlags.Instance)!;
            var elements = root["Elements"]?.AsArray() ?? new JsonArray();
            foreach (var node in elements)
            {
                var className = (string)node["Class"];
                var type = ElementTypes.FirstOrDefault(t => t.Name == className)
                           ?? throw new InvalidDataException("No element class " + className);
                var element = (Element)Activator.CreateInstance(type, true);
                if (node["Name"] != null)
                    element.Name = (string)node["Name"];
                if (node["Category"] != null)
                    element.Category = doc.Settings.Categories.get_Item(Enum.Parse<BuiltInCategory>((string)node["Category"]));
                if (node["Elevation"] != null && element is Level level)
                    level.Elevation = (double)node["Elevation"] / MmInFt;
                if (node["Id"] != null)
                    nextId.SetValue(doc, (long)node["Id"]);
                doc.AddElement(element);
                if (node["Type"] != null)
                    element.ChangeTypeId(new ElementId((long)node["Type"]));
                if (node["Level"] != null)
                    element.LevelId = new ElementId((long)node["Level"]);
                if (ReadLocation(node["Location"]) is { } location)
                {
                    location.GetType().GetProperty("Owner", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(location, element);
                    element.Location = location;
                }
                foreach (var p in node["Parameters"]?.AsArray() ?? new JsonArray())
                    AddParameter(element, p);
            }

            nextId.SetValue(doc, AllElements(doc).Select(e => e.Id.Value).DefaultIfEmpty(0).Max() + 1);
            foreach (var node in elements.Where(n => n["ConnectedTo"] != null))
            {
                var element = doc.GetElement(new ElementId((long)node["Id"]));
                foreach (var otherId in node["ConnectedTo"].AsArray().Select(n => (long)n))
                    Connect(element, doc.GetElement(new ElementId(otherId)));
            }

            if (root["ActiveView"] != null)
                doc.ActiveView = doc.GetElement(new ElementId((long)root["ActiveView"])) as View;
            return doc;
        }

        public static void Save(Document doc, string path)
        {
            var elements = new JsonArray();
            foreach (var element in AllElements(doc).OrderBy(e => e.Id.Value))
            {
                var node = new JsonObject { ["Id"] = element.Id.Value, ["Class"] = element.GetType().Name, ["Name"] = element.Name };
                if (element.Category != null)
                    node["Category"] = element.Category.BuiltInCategory.ToString();
                if (element is Level level)
                    node["Elevation"] = Mm(level.Elevation);
                if (element.GetTypeId() != ElementId.InvalidElementId)
                    node["Type"] = element.GetTypeId().Value;
                if (element.LevelId != ElementId.InvalidElementId)
                    node["Level"] = element.LevelId.Value;
                var location = WriteLocation(element.Location);
                if (location != null)
                    node["Location"] = location;
                var parameters = new JsonArray();
                foreach (var p in element.GetOrderedParameters().Where(p => !p.IsReadOnly && p.HasValue))
                    parameters.Add(new JsonObject { ["Name"] = p.Definition.Name, ["Type"] = p.StorageType.ToString(), ["Value"] = JsonValueOf(p) });
                if (parameters.Count > 0)
                    node["Parameters"] = parameters;
                var connected = ConnectedIds(element).Where(id => id > element.Id.Value).ToList();
                if (connected.Count > 0)
                    node["ConnectedTo"] = new JsonArray(connected.Select(id => (JsonNode)id).ToArray());
                elements.Add(node);
            }

            var root = new JsonObject { ["Title"] = doc.Title, ["Elements"] = elements };
            if (doc.ActiveView != null)
                root["ActiveView"] = doc.ActiveView.Id.Value;
            File.WriteAllText(path, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>The types that load here (those that touch WPF don't).</summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>All elements of the document, types and instances.</summary>
        public static IEnumerable<Element> AllElements(Document doc) =>
            ((IEnumerable<Element>)typeof(Document).GetMethod("AllElements", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(doc, null)).ToList();

        /// <summary>What the runner compares: class, name, category, type, level, location, parameters, connections.</summary>
        public static Dictionary<string, string> Describe(Element element)
        {
            var d = new Dictionary<string, string>
            {
                ["Class"] = element.GetType().Name,
                ["Name"] = element.Name,
                ["Category"] = element.Category?.BuiltInCategory.ToString() ?? string.Empty,
                ["Type"] = element.GetTypeId() == ElementId.InvalidElementId ? string.Empty : element.GetTypeId().ToString(),
                ["Level"] = element.LevelId == ElementId.InvalidElementId ? string.Empty : element.LevelId.ToString(),
                ["Location"] = WriteLocation(element.Location)?.ToJsonString() ?? string.Empty,
                ["ConnectedTo"] = string.Join(",", ConnectedIds(element))
            };
            foreach (var p in element.GetOrderedParameters())
                d["Parameter " + p.Definition.Name] = p.HasValue ? Convert.ToString(JsonValueOf(p)?.ToString(), CultureInfo.InvariantCulture) : string.Empty;
            return d;
        }

        private static IEnumerable<long> ConnectedIds(Element element)
        {
            var manager = element is MEPCurve curve ? curve.ConnectorManager : (element as FamilyInstance)?.MEPModel?.ConnectorManager;
            if (manager == null)
                return Enumerable.Empty<long>();
            return manager.Connectors.OfType<Connector>()
                .SelectMany(c => c.AllRefs.OfType<Connector>())
                .Select(c => c.Owner.Id.Value)
                .Where(id => id != element.Id.Value)
                .Distinct()
                .OrderBy(id => id);
        }

        /// <summary>Joins the two nearest free connectors of the elements.</summary>
        private static void Connect(Element a, Element b)
        {
            var pair = Connectors(a).SelectMany(ca => Connectors(b).Select(cb => (ca, cb)))
                .OrderBy(p => p.ca.Origin.DistanceTo(p.cb.Origin))
                .FirstOrDefault();
            if (pair.ca == null)
                throw new InvalidDataException($"No connectors to join between {a.Id} and {b.Id}");
            pair.ca.ConnectTo(pair.cb);
        }

        private static IEnumerable<Connector> Connectors(Element element)
        {
            var manager = element is MEPCurve curve ? curve.ConnectorManager : (element as FamilyInstance)?.MEPModel?.ConnectorManager;
            return manager?.Connectors.OfType<Connector>().Where(c => !c.IsConnected) ?? Enumerable.Empty<Connector>();
        }

        private static Location ReadLocation(JsonNode node)
        {
            if (node == null)
                return null;
            if (node["Point"] != null)
                return new LocationPoint(Xyz(node["Point"]));
            return new LocationCurve(Line.CreateBound(Xyz(node["Start"]), Xyz(node["End"])));
        }

        private static JsonObject WriteLocation(Location location) => location switch
        {
            LocationPoint p => new JsonObject { ["Point"] = Xyz(p.Point) },
            LocationCurve c when c.Curve.IsBound => new JsonObject { ["Start"] = Xyz(c.Curve.GetEndPoint(0)), ["End"] = Xyz(c.Curve.GetEndPoint(1)) },
            _ => null
        };

        private static XYZ Xyz(JsonNode node)
        {
            var a = node.AsArray().Select(n => (double)n / MmInFt).ToArray();
            return new XYZ(a[0], a[1], a.Length > 2 ? a[2] : 0);
        }

        private static JsonArray Xyz(XYZ p) => new JsonArray(Mm(p.X), Mm(p.Y), Mm(p.Z));

        private static double Mm(double ft) => Math.Round(ft * MmInFt, 3);

        private static void AddParameter(Element element, JsonNode p)
        {
            var storageType = Enum.Parse<StorageType>((string)p["Type"] ?? "String");
            object value = storageType switch
            {
                StorageType.Double => (double?)p["Value"],
                StorageType.Integer => (int?)p["Value"],
                StorageType.ElementId => p["Value"] == null ? null : new ElementId((long)p["Value"]),
                _ => (string)p["Value"]
            };
            var name = (string)p["Name"];
            if (Enum.TryParse(name, out BuiltInParameter builtIn) && !int.TryParse(name, out _))
                element.AddParameter(builtIn, storageType, value);
            else
                element.AddParameter(name, storageType, value);
        }

        private static JsonNode JsonValueOf(Parameter p) => p.StorageType switch
        {
            StorageType.Double => JsonValue.Create(p.AsDouble()),
            StorageType.Integer => JsonValue.Create(p.AsInteger()),
            StorageType.ElementId => JsonValue.Create(p.AsElementId().Value),
            _ => JsonValue.Create(p.AsString())
        };
    }
}
