// The model file of the Renga runner: a project as JSON (objects with their type, parameters, properties, quantities and text).
namespace RengaHost
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using Renga;
    using Renga.Host;

    /// <summary>
    /// A project as the runner reads and writes it. Objects of the model stand in <see cref="Objects"/>,
    /// those of drawings and assemblies in theirs.
    /// </summary>
    public class ModelFile
    {
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            WriteIndented = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        public List<ObjectData> Objects { get; set; } = new List<ObjectData>();

        public List<ModelData> Drawings { get; set; }

        public List<ModelData> Assemblies { get; set; }

        public List<MaterialData> Materials { get; set; }

        public List<MaterialData> LayeredMaterials { get; set; }

        public class ModelData
        {
            public int Id { get; set; }

            public string Name { get; set; }

            public List<ObjectData> Objects { get; set; } = new List<ObjectData>();
        }

        public class MaterialData
        {
            public int Id { get; set; }

            public int? GroupId { get; set; }

            public string Name { get; set; }
        }

        public class ObjectData
        {
            /// <summary>
            /// Objects without an id are numbered after the highest id in the file.
            /// </summary>
            public int? Id { get; set; }

            public Guid? UniqueId { get; set; }

            /// <summary>
            /// A property name of <see cref="EntityTypes"/> (Wall, Level, ...) or a Guid.
            /// </summary>
            public string Type { get; set; }

            public string Name { get; set; }

            public int? MaterialId { get; set; }

            public int? LayeredMaterialId { get; set; }

            public int? LayeredMaterialGroupId { get; set; }

            public List<ValueData> Parameters { get; set; }

            public List<ValueData> Properties { get; set; }

            public List<ValueData> Quantities { get; set; }

            /// <summary>
            /// Makes a text object: its paragraphs, each a string or a list of tokens.
            /// </summary>
            public List<JsonElement> Text { get; set; }
        }

        public class ValueData
        {
            /// <summary>
            /// A quantity is named by a property name of <see cref="Quantities"/> or a Guid.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// The type without its prefix: String, Int, Double, Bool or None for parameters; String,
            /// Enumeration, Logical, Boolean, Integer, Double, Angle, Area, Length, Mass or Volume for
            /// properties; Count, Length, Area, Volume or Mass for quantities.
            /// </summary>
            public string Type { get; set; }

            /// <summary>
            /// For parameters: ModelObjectReference, Image, ImageFileName, ...; by default the type.
            /// </summary>
            public string ParameterType { get; set; }

            /// <summary>
            /// Parameter and property ids default to a Guid made from the name.
            /// </summary>
            public Guid? Id { get; set; }

            /// <summary>
            /// Null for no value. Lengths in millimetres, areas in m2, volumes in m3, masses in kg,
            /// angles in degrees; a logical value is true, false or "Undefined".
            /// </summary>
            public object Value { get; set; }
        }

        public static Project Load(string path)
        {
            var file = JsonSerializer.Deserialize<ModelFile>(File.ReadAllText(path), _options);
            var project = new Project();
            var allObjects = file.Objects
                .Concat((file.Drawings ?? new()).Concat(file.Assemblies ?? new()).SelectMany(m => m.Objects))
                .ToList();
            var nextId = allObjects.Select(o => o.Id ?? 0).DefaultIfEmpty().Max();
            foreach (var data in allObjects.Where(o => o.Id == null))
                data.Id = ++nextId;

            LoadObjects(project.Model, file.Objects);
            foreach (var drawing in file.Drawings ?? new())
                project.Drawings.Add(LoadObjects(new Model(project, drawing.Id, drawing.Name), drawing.Objects));
            foreach (var assembly in file.Assemblies ?? new())
                project.Assemblies.Add(LoadObjects(new Model(project, assembly.Id, assembly.Name), assembly.Objects));
            foreach (var material in file.Materials ?? new())
                project.Materials.Add(new Material { Id = material.Id, Name = material.Name });
            foreach (var material in file.LayeredMaterials ?? new())
                project.LayeredMaterials.Add(new Material { Id = material.Id, GroupId = material.GroupId ?? 0, Name = material.Name });
            return project;
        }

        public static void Save(Project project, string path) =>
            File.WriteAllText(path, JsonSerializer.Serialize(From(project), _options));

        /// <summary>
        /// The project as the file holds it.
        /// </summary>
        public static ModelFile From(Project project)
        {
            List<ModelData> Models(EntityCollection entities) =>
                Enumerable.Range(0, entities.Count).Select(i => (Model)entities.GetByIndex(i))
                    .Select(m => new ModelData { Id = m.Id, Name = m.Name, Objects = m.Objects.Select(From).ToList() })
                    .ToList();

            return new ModelFile
            {
                Objects = project.Model.Objects.Select(From).ToList(),
                Drawings = Models(project.Drawings),
                Assemblies = Models(project.Assemblies),
                Materials = project.Materials.Select(m => new MaterialData { Id = m.Id, Name = m.Name }).ToList(),
                LayeredMaterials = project.LayeredMaterials.Select(m => new MaterialData { Id = m.Id, GroupId = m.GroupId, Name = m.Name }).ToList()
            };
        }

        private static Model LoadObjects(Model model, List<ObjectData> objects)
        {
            foreach (var data in objects)
            {
                var modelObject = data.Text != null ? new TextObject() : new ModelObject();
                modelObject.Id = data.Id.Value;
                modelObject.UniqueId = data.UniqueId ?? Guid.NewGuid();
                modelObject.ObjectType = TypeId(typeof(EntityTypes), data.Type ?? nameof(EntityTypes.UndefinedObject));
                modelObject.Name = data.Name;
                modelObject.MaterialId = data.MaterialId ?? 0;
                modelObject.LayeredMaterial = new LayeredMaterialIdGroupPair { Id = data.LayeredMaterialId ?? 0, GroupId = data.LayeredMaterialGroupId ?? 0 };
                foreach (var p in data.Parameters ?? new())
                {
                    var valueType = Parse<ParameterValueType>(p.Type);
                    var parameterType = Parse<ParameterType>(p.ParameterType ?? (valueType == ParameterValueType.ParameterValueType_None ? "String" : p.Type));
                    modelObject.Parameters.Add(new Parameter(p.Id ?? NameId("parameter", p.Name), p.Name, valueType, parameterType, Read(p.Value, p.Type)));
                }

                foreach (var p in data.Properties ?? new())
                    modelObject.Properties.Add(new Property(p.Id ?? NameId("property", p.Name), p.Name, Parse<PropertyType>(p.Type), Read(p.Value, p.Type)));
                foreach (var q in data.Quantities ?? new())
                    modelObject.Quantities.Add(TypeId(typeof(Quantities), q.Name), new Quantity(Parse<QuantityType>(q.Type), (double?)Read(q.Value, "Double")));
                foreach (var paragraph in data.Text ?? new())
                {
                    ((TextObject)modelObject).LoadParagraph(paragraph.ValueKind == JsonValueKind.String
                        ? new[] { new RichTextToken { Text = paragraph.GetString() } }
                        : paragraph.Deserialize<RichTextToken[]>(_options));
                }

                model.AddObject(modelObject);
            }

            return model;
        }

        private static ObjectData From(ModelObject o) => new ObjectData
        {
            Id = o.Id,
            UniqueId = o.UniqueId,
            Type = TypeName(typeof(EntityTypes), o.ObjectType),
            Name = o.Name,
            MaterialId = o.MaterialId == 0 ? null : o.MaterialId,
            LayeredMaterialId = o.LayeredMaterial.Id == 0 ? null : o.LayeredMaterial.Id,
            LayeredMaterialGroupId = o.LayeredMaterial.GroupId == 0 ? null : o.LayeredMaterial.GroupId,
            Parameters = o.Parameters.Items.Select(p => new ValueData
            {
                Name = p.Name,
                Type = Unprefixed(p.ValueType),
                ParameterType = Unprefixed(p.ParameterType) == Unprefixed(p.ValueType) ? null : Unprefixed(p.ParameterType),
                Id = p.Id == NameId("parameter", p.Name) ? null : p.Id,
                Value = Written(p.Value)
            }).ToList(),
            Properties = o.Properties.Items.Select(p => new ValueData
            {
                Name = p.Name,
                Type = Unprefixed(p.Type),
                Id = p.Id == NameId("property", p.Name) ? null : p.Id,
                Value = Written(p.Value)
            }).ToList(),
            Quantities = o.Quantities.Select(q => new ValueData
            {
                Name = TypeName(typeof(Quantities), q.Key),
                Type = Unprefixed(q.Value.Type),
                Value = q.Value.Value
            }).ToList(),
            Text = (o as TextObject)?.Paragraphs.Select(p => JsonSerializer.SerializeToElement(p, _options)).ToList()
        };

        /// <summary>
        /// The value of the JSON element as the stand-in holds a value of the type.
        /// </summary>
        private static object Read(object value, string type)
        {
            if (value is not JsonElement element || element.ValueKind == JsonValueKind.Null)
                return null;
            return type switch
            {
                "String" or "Enumeration" => element.GetString(),
                "Int" or "Integer" => element.GetInt32(),
                "Bool" or "Boolean" => element.GetBoolean(),
                "Logical" => element.ValueKind == JsonValueKind.String
                    ? Parse<Logical>(element.GetString())
                    : element.GetBoolean() ? Logical.Logical_True : Logical.Logical_False,
                "None" => null,
                _ => element.GetDouble()
            };
        }

        private static object Written(object value) => value is Logical logical
            ? logical == Logical.Logical_Undefined ? "Undefined" : logical == Logical.Logical_True
            : value;

        private static T Parse<T>(string name) where T : struct, Enum => Enum.Parse<T>(typeof(T).Name + "_" + name, true);

        private static string Unprefixed<T>(T value) where T : Enum => value.ToString().Substring(typeof(T).Name.Length + 1);

        /// <summary>
        /// The Guid held by the static property of the class with the name, or the name read as a Guid.
        /// </summary>
        private static Guid TypeId(Type holder, string name) =>
            (Guid?)holder.GetProperty(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) ?? Guid.Parse(name);

        private static string TypeName(Type holder, Guid id) =>
            holder.GetProperties(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(p => (Guid)p.GetValue(null) == id)?.Name
            ?? id.ToString();

        private static Guid NameId(string kind, string name) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(kind + ":" + name)));
    }
}
