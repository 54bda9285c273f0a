using System;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace RenbeRia.Utils
{
    /// <summary>
    /// Именованные строковые значения, хранимые в элементе (расширенное хранилище Revit): одна схема, одно поле
    /// со всеми значениями элемента в XML
    /// </summary>
    public static class ExtParameterExtensions
    {
        private const string FieldName = "Values";
        /// <summary>
        /// Полное имя значения перечисления: "Тип.Значение" с пространством имен типа
        /// </summary>
        public static string GetFullName(this Enum value) => $"{value.GetType().FullName}.{value}";

        private static readonly Guid SchemaGuid = new Guid("5B4E2A5C-6C0B-4B2D-9F3E-7D1A8C2E4F60");

        /// <summary>
        /// Значение по имени или null, если его нет
        /// </summary>
        public static string GetExtParameter(this Element element, string name) =>
            Read(element).Elements("Value").FirstOrDefault(e => (string)e.Attribute("Name") == name)?.Value;

        /// <summary>
        /// Записать значение (нужна открытая транзакция)
        /// </summary>
        public static void SetExtParameter(this Element element, string name, string value)
        {
            var values = Read(element);
            values.Elements("Value").Where(e => (string)e.Attribute("Name") == name).Remove();
            values.Add(new XElement("Value", new XAttribute("Name", name), value ?? string.Empty));
            Write(element, values);
        }

        /// <summary>
        /// Удалить значение (нужна открытая транзакция)
        /// </summary>
        public static void DeleteExtParameter(this Element element, string name)
        {
            var values = Read(element);
            values.Elements("Value").Where(e => (string)e.Attribute("Name") == name).Remove();
            Write(element, values);
        }

        private static Schema GetSchema()
        {
            var schema = Schema.Lookup(SchemaGuid);
            if (schema != null)
                return schema;
            var builder = new SchemaBuilder(SchemaGuid);
            builder.SetSchemaName("ModPlusExtParameters");
            builder.SetReadAccessLevel(AccessLevel.Public);
            builder.SetWriteAccessLevel(AccessLevel.Public);
            builder.AddSimpleField(FieldName, typeof(string));
            return builder.Finish();
        }

        private static XElement Read(Element element)
        {
            var xml = element.GetEntity(GetSchema()) is { } entity && entity.IsValid() ? entity.Get<string>(FieldName) : null;
            return string.IsNullOrEmpty(xml) ? new XElement("Values") : XElement.Parse(xml);
        }

        private static void Write(Element element, XElement values)
        {
            var entity = new Entity(GetSchema());
            entity.Set(FieldName, values.ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
            element.SetEntity(entity);
        }
    }
}
