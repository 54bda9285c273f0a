using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using mprContextFilter.Comparison;
using mprContextFilter.Models;
using ModPlusAPI.IO;

namespace mprContextFilter.Utils
{
    /// <summary>
    /// Сборщик объектов в Revit
    /// </summary>
    public static class CollectorUtils
    {
        /// <summary>
        /// Получение списка категорий и типов элементов
        /// </summary>
        /// <param name="viewId"></param>
        /// <returns>Уникальные классов с категориями</returns>
        public static IEnumerable<CategoryElementTypePair> GetCategories(ElementId viewId = null)
        {
            // A null viewId collects from the whole document. Otherwise only elements visible in
            // that view are collected.
            FilteredElementCollector fec = viewId is null
                ? new FilteredElementCollector(RevitInterop.Document)
                : new FilteredElementCollector(RevitInterop.Document, viewId);

            // Element types are excluded, so only instances are grouped. A null category becomes
            // the placeholder wrapper. Pairs are then deduplicated and sorted by category name
            // with OrdinalStringComparer.
            return fec
                .WhereElementIsNotElementType()
                .Select(e => new CategoryElementTypePair(new CategoryWrapper(e.Category), e.GetSystemTypeName()))
                .Distinct(new CategoryElementTypePairEqualityComparer())
                .OrderBy(e => e.Category.Name, new OrdinalStringComparer());
        }

        /// <summary>
        /// Получение списка категорий и типов по набору идентификаторов
        /// </summary>
        /// <param name="elementIds">Коллекция идентификаторов</param>
        /// <returns>Уникальные классов с категориями</returns>
        public static IEnumerable<CategoryElementTypePair> GetCategories(IEnumerable<ElementId> elementIds)
        {
            Document doc = RevitInterop.Document;

            // The result is lazy. Each id is resolved in the active document only when the
            // sequence is enumerated, not when this method returns.
            return elementIds
                .Select(i =>
                {
                    Element element = doc.GetElement(i);
                    return new CategoryElementTypePair(
                        new CategoryWrapper(element.Category),
                        element.GetSystemTypeName());
                })
                .Distinct(new CategoryElementTypePairEqualityComparer())
                .OrderBy(e => e.Category.Name, new OrdinalStringComparer());
        }

        /// <summary>
        /// Получение списка категорий и типов по набору элементов
        /// </summary>
        /// <param name="elements">Коллекция элементов</param>
        /// <returns>Уникальные классов с категориями</returns>
        public static IEnumerable<CategoryElementTypePair> GetCategories(IEnumerable<Element> elements)
        {
            return elements
                .Select(e => new CategoryElementTypePair(new CategoryWrapper(e.Category), e.GetSystemTypeName()))
                .Distinct(new CategoryElementTypePairEqualityComparer())
                .OrderBy(e => e.Category.Name, new OrdinalStringComparer());
        }

        /// <summary>
        /// Получение элементов по категории и имени системного типа элементов
        /// </summary>
        /// <param name="category">Категория</param>
        /// <param name="systemTypeName">Системное имя типа элементов (<see cref="object.GetType()"/>)</param>
        /// <param name="viewId"></param>
        /// <returns>Коллекция элементов одной категории</returns>
        public static IEnumerable<Element> GetElements(CategoryWrapper category, string systemTypeName,
            ElementId viewId = null)
        {
            FilteredElementCollector fec = viewId is null
                ? new FilteredElementCollector(RevitInterop.Document)
                : new FilteredElementCollector(RevitInterop.Document, viewId);

            // Categorized elements are narrowed by category id inside the collector, then by class
            // name. Matching uses the short class name only, so it must equal the value produced
            // by GetSystemTypeName.
            if (category.Id != null)
            {
                return fec.WhereElementIsNotElementType()
                    .OfCategoryId(category.Id)
                    .Where(e => e.GetType().Name == systemTypeName);
            }

            // Uncategorized pairs carry a null Id. They match elements that have no category and
            // the same class name.
            return fec
                .WhereElementIsNotElementType()
                .Where(e => e.Category == null)
                .Where(e => e.GetType().Name == systemTypeName);
        }

        /// <summary>
        /// Получение элементов по применімомк фильтру элементов
        /// </summary>
        /// <param name="elementApplyFilter">Применимый фильтр элементов</param>
        /// <param name="viewId"></param>
        /// <returns></returns>
        public static IEnumerable<Element> GetElements(ElementApplyFilter elementApplyFilter, ElementId viewId = null)
        {
            FilteredElementCollector fec = viewId is null
                ? new FilteredElementCollector(RevitInterop.Document)
                : new FilteredElementCollector(RevitInterop.Document, viewId);

            // Every non-type element in scope is passed to IsMatch, so the cost grows with the
            // number of elements in the document or view.
            return fec.WhereElementIsNotElementType().Where(elementApplyFilter.IsMatch);
        }

        /// <summary>
        /// Получить элементы по фильтру элементов
        /// </summary>
        /// <param name="filterElement">Фильтр элементов</param>
        /// <param name="viewId">Открытый вид</param>
        /// <returns>Колекция элементов, которые попадают под фильтр</returns>
        public static IEnumerable<Element> GetElements(FilterElement filterElement, ElementId viewId)
        {
            // Фильтры видов
            if (filterElement is ParameterFilterElement pfe)
            {
                // Revit evaluates view filters through their element filter, limited to elements
                // visible in viewId.
                // A filter without rules selects every element of its categories.
                ElementFilter elementFilter = pfe.GetElementFilter()
                                              ?? new ElementMulticategoryFilter(pfe.GetCategories());
                return new FilteredElementCollector(RevitInterop.Document, viewId)
                    .WhereElementIsNotElementType()
                    .WherePasses(elementFilter);
            }

            // фильтры
            if (filterElement is SelectionFilterElement sfe)
            {
                // Selection filters return their stored members from the whole document. viewId is
                // not applied here.
                Document doc = RevitInterop.Document;
                return sfe.GetElementIds().Select(doc.GetElement);
            }

            // Any other FilterElement kind yields no elements.
            return Enumerable.Empty<Element>();
        }

