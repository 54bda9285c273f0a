/*
 * Holds lookup data for one document's view templates. The constructor builds a sorted list of
 * color fill scheme choices and a fixed list of four level choices. Parameter names, group names
 * and per-view-type display orders are filled lazily: the first request asks ViewTemplateUtils and
 * later requests reuse the cached answer. Names are cached by parameter id alone, and orders by
 * view type alone, so the first view asked about sets the answer for all later views. Find maps an
 * id back to an entry of such a list.
 */
namespace mprViewTemplateManager.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.Exceptions;
    using Models;
    using ModPlusAPI;
    using ModPlusAPI.IO;
    using Utils;

    /// <summary>
    /// Данные документа
    /// </summary>
    public class DocumentData
    {
        /// <summary>
        /// Fixed negative ids used as keys for the level choices in Levels, so that Find can match
        /// a stored id back to its labelled entry.
        /// </summary>
        private static readonly ElementId LevelAboveId = new ElementId(-2L);
        private static readonly ElementId AssociatedLevelId = new ElementId(-3L);
        private static readonly ElementId LevelBelowId = new ElementId(-4L);

        private readonly Dictionary<ElementId, string> _paramNames = new Dictionary<ElementId, string>();
        private readonly Dictionary<ElementId, string> _paramGroupNames = new Dictionary<ElementId, string>();

        /// <summary>
        /// One order table per ViewType, shared by all views of that type.
        /// </summary>
        private readonly Dictionary<ViewType, Dictionary<ElementId, int>> _paramOrders =
            new Dictionary<ViewType, Dictionary<ElementId, int>>();

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="DocumentData"/>
        /// </summary>
        /// <param name="doc">Текущий документ</param>
        public DocumentData(Document doc)
        {
            // The category name is computed once per scheme so that sorting and the label use the
            // same value. Schemes are ordered by category name and then by scheme name, using
            // OrdinalStringComparer.
            ColorSchemes = new FilteredElementCollector(doc)
                .OfClass(typeof(ColorFillScheme)).OfType<ColorFillScheme>()
                .Select(e => new
                {
                    Scheme = e,
                    CategoryName = GetCategoryName(doc, e.CategoryId)
                })
                .OrderBy(e => e.CategoryName, new OrdinalStringComparer())
                .ThenBy(e => e.Scheme.Name, new OrdinalStringComparer())
                .Select(e => new NamedElementWrapper(e.Scheme.Id, GetColorSchemeName(doc, e.Scheme, e.CategoryName), e.Scheme.CategoryId))
                .ToList();

            // None of these entries is built as a placeholder (IsEmpty is false), and neither is
            // any ColorSchemes entry, so Find on these lists returns null for an unmatched id.
            Levels = new List<NamedElementWrapper>(4)
            {
                new NamedElementWrapper(AssociatedLevelId, Language.GetItem("t60")),
                new NamedElementWrapper(LevelAboveId, Language.GetItem("t61")),
                new NamedElementWrapper(LevelBelowId, Language.GetItem("t62")),
                new NamedElementWrapper(ElementId.InvalidElementId, Language.GetItem("t63"))
            };
        }

        /// <summary>
        /// Цветовые схемы
        /// </summary>
        public List<NamedElementWrapper> ColorSchemes { get; }

        /// <summary>
        /// Уровни
        /// </summary>
        public List<NamedElementWrapper> Levels { get; }

        /// <summary>
        /// Возвращает название параметра
        /// </summary>
        /// <param name="view">Вид</param>
        /// <param name="paramId">Идентификатор параметра</param>
        /// <returns>Название</returns>
        public string GetParamName(View view, ElementId paramId)
        {
            if (_paramNames.TryGetValue(paramId, out var name))
                return name;

            name = ViewTemplateUtils.GetParamName(view, paramId);
            _paramNames[paramId] = name;
            return name;
        }

        /// <summary>
        /// Возвращает название группы параметров
        /// </summary>
        /// <param name="view">Вид</param>
        /// <param name="paramId">Идентификатор параметра</param>
        /// <returns>Название</returns>
        public string GetParamGroupName(View view, ElementId paramId)
        {
            if (_paramGroupNames.TryGetValue(paramId, out var groupName))
                return groupName;

            groupName = ViewTemplateUtils.GetParamGroupName(view, paramId);
            // The catch-all OtherGroupName is not cached, so later calls for that id ask
            // ViewTemplateUtils again and can still get a specific group.
            if (groupName != ViewTemplateUtils.OtherGroupName)
                _paramGroupNames[paramId] = groupName;
            return groupName;
        }

        /// <summary>
        /// Возвращает порядок отображения параметра
        /// </summary>
        /// <param name="view">Вид</param>
        /// <param name="paramId">Идентификатор параметра</param>
        /// <returns>Позиция</returns>
        public int GetParamOrder(View view, ElementId paramId)
        {
            // The order table is built from whichever view of a given ViewType is passed first.
            if (!_paramOrders.TryGetValue(view.ViewType, out var orders))
            {
                orders = ViewTemplateUtils.GetParamOrder(view);
                _paramOrders[view.ViewType] = orders;
            }

            // Unknown ids get int.MaxValue so they sort after every known parameter.
            return orders.TryGetValue(paramId, out var order) ? order : int.MaxValue;
        }

        /// <summary>
        /// Возвращает значение из коллекции ранее созданных или объект-пустышку
        /// </summary>
        /// <param name="wrappers">Коллекция обёрток</param>
        /// <param name="elementId">Идентификатор элемента Revit</param>
        /// <returns>Обёртка</returns>
        public static NamedElementWrapper Find(IList<NamedElementWrapper> wrappers, ElementId elementId)
        {
            // The first entry with the same id wins; if there is none, the first IsEmpty entry is
            // used, and if that is missing too, the result is null.
            var wrapper = wrappers.FirstOrDefault(w => w.ElementId == elementId);
            if (wrapper == null)
            {
                wrapper = wrappers.FirstOrDefault(w => w.IsEmpty);
            }

            return wrapper;
        }

        /// <summary>
        /// Builds the label. For example, a scheme "Zones" in category "Rooms" becomes "Zones
        /// (Rooms)". For the Areas category with a named area scheme "Gross", it becomes "Zones
        /// (Areas: Gross)". An empty category name gives just "Zones".
        /// </summary>
        private static string GetColorSchemeName(Document doc, ColorFillScheme colorFillScheme, string categoryName)
        {
            if (string.IsNullOrWhiteSpace(categoryName))
                return colorFillScheme.Name;
            // The area scheme is looked up only for the Areas category; if that element is not
            // found, the null-conditional operator gives null and the shorter label is used.
            var areaSchemeName = colorFillScheme.CategoryId == new ElementId(BuiltInCategory.OST_Areas)
                ? doc.GetElement(colorFillScheme.AreaSchemeId)?.Name
                : null;
            return string.IsNullOrWhiteSpace(areaSchemeName) ? $"{colorFillScheme.Name} ({categoryName})" : $"{colorFillScheme.Name} ({categoryName}: {areaSchemeName})";
        }

        private static string GetCategoryName(Document doc, ElementId categoryId)
        {
            try
            {
                var category = Category.GetCategory(doc, categoryId);
                return category?.Name ?? string.Empty;
            }
            catch (ApplicationException)
            {
                // When Revit throws, the category name is empty, so the label falls back to the
                // bare scheme name.
                return string.Empty;
            }
        }
    }
}
