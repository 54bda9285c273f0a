using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace RenbeRia.Utils
{
    /// <summary>
    /// Именованные строковые значения элемента в хранилище расширения: для каждого имени - своя схема (ее Guid
    /// выводится из имени) с одним строковым полем
    /// </summary>
    public static class ExtParameterExtensions
    {
        private const string FieldName = "Value";

        /// <summary>
        /// Записать значение
        /// </summary>
        public static void SetExtParameter(this Element element, string name, string value)
        {
            var entity = new Entity(GetSchema(name));
            entity.Set(FieldName, value ?? string.Empty);
            element.SetEntity(entity);
        }

        /// <summary>
        /// Прочитать значение; пустая строка, если его нет
        /// </summary>
        public static string GetExtParameter(this Element element, string name)
        {
            var entity = element.GetEntity(GetSchema(name));
            return entity.IsValid() ? entity.Get<string>(FieldName) ?? string.Empty : string.Empty;
        }

        /// <summary>
        /// Удалить значение
        /// </summary>
        public static void DeleteExtParameter(this Element element, string name) => element.DeleteEntity(GetSchema(name));

        /// <summary>
        /// Полное имя значения перечисления: "Тип.Значение" с пространством имен типа
        /// </summary>
        public static string GetFullName(this Enum value) => $"{value.GetType().FullName}.{value}";

        private static Schema GetSchema(string name)
        {
            using var md5 = MD5.Create();
            var guid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name)));
            var schema = Schema.Lookup(guid);
            if (schema != null)
                return schema;
            var builder = new SchemaBuilder(guid);
            builder.SetSchemaName("ExtParameter_" + new string(name.Where(char.IsLetterOrDigit).ToArray()));
            builder.SetReadAccessLevel(AccessLevel.Public);
            builder.SetWriteAccessLevel(AccessLevel.Public);
            builder.AddSimpleField(FieldName, typeof(string));
            return builder.Finish();
        }
    }
}
