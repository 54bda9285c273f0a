using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace RenbeRia.Utils
{
    /// <summary>
    /// Расширения элементов, категорий и идентификаторов Revit
    /// </summary>
    public static class ElementExtensions
    {
        /// <summary>
        /// Встроенная категория по идентификатору категории (INVALID, если это не встроенная категория)
        /// </summary>
        public static BuiltInCategory ToBuiltInCategory(this ElementId categoryId) =>
            categoryId != null && Enum.IsDefined(typeof(BuiltInCategory), (int)categoryId.Value)
                ? (BuiltInCategory)(int)categoryId.Value
                : BuiltInCategory.INVALID;

        /// <summary>
        /// Категория - заданная встроенная категория
        /// </summary>
        public static bool Is(this Category category, BuiltInCategory builtInCategory) =>
            category != null && category.Id.Value == (long)builtInCategory;

        /// <summary>
        /// Элемент заданной встроенной категории
        /// </summary>
        public static bool Is(this Element element, BuiltInCategory builtInCategory) =>
            element?.Category.Is(builtInCategory) == true;

        /// <summary>
        /// Параметр элемента по идентификатору: GUID общего параметра, имя BuiltInParameter или имя параметра
        /// </summary>
        public static Parameter GetParameterByIdentifier(this Element element, string identifier)
        {
            if (element == null || string.IsNullOrEmpty(identifier))
                return null;
            if (Guid.TryParse(identifier, out var guid))
                return element.get_Parameter(guid);
            if (Enum.TryParse(identifier, out BuiltInParameter builtInParameter) && !int.TryParse(identifier, out _))
                return element.get_Parameter(builtInParameter);
            return element.GetOrderedParameters().FirstOrDefault(p => p.Definition.Name == identifier);
        }

        /// <summary>
        /// Значение параметра строкой: текст, число с единицами документа, целое, имя элемента-ссылки
        /// </summary>
        public static string GetStringValue(this Parameter parameter)
        {
            switch (parameter.StorageType)
            {
                case StorageType.String:
                    return parameter.AsString() ?? string.Empty;
                case StorageType.Double:
                    return parameter.AsValueString() ?? string.Empty;
                case StorageType.Integer:
                    return parameter.AsValueString() ?? parameter.AsInteger().ToString();
                case StorageType.ElementId:
                    var id = parameter.AsElementId();
                    return parameter.Element?.Document.GetElement(id)?.Name ?? id?.ToString() ?? string.Empty;
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Идентификатор отрицательный (встроенные параметры и категории)
        /// </summary>
        public static bool IsNegative(this ElementId id) => id.Value < 0;

        /// <summary>
        /// Записать в элемент строковое значение под именем (расширенное хранилище; нужна открытая транзакция)
        /// </summary>
        /// <param name="element">Элемент</param>
        /// <param name="name">Имя значения (латинские буквы, цифры, "_")</param>
        /// <param name="value">Значение</param>
        public static void SetExtParameter(this Element element, string name, string value)
        {
            var schema = GetExtParameterSchema(name, true);
            var entity = new Entity(schema);
            entity.Set(ExtParameterField, value ?? string.Empty);
            element.SetEntity(entity);
        }

        /// <summary>
        /// Строковое значение, записанное в элемент под именем, или null, если его нет
        /// </summary>
        /// <param name="element">Элемент</param>
        /// <param name="name">Имя значения</param>
        public static string GetExtParameter(this Element element, string name)
        {
            var schema = GetExtParameterSchema(name, false);
            if (schema == null)
                return null;
            var entity = element.GetEntity(schema);
            return entity.IsValid() ? entity.Get<string>(ExtParameterField) : null;
        }

        /// <summary>
        /// Удалить из элемента значение, записанное под именем (нужна открытая транзакция)
        /// </summary>
        /// <param name="element">Элемент</param>
        /// <param name="name">Имя значения</param>
        public static void DeleteExtParameter(this Element element, string name)
        {
            var schema = GetExtParameterSchema(name, false);
            if (schema != null)
                element.DeleteEntity(schema);
        }

        private const string ExtParameterField = "Value";

        /// <summary>
        /// Схема значения с именем: GUID схемы выводится из имени, так что значение находится в любом сеансе
        /// </summary>
        private static Schema GetExtParameterSchema(string name, bool create)
        {
            using var md5 = MD5.Create();
            var guid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("RenbeRia.ExtParameter." + name)));
            var schema = Schema.Lookup(guid);
            if (schema != null || !create)
                return schema;
            var builder = new SchemaBuilder(guid);
            builder.SetSchemaName(name);
            builder.AddSimpleField(ExtParameterField, typeof(string));
            return builder.Finish();
        }
    }
}