        /// <summary>
        /// Получение элементов по категории и имени системного типа элементов из указанной коллекций
        /// </summary>
        /// <param name="category">Категория</param>
        /// <param name="systemTypeName">Системный тип</param>
        /// <param name="elements">Коллекция элементов</param>
        /// <returns>Коллекция элементов одной категории</returns>
        public static IEnumerable<Element> GetElements(CategoryWrapper category, string systemTypeName,
            IEnumerable<Element> elements)
        {
            // The category null check comes first because elements without a category cannot be
            // compared by id.
            if (category.Id != null)
            {
                return elements.Where(
                    e => e.Category is not null && e.Category.Id == category.Id &&
                         e.GetType().Name == systemTypeName);
            }

            return elements.Where(
                e => e.Category is null && e.GetType().Name == systemTypeName);
        }

        /// <summary>
        /// Получение идентификаторов всех элементов на указанном виде
        /// </summary>
        /// <param name="viewId">Id вида</param>
        public static IEnumerable<ElementId> GetAllElementsIds(ElementId viewId)
        {
            // Only ids are collected, so elements are not expanded.
            return new FilteredElementCollector(RevitInterop.Document, viewId)
                .WhereElementIsNotElementType()
                .ToElementIds();
        }

        /// <summary>
        /// Получить все выбранные объекты в текущем документе
        /// </summary>
        /// <returns>Коллекция выбраанных элементов</returns>
        public static IEnumerable<Element> GetSelectedElements()
        {
            Document doc = RevitInterop.Document;
            // Ids are read from the selection immediately. Elements are resolved lazily, when the
            // result is enumerated.
            ICollection<ElementId> ids = RevitInterop.UiDocument.Selection.GetElementIds();

            return ids.Select(doc.GetElement);
        }

        /// <summary>
        /// Получить параметры для элемента
        /// </summary>
        /// <param name="elements">Коллекция выбанных элементов</param>
        /// <returns>Параметры</returns>
        public static IEnumerable<ParameterTransferElement> GetParametersForCategory(IEnumerable<Element> elements)
        {
            // Keys separate instance parameters from type parameters. For shared parameters the
            // key also includes the GUID. Example: a shared "Mark" on an instance gives
            // "instance-Mark-<guid>". Two shared parameters with the same name stay distinct,
            // while non-shared parameters with the same name merge into one entry.
            var dic = new Dictionary<string, ParameterTransferElement>();
            foreach (Element element in elements)
            {
                // Parameters
                foreach (Parameter parameter in element.Parameters)
                {
                    var key = (parameter.IsShared
                        ? $"instance-{parameter.Definition.Name}-{parameter.GUID}"
                        : "instance-" + parameter.Definition.Name);
                    // The first element that contributes a key wins. Later parameters with the
                    // same key are dropped.
                    if (!dic.ContainsKey(key))
                        dic.Add(key, new ParameterTransferElement(parameter, false));
                }

                // Параметры из типа
                Element elementType = element.Document.GetElement(element.GetTypeId());
                // An element without a type yields null here and contributes only its instance
                // parameters.
                if (elementType is not null)
                {
                    foreach (Parameter parameter in elementType.Parameters)
                    {
                        var key = (parameter.IsShared
                            ? $"type-{parameter.Definition.Name}-{parameter.GUID}"
                            : "type-" + parameter.Definition.Name);
                        if (!dic.ContainsKey(key))
                            dic.Add(key, new ParameterTransferElement(parameter, true));
                    }
                }
            }

            // The result is ordered by parameter name. An instance entry and a type entry with the
            // same name both appear.
            return dic.Select(p => p.Value).OrderBy(p => p.Parameter.Definition.Name, new OrdinalStringComparer());
        }

        /// <summary>
        /// Получить все фильтры в документе
        /// </summary>
        /// <returns>Коллекция фильтров видов</returns>
        public static IEnumerable<FilterElement> GetAllFilterElements()
        {
            // OfClass(FilterElement) collects both parameter-based view filters and selection
            // filters.
            FilteredElementCollector fec = new FilteredElementCollector(RevitInterop.Document)
                .WhereElementIsNotElementType()
                .OfClass(typeof(FilterElement));

            return fec
                .OfType<FilterElement>()
                .OrderBy(f => f.Name, new OrdinalStringComparer());
        }

        /// <summary>
        /// Является ли текущий вид пустым
        /// </summary>
        public static bool IsEmptyView()
        {
            var view = RevitInterop.ActiveGraphicalView;

            // No document or no active graphical view counts as an empty view.
            if (!RevitInterop.IsDocumentAvailable || view is null)
                return true;

            // A view whose elements are all uncategorized is also treated as empty. All returns
            // true when the view has no elements at all.
            if (new FilteredElementCollector(RevitInterop.Document, view.Id)
                .WhereElementIsNotElementType()
                .All(e => e.Category is null))
                return true;

            return false;
        }

        /// <summary>
        /// Получить имя системного класса элемента
        /// </summary>
        private static string GetSystemTypeName(this Element element)
        {
            // The runtime class name, such as "Wall" or "FamilyInstance", is the value that
            // GetElements compares against.
            var type = element.GetType();
            return type.Name;
        }
    }
}
