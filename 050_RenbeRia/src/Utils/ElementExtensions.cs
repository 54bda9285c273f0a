using System;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Enums;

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
        /// Идентификатор отрицательный (встроенные параметры и категории)
        /// </summary>
        public static bool IsNegative(this ElementId elementId) => elementId.Value < 0;

        /// <summary>
        /// Идентификатор положительный (элементы документа)
        /// </summary>
        public static bool IsPositive(this ElementId elementId) => elementId.Value > 0;

        /// <summary>
        /// Категория - заданная встроенная категория
        /// </summary>
        public static bool Is(this Category category, BuiltInCategory builtInCategory) =>
            category != null && category.Id.Value == (long)builtInCategory;

        /// <summary>
        /// Идентификатор категории - заданная встроенная категория
        /// </summary>
        public static bool Is(this ElementId categoryId, BuiltInCategory builtInCategory) =>
            categoryId != null && categoryId.Value == (long)builtInCategory;

        /// <summary>
        /// Элемент заданной встроенной категории
        /// </summary>
        public static bool Is(this Element element, BuiltInCategory builtInCategory) =>
            element?.Category.Is(builtInCategory) == true;

        /// <summary>
        /// Элемент заданного типа и встроенной категории
        /// </summary>
        public static bool Is<T>(this Element element, BuiltInCategory builtInCategory)
            where T : Element =>
            element is T && element.Is(builtInCategory);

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
        /// Переопределить графику элемента на виде цветом: линии (проекции и разреза) для <see cref="ColorizeZone.Edges"/>,
        /// сплошную заливку поверхностей и разрезов для <see cref="ColorizeZone.Surfaces"/> и <see cref="ColorizeZone.Zone"/>,
        /// то и другое для <see cref="ColorizeZone.All"/>; прочая графика элемента на виде сохраняется. Нужна открытая транзакция
        /// </summary>
        /// <param name="element">Элемент</param>
        /// <param name="view">Вид</param>
        /// <param name="zone">Что переопределяется</param>
        /// <param name="color">Цвет</param>
        public static void Colorize(this Element element, Autodesk.Revit.DB.View view, ColorizeZone zone, Color color)
        {
            var settings = view.GetElementOverrides(element.Id);
            if (zone == ColorizeZone.All || zone == ColorizeZone.Edges)
            {
                settings.SetProjectionLineColor(color);
                settings.SetCutLineColor(color);
            }

            if (zone != ColorizeZone.Edges)
            {
                var solidFillId = new FilteredElementCollector(element.Document)
                    .OfClass(typeof(FillPatternElement))
                    .Cast<FillPatternElement>()
                    .FirstOrDefault(p => p.GetFillPattern().IsSolidFill)?.Id ?? ElementId.InvalidElementId;
                settings.SetSurfaceForegroundPatternId(solidFillId);
                settings.SetSurfaceForegroundPatternColor(color);
                settings.SetCutForegroundPatternId(solidFillId);
                settings.SetCutForegroundPatternColor(color);
            }

            view.SetElementOverrides(element.Id, settings);
        }
    }
}
