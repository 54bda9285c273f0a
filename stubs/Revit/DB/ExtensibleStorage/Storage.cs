// Stand-in of the Revit API for running the add-ins here: extensible storage. Schemas are registered by guid;
// an entity holds values by field name and is kept on an element (a copy on each get and set).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> Registered = new Dictionary<Guid, Schema>();
        private readonly List<Field> _fields;

        internal Schema(SchemaBuilder builder)
        {
            GUID = builder.Guid;
            SchemaName = builder.Name;
            VendorId = builder.Vendor;
            Documentation = builder.Documentation;
            ReadAccessLevel = builder.ReadAccess;
            WriteAccessLevel = builder.WriteAccess;
            _fields = builder.Fields.Select(f => new Field(this, f.Name, f.Type)).ToList();
        }

        public Guid GUID { get; }

        public string SchemaName { get; }

        public string VendorId { get; }

        public string Documentation { get; }

        public AccessLevel ReadAccessLevel { get; }

        public AccessLevel WriteAccessLevel { get; }

        /// <summary>
        /// Always true in this stub, unlike Revit, where a schema with vendor or application read
        /// access grants it only to the matching add-in.
        /// </summary>
        public bool ReadAccessGranted() => true;

        public IList<Field> ListFields() => _fields.ToList();

        public Field GetField(string fieldName) => _fields.FirstOrDefault(f => f.FieldName == fieldName);

        public static Schema Lookup(Guid guid) => Registered.TryGetValue(guid, out var s) ? s : null;

        internal static Schema Register(Schema schema)
        {
            Registered[schema.GUID] = schema;
            return schema;
        }
    }

    public class SchemaBuilder
    {
        internal readonly List<(string Name, Type Type)> Fields = new List<(string, Type)>();

        public SchemaBuilder(Guid guid) => Guid = guid;

        internal Guid Guid { get; }

        internal string Name { get; private set; } = string.Empty;

        internal string Vendor { get; private set; } = string.Empty;

        internal string Documentation { get; private set; } = string.Empty;

        internal AccessLevel ReadAccess { get; private set; } = AccessLevel.Public;

        internal AccessLevel WriteAccess { get; private set; } = AccessLevel.Public;

        public SchemaBuilder SetSchemaName(string schemaName)
        {
            Name = schemaName;
            return this;
        }

        public SchemaBuilder SetVendorId(string vendorId)
        {
            Vendor = vendorId;
            return this;
        }

        public SchemaBuilder SetDocumentation(string documentation)
        {
            Documentation = documentation;
            return this;
        }

        public SchemaBuilder SetReadAccessLevel(AccessLevel readAccessLevel)
        {
            ReadAccess = readAccessLevel;
            return this;
        }

        public SchemaBuilder SetWriteAccessLevel(AccessLevel writeAccessLevel)
        {
            WriteAccess = writeAccessLevel;
            return this;
        }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            Fields.Add((fieldName, fieldType));
            return new FieldBuilder();
        }

        public Schema Finish() => Schema.Lookup(Guid) ?? Schema.Register(new Schema(this));
    }

    public class FieldBuilder
    {
        /// <summary>
        /// The text is ignored in this stub, unlike Revit, which keeps it as the field's
        /// documentation.
        /// </summary>
        public FieldBuilder SetDocumentation(string documentation) => this;
    }

    public class Field
    {
        internal Field(Schema schema, string name, Type type)
        {
            Schema = schema;
            FieldName = name;
            ValueType = type;
        }

        public Schema Schema { get; }

        public string FieldName { get; }

        public Type ValueType { get; }
    }

    public class Entity
    {
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        public Entity()
        {
        }

        public Entity(Schema schema) => Schema = schema;

        public Entity(Guid schemaGuid) => Schema = Schema.Lookup(schemaGuid);

        public Schema Schema { get; }

        public bool IsValid() => Schema != null;

        public T Get<T>(string fieldName) => _values.TryGetValue(fieldName, out var v) && v is T t ? t : default;

        public T Get<T>(Field field) => Get<T>(field.FieldName);

        public void Set<T>(string fieldName, T value)
        {
            if (Schema?.GetField(fieldName) == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException($"The schema has no field \"{fieldName}\".");
            _values[fieldName] = value;
        }

        public void Set<T>(Field field, T value) => Set(field.FieldName, value);

        /// <summary>
        /// The unit is ignored and the value stored as given in this stub, unlike Revit, which
        /// converts it from that unit to internal units.
        /// </summary>
        public void Set<T>(string fieldName, T value, ForgeTypeId unitTypeId) => Set(fieldName, value);

        public void Clear(string fieldName) => _values.Remove(fieldName);

        internal Entity Copy() => new Entity(Schema) { _values = new Dictionary<string, object>(_values) };
    }

    public class DataStorage : Element
    {
        public static DataStorage Create(Document document) => document.AddElement(new DataStorage());
    }
}
