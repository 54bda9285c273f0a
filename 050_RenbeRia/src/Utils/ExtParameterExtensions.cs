using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace RenbeRia.Utils
{
    /// <summary>
    /// Строковые параметры элемента в расширенном хранилище (ExtensibleStorage): одна схема на имя параметра
    /// </summary>
    public static class ExtParameterExtensions
    {
        private const string FieldName = "Value";

        /// <summary>
        /// Значение параметра расширенного хранилища или null, если его нет
        /// </summary>
        /// <param name="element">Элемент</param>
        /// <param name="parameterName">Имя параметра</param>
        public static string GetExtParameter(this Element element, string parameterName)
        {
            var schema = Schema.Lookup(GetGuid(parameterName));
            if (schema == null)
                return null;
            var entity = element.GetEntity(schema);
            return entity.IsValid() ? entity.Get<string>(FieldName) : null;
        }

        /// <summary>
        /// Записать значение параметра расширенного хранилища (нужна открытая транзакция)
        /// </summary>
        /// <param name="element">Элемент</param>
        /// <param name="parameterName">Имя параметра</param>
        /// <param name="value">Значение</param>
        public static void SetExtParameter(this Element element, string parameterName, string value)
        {
            var schema = GetOrCreateSchema(parameterName);
            var entity = new Entity(schema);
            entity.Set(FieldName, value ?? string.Empty);
            element.SetEntity(entity);
        }

        /// <summary>
        /// Удалить параметр расширенного хранилища (нужна открытая транзакция)
        /// </summary>
        /// <param name="element">Элемент</param>
        /// <param name="parameterName">Имя параметра</param>
        public static void DeleteExtParameter(this Element element, string parameterName)
        {
            var schema = Schema.Lookup(GetGuid(parameterName));
            if (schema != null)
                element.DeleteEntity(schema);
        }

        private static Schema GetOrCreateSchema(string parameterName)
        {
            var guid = GetGuid(parameterName);
            var schema = Schema.Lookup(guid);
            if (schema != null)
                return schema;

            // Имя схемы - только буквы, цифры и подчёркивания
            var schemaName = new string(parameterName.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
            var builder = new SchemaBuilder(guid);
            builder.SetSchemaName(char.IsLetter(schemaName.FirstOrDefault()) ? schemaName : "P_" + schemaName);
            builder.SetVendorId("ModPlus");
            builder.SetReadAccessLevel(AccessLevel.Public);
            builder.SetWriteAccessLevel(AccessLevel.Public);
            builder.AddSimpleField(FieldName, typeof(string));
            return builder.Finish();
        }

        // Guid схемы выводится из имени параметра, поэтому одно имя всегда даёт одну схему
        private static Guid GetGuid(string parameterName)
        {
            using (var md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("RenbeRia.ExtParameter:" + parameterName)));
        }
    }
}
