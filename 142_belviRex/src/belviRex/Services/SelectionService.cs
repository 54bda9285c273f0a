/*
 * Collects Revit elements, types, materials, categories, parameter names and linked-model elements
 * from the active document of the ModPlus UI application for parametrization. GetInstances picks
 * one of three sources: the current pick or preselection, the active graphical view, or the whole
 * document. Its result can feed GetTypes, which turns instances into their types. Many instance
 * queries are narrowed by a filter built from the active design option id, while picked elements
 * and link instances are checked one by one through IsInActiveDesignOption. Several methods are
 * lazy iterators or return unevaluated LINQ queries, so their Revit queries run only when the
 * caller enumerates them.
 */
namespace belviRex.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.Exceptions;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using Enums;
    using Models;
    using Models.Collections;
    using Models.Wrappers;
    using belviRex.Models;
    using RenbeRia;
    using RenbeRia.Utils;
    using Autodesk.Revit.DB.Structure;
    using RenbeRia.Models;
    using ModPlusAPI;
    using ModPlusAPI.Exceptions;
    using ModPlusAPI.IO;

    /// <summary>
    /// Service for get selection for parametrization
    /// </summary>
    internal static class SelectionService
    {
        /// <summary>
        /// Builds a new filter on each call from the option id read at that moment, so changing the
        /// active option between calls changes what later queries return.
        /// </summary>
        private static ElementDesignOptionFilter CreateActiveDesignOptionFilter(Document document) => new ElementDesignOptionFilter(GetActiveDesignOptionId(document));

        /// <summary>
        /// ИД активного варианта (все элементы которые не входят в варианты и Main считаются как Main)
        /// </summary>
        /// <param name="document">Документ</param>
        /// <returns>ИД активного варианта</returns>
        public static ElementId GetActiveDesignOptionId(Document document)
        {
            // Any exception from the Revit call is swallowed here and reported as InvalidElementId
            // instead of reaching the caller.
            try
            {
                return DesignOption.GetActiveDesignOptionId(document);
            }
            catch (Exception)
            {
                return ElementId.InvalidElementId;
            }
        }

        /// <summary>
        /// Элемент принадлежит активному варианту или не входит в вариант
        /// </summary>
        public static bool IsInActiveDesignOption(Element element)
        {
            // A null element counts as outside the active option, so IsPickable drops nulls that
            // come back from GetElement.
            if (element == null)
                return false;

            try
            {
                // Elements outside any design option compare as InvalidElementId and always match.
                // Note that an element in the main option is compared by
                // its own option id, not treated as unassigned.
                var elementDesignOptionId = element.DesignOption?.Id ?? ElementId.InvalidElementId;
                return elementDesignOptionId.Equals(ElementId.InvalidElementId)
                       || elementDesignOptionId.Equals(GetActiveDesignOptionId(element.Document));
            }
            catch (Exception)
            {
                // If reading the option fails, the element is kept rather than excluded, which is
                // the opposite of the null case above.
                return true;
            }
        }

        /// <summary>
        /// Вернуть информацию о проекте Revit
        /// </summary>
        /// <returns></returns>
        public static RevitProjectData GetRevitProjectData()
        {
            // Every GlobalParameter of the active document is materialized into a list, so
            // RevitProjectData receives a fixed snapshot together with the ProjectInfo element,
            // which may be null if none was found.
            var gl = new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
                .WhereElementIsNotElementType()
                .OfClass(typeof(GlobalParameter))
                .OfType<GlobalParameter>()
                .ToList();

            return new RevitProjectData(GetProjectInfo(), gl);
        }

        /// <summary>
        /// Collect instances
        /// </summary>
        /// <param name="selectionMode">Опция определения множества элементов для обработки</param>
        /// <returns>The collection of instances</returns>
        public static InstanceCollection GetInstances(SelectionMode selectionMode)
        {
            try
            {
                // The first log entry names the mode before any collection starts, and the second
                // entry records how many instances were found.
                ProcessLog.Info(string.Format(Language.GetItem("msg105"), selectionMode.GetDisplayName()));
                var uiDoc = ModPlus.UiApplication.ActiveUIDocument;
                InstanceCollection models;
                // Pick uses the current selection when there is one and otherwise prompts the
                // user. View and SelectedViews are handled identically here, and both read only
                // the active graphical view; Document scans the whole model.
                if (selectionMode == SelectionMode.Pick)
                {
                    models = PickElements(uiDoc);
                }
                else if (selectionMode == SelectionMode.View || selectionMode == SelectionMode.SelectedViews)
                {
                    // The view-scoped collector returns only elements visible in the active
                    // graphical view; both collector branches drop element types and apply the
                    // active design option filter.
                    models = new InstanceCollection(new FilteredElementCollector(uiDoc.Document, uiDoc.ActiveGraphicalView.Id)
                        .WhereElementIsNotElementType()
                        .WherePasses(CreateActiveDesignOptionFilter(uiDoc.Document)));
                }
                else if (selectionMode == SelectionMode.Document)
                {
                    models = new InstanceCollection(new FilteredElementCollector(uiDoc.Document)
                        .WhereElementIsNotElementType()
                        .WherePasses(CreateActiveDesignOptionFilter(uiDoc.Document)));
                }
                else
                {
                    // Any other enum value is rejected with an exception instead of returning an
                    // empty collection.
                    throw new System.ArgumentOutOfRangeException(nameof(selectionMode), selectionMode, null);
                }

                // The count goes to the log; a null collection would be logged as 0.
                ProcessLog.Info(string.Format(Language.GetItem("msg106"), models?.Count() ?? 0));

                return models;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // Pressing Escape in the pick prompt raises this exception, and it is rethrown as
                // a UserException keyed OperationCanceled so it leaves through the same path as
                // other user messages.
                throw new UserException("OperationCanceled", true, false);
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException ex)
            when (ex.Message == "The active view is non-graphical and does not support capture of the focus for pick operations.")
            {
                throw new UserException(Language.GetItem("msg25"), true, false);
            }
        }

        /// <summary>
        /// Get types by instances
        /// </summary>
        /// <param name="instanceCollection">The instance collection</param>
        /// <param name="filter">The filter</param>
        /// <param name="preFilter"></param>
        /// <returns></returns>
        public static TypeCollection GetTypes(InstanceCollection instanceCollection = null, ElementApplyFilter filter = null, ElementApplyFilter preFilter = null)
        {
            // Null and empty collections both fail this test: null gives null and empty gives
            // true, and neither equals false. Both therefore fall back to every element type in
            // the document.
            if (instanceCollection?.IsEmpty == false)
            {
                var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
                // Wrappers flagged IsFromLink are skipped because the type ids below are resolved
                // only through the host document. Each remaining instance contributes its own type
                // id, so a type shared by three instances is passed three times.
                return new TypeCollection(instanceCollection
                    .OfType<ElementWrapper>()
                    .Where(w => !w.IsFromLink)
                    .Select(w => w.Element)
                    .Select(e => e.GetTypeId() ?? ElementId.InvalidElementId)
                    .Where(id => id != ElementId.InvalidElementId)
                    .Select(doc.GetElement)
                    .Where(e => IsMatch(preFilter, e) && IsMatch(filter, e)));
            }

            // Without instances, every element type in the document is a candidate, narrowed only
            // by the two filters.
            return new TypeCollection(new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
                .WhereElementIsElementType()
                .Where(e => IsMatch(preFilter, e) && IsMatch(filter, e)));
        }

        /// <summary>
        /// Get materials
        /// </summary>
        /// <returns></returns>
        public static MaterialCollection GetMaterials(ElementApplyFilter filter = null, ElementApplyFilter preFilter = null) => new MaterialCollection(
            new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
                .OfCategory(BuiltInCategory.OST_Materials)
                .OfType<Material>()
                .Where(e => IsMatch(preFilter, e) && IsMatch(filter, e)));

        /// <summary>
        /// Get categories of group children
        /// </summary>
        public static IEnumerable<BuiltInCategory> GetCategoriesOfGroupChildren()
        {
            // Category ids from every scanned group are merged into one set, so each category is
            // returned once.
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            var result = new HashSet<BuiltInCategory>();
            var usedTypeIds = new HashSet<ElementId>();
            foreach (Group group in new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_IOSModelGroups)
                .OfType<Group>())
            {
                var groupTypeId = group.GroupType.Id;
                // Only the first group of each group type is read, and later groups of the same
                // type id are skipped.
                if (!usedTypeIds.Add(groupTypeId))
                    continue;
                foreach (var memberId in group.GetMemberIds())
                {
                    // Members without a category are ignored, and each category id is cast
                    // directly to BuiltInCategory.
                    var memberCategory = doc.GetElement(memberId).Category;
                    if (memberCategory != null)
                        result.Add((BuiltInCategory)memberCategory.Id.IntegerValue);
                }
            }

            return result;
        }

        /// <summary>
        /// Get categories of assembly children
        /// </summary>
        public static IEnumerable<BuiltInCategory> GetCategoriesOfAssemblyChildren()
        {
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            var result = new HashSet<BuiltInCategory>();
            var usedTypeNames = new HashSet<string>();
            foreach (AssemblyInstance ai in new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_Assemblies)
                .OfType<AssemblyInstance>())
            {
                // Assemblies are deduplicated by their type name string, not by type id as groups
                // are, so the first assembly found with a given name decides which members are
                // read.
                var assemblyTypeName = ai.AssemblyTypeName;
                if (!usedTypeNames.Add(assemblyTypeName))
                    continue;

                foreach (var memberId in ai.GetMemberIds())
                {
                    var category = doc.GetElement(memberId).Category;
                    if (category != null)
                        result.Add((BuiltInCategory)category.Id.IntegerValue);
                }
            }

            return result;
        }

        /// <summary>
        /// Get categories of family instances
        /// </summary>
        public static IEnumerable<BuiltInCategory> GetCategoriesOfFamilyInstances()
        {
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            var result = new HashSet<BuiltInCategory>();
            // 17.01.2024 Получаем сразу экземпляры, чтобы не фильтровать
            foreach (var element in new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(FamilyInstance)))
            {
                // Collecting by the FamilyInstance class yields instances directly, and each
                // category met is added to the set once.
                var category = element.Category;
                if (category != null)
                    result.Add((BuiltInCategory)category.Id.IntegerValue);
            }

            return result;
        }

        /// <summary>
        /// Get all type parameters with category
        /// </summary>
        public static IEnumerable<CategoryParameterNamesItem> GetTypeParameters()
        {
            // This is a lazy iterator, so the document is read only when enumeration begins, and
            // items are produced one by one.
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            var categories = new HashSet<ElementId>();
            foreach (var element in new FilteredElementCollector(doc)
                .WhereElementIsElementType())
            {
                // For each category, only the first element type met supplies the parameter names.
                // Later types of that category are skipped, so parameters that exist only on those
                // types are not listed.
                if (element.Category is { } category && categories.Add(element.Category.Id))
                {
                    var builtInCategory = (BuiltInCategory)category.Id.IntegerValue;
                    var parameters = new List<string>();
                    // Names keep the order the Parameters set yields them, with no sorting or
                    // duplicate removal.
                    foreach (var parameter in element.Parameters.OfType<Parameter>())
                    {
                        parameters.Add(parameter.Definition.Name);
                    }

                    yield return new CategoryParameterNamesItem(
                        new RevitBuiltInCategory(builtInCategory),
                        new List<string>(),
                        parameters);
                }
            }
        }

        /// <summary>
        /// Get all phases
        /// </summary>
        public static IEnumerable<ElementWrapperLight> GetPhases()
        {
            // Unlike most queries here, no instance or type split and no design option filter is
            // applied, so every element in the phases category is wrapped.
            return new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
                .OfCategory(BuiltInCategory.OST_Phases)
                .Select(e => new ElementWrapperLight(e));
        }

        /// <summary>
        /// Получить элементы из связей
        /// </summary>
        /// <param name="categoriesFromLinks">Категории для поиска в связях</param>
        /// <param name="filterTypeIds">ИД типов связей для фильтра элементов, устанавоенных через тип</param>
        /// <returns></returns>
        public static IEnumerable<ElementWrapper> GetElementsFromLinks(
            IList<BuiltInCategory> categoriesFromLinks,
            List<ElementId> filterTypeIds)
        {
            // This is a lazy iterator: nothing here runs until the result is enumerated, including
            // the removal below. A null category list yields nothing.
            if (categoriesFromLinks != null)
            {
                #region Ограничения

                // Sheets, materials, views and phases are removed from the caller's own list, in
                // place. The loop walks backward so RemoveAt does not shift indices still to be
                // visited; for example, [Walls, Views, Doors] becomes [Walls, Doors].
                for (var i = categoriesFromLinks.Count - 1; i >= 0; i--)
                {
                    switch (categoriesFromLinks[i])
                    {
                        case BuiltInCategory.OST_Sheets:
                        case BuiltInCategory.OST_Materials:
                        case BuiltInCategory.OST_Views:
                        case BuiltInCategory.OST_Phases:
                            {
                                categoriesFromLinks.RemoveAt(i);
                                break;
                            }
                    }
                }

                #endregion

                // If no categories remain, no links are scanned, and an empty list never reaches
                // ElementMulticategoryFilter.
                if (categoriesFromLinks.Any())
                {
                    var uiDoc = ModPlus.UiApplication.ActiveUIDocument;

                    var filter = new ElementMulticategoryFilter(categoriesFromLinks);
                    foreach (var revitLinkInstance in new FilteredElementCollector(uiDoc.Document)
                                 .WhereElementIsNotElementType()
                                 .OfCategory(BuiltInCategory.OST_RvtLinks)
                                 .OfClass(typeof(RevitLinkInstance))
                                 .OfType<RevitLinkInstance>())
                    {
                        // A null or empty id list means every link instance is scanned; otherwise
                        // an instance is scanned only when its link type id is in the list.
                        if (filterTypeIds != null && filterTypeIds.Count > 0)
                        {
                            if (!filterTypeIds.Contains(revitLinkInstance.GetTypeId()))
                                continue;
                        }

                        // Link instances placed in a non-active design option are skipped, using
                        // the same check as picked elements.
                        if (!IsInActiveDesignOption(revitLinkInstance))
                            continue;

                        // GetLinkDocument returns null for a link that is not loaded, and such
                        // links contribute nothing.
                        var linkDoc = revitLinkInstance.GetLinkDocument();
                        if (linkDoc != null)
                        {
                            // Elements inside the linked document are not design-option filtered.
                            // Each one is wrapped together with the link instance it was reached
                            // through.
                            foreach (var element in new FilteredElementCollector(linkDoc)
                                         .WhereElementIsNotElementType()
                                         .WherePasses(filter)
                                         .Select(e => new ElementWrapper(e, revitLinkInstance)))
                            {
                                yield return element;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Получить категории для поиска в связях 
        /// </summary>
        public static IEnumerable<BuiltInCategory> GetCategoriesForCollectFromLinks(
            Strategy strategy,
            IEnumerable<Rule> rules) => rules.SelectMany(r => r.GetSourceCategories(strategy).Concat(r.GetTargetCategories(strategy)))
            .Select(c => c.SourceBuiltInCategory);

        /// <summary>
        /// Загрузить сохранённые 
        /// </summary>
        public static List<ElementId> LoadSavedLinkTypeIds(Document document)
        {
            // Saved ids come from DataStorageService as one comma-separated string; a null or
            // empty string yields an empty list.
            var result = new List<ElementId>();

            var s = new DataStorageService().Load(document);
            if (string.IsNullOrEmpty(s))
                return result;

            foreach (var sValue in s.Split(','))
            {
                // Pieces that do not parse as numbers are skipped silently; for "12,x,34" the
                // result holds ids 12 and 34.
                if (long.TryParse(sValue, out var longValue))
                {
                    result.Add(new ElementId((int)longValue));
                }
            }

            return result;
        }

        /// <summary>
        /// Вернуть размещённые помещения указанной категории
        /// </summary>
        public static IEnumerable<ElementWrapper> GetPlacedSpatialElements(BuiltInCategory category)
        {
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            // Elements without a Location are dropped, which is how this method keeps only placed
            // spatial elements. Invalid objects are dropped too, and the Where clauses run only
            // when the result is enumerated.
            return new FilteredElementCollector(doc)
                .OfClass(typeof(SpatialElement))
                .OfCategory(category)
                .WherePasses(CreateActiveDesignOptionFilter(doc))
                .Where(e => e.IsValidObject && e.Location != null).Select(e => new ElementWrapper(e));
        }

        /// <summary>
        /// Вернуть все помещения
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<ElementWrapper> GetAllSpatialElements()
        {
            var uiDoc = ModPlus.UiApplication.ActiveUIDocument;
            // Same source as GetPlacedSpatialElements but across all categories and without the
            // Location check, so unplaced spatial elements are included.
            return new FilteredElementCollector(uiDoc.Document)
                .WhereElementIsNotElementType()
                .OfClass(typeof(SpatialElement))
                .WherePasses(CreateActiveDesignOptionFilter(uiDoc.Document))
                .Where(e => e.IsValidObject)
                .Select(e => new ElementWrapper(e));
        }

        /// <summary>
        /// Вернуть элементы в документе или на активном виде
        /// </summary>
        /// <param name="searchInDocument">Искать в документе или на виде</param>
        /// <returns></returns>
        public static IEnumerable<Element> GetElementsForProcessing(bool searchInDocument)
        {
            var uiDoc = ModPlus.UiApplication.ActiveUIDocument;
            // The ternary builds only one collector, so the active graphical view is read only
            // when searching the view.
            var collector = searchInDocument
                ? new FilteredElementCollector(uiDoc.Document)
                : new FilteredElementCollector(uiDoc.Document, uiDoc.ActiveGraphicalView.Id);
            return collector.WhereElementIsNotElementType().WherePasses(CreateActiveDesignOptionFilter(uiDoc.Document));
        }

        /// <summary>
        /// Вернуть элементы из документа указанных категорий
        /// </summary>
        public static IEnumerable<Element> GetElementsOfCategories(ICollection<BuiltInCategory> categories)
        {
            // Null and empty inputs both return an empty array, so ElementMulticategoryFilter
            // never receives an empty list.
            if (categories is not { Count: > 0 })
                return Array.Empty<Element>();

            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            return new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .WherePasses(new ElementMulticategoryFilter(categories))
                .WherePasses(CreateActiveDesignOptionFilter(doc));
        }

        /// <summary>
        /// Найти элементы по имени в указанном документе
        /// </summary>
        public static IEnumerable<Element> FindElementsByName(Document document, string name)
        {
            // This is a lazy iterator that yields all matching instances first, then matching
            // element types. Names are compared ordinally ignoring case, and nothing is
            // deduplicated between the two passes.
            foreach (var instance in new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .Where(e => e.IsValidObject && e.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                yield return instance;
            }

            foreach (var type in new FilteredElementCollector(document)
                .WhereElementIsElementType()
                .Where(e => e.IsValidObject && e.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                yield return type;
            }
        }

        /// <summary>
        /// Вернуть типы связей
        /// </summary>
        public static IEnumerable<RevitLinkTypeWrapper> GetRevitLinkTypes() => new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
            .WhereElementIsElementType()
            .OfClass(typeof(RevitLinkType))
            .OfType<RevitLinkType>()
            .Select(t => new RevitLinkTypeWrapper(t));

        /// <summary>
        /// Вернуть параметры информации о проекте
        /// </summary>
        public static IEnumerable<DisplayParameter> GetProjectInfoParameterNames()
        {
            // Without a ProjectInfo element an empty array is returned; otherwise every parameter
            // is wrapped and sorted by display name.
            var pi = GetProjectInfo();
            if (pi != null)
            {
                return pi.Parameters.OfType<Parameter>()
                    .Select(p => new DisplayParameter(p))
                    .OrderBy(d => d.Name, new OrdinalStringComparer());
            }

            return Array.Empty<DisplayParameter>();
        }

        /// <summary>
        /// Вернуть параметры глобальных параметров
        /// </summary>
        public static IEnumerable<DisplayParameter> GetGlobalParameterNames()
        {
            // Only the names of global parameters are carried, not their values, and they are
            // sorted with the same comparer as project information parameters.
            return new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
                .WhereElementIsNotElementType()
                .OfClass(typeof(GlobalParameter))
                .OfType<GlobalParameter>()
                .Select(gp => new DisplayParameter(gp.Name))
                .OrderBy(d => d.Name, new OrdinalStringComparer());
        }

        /// <summary>
        /// Вернуть элементы типа <see cref="Floor"/>
        /// </summary>
        public static IEnumerable<ElementWrapper> GetFloors()
        {
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            // Returns Floor instances in the active design option, and the query runs only when it
            // is enumerated.
            return new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(Floor))
                .WherePasses(CreateActiveDesignOptionFilter(doc))
                .Select(e => new ElementWrapper(e));
        }

        /// <summary>
        /// Вернуть уровни для обработки
        /// </summary>
        public static IEnumerable<ElementWrapper> GetLevelsForProcessing(SelectionMode selectionMode)
        {
            // Document mode collects every level, while Pick and any other mode get an empty
            // array. Levels are not design-option filtered in any branch.
            UIDocument uidoc = ModPlus.UiApplication.ActiveUIDocument;

            // For document
            if (selectionMode == SelectionMode.Document)
                return CollectLevels(uidoc.Document, null);

            // For view or selected views
            if (selectionMode is SelectionMode.View or SelectionMode.SelectedViews)
            {
                var activeView = uidoc.ActiveGraphicalView;
                // Levels are collected from the active graphical view into a list so the plan's
                // own level can be appended below.
                var levelWrappers = CollectLevels(uidoc.Document, activeView.Id);

                // На плане, привязанном к уровню, собираем также сам уровень активного вида
                if (activeView is ViewPlan viewPlan && viewPlan.GenLevel is Level viewLevel)
                    levelWrappers.Add(new ElementWrapper(viewLevel));

                return levelWrappers;
            }

            return Array.Empty<ElementWrapper>();
        }

        /// <summary>
        /// Проверка - имеются ли предварительно выбранные элементы
        /// </summary>
        /// <returns></returns>
        public static bool HasPreSelectedElements() => ModPlus.UiApplication.ActiveUIDocument.Selection.GetElementIds().Count > 0;

        /// <summary>
        /// An existing selection takes priority and no prompt is shown. Only when nothing is
        /// selected does PickObjects ask the user, and cancelling that prompt is handled in
        /// GetInstances.
        /// </summary>
        private static InstanceCollection PickElements(UIDocument uiDoc)
        {
            var selectedElementIds = uiDoc.Selection.GetElementIds();
            if (selectedElementIds.Any())
            {
                return new InstanceCollection(selectedElementIds
                    .Select(uiDoc.Document.GetElement)
                    .Where(IsPickable));
            }

            var selection = uiDoc.Selection.PickObjects(ObjectType.Element);
            return new InstanceCollection(selection
                .Select(uiDoc.Document.GetElement)
                .Where(IsPickable));
        }

        /// <summary>
        /// Levels pass whatever their design option; other elements must be in the active option or
        /// in none, and null elements fail.
        /// </summary>
        private static bool IsPickable(Element element) => element is Level || IsInActiveDesignOption(element);

        /// <summary>
        /// A null view id selects the whole document; otherwise only levels visible in that view
        /// are returned. The list is materialized so callers can add to it.
        /// </summary>
        private static List<ElementWrapper> CollectLevels(Document document, ElementId viewId)
        {
            var collector = viewId != null
                ? new FilteredElementCollector(document, viewId)
                : new FilteredElementCollector(document);

            return collector.WhereElementIsNotElementType()
                .OfClass(typeof(Level))
                .Select(e => new ElementWrapper(e)).ToList();
        }

        /// <summary>
        /// A null filter, or one whose IsEmpty returns true, matches every element; only a
        /// non-empty filter is consulted.
        /// </summary>
        private static bool IsMatch(ElementApplyFilter filter, Element element) => filter == null || filter.IsEmpty() || filter.IsMatch(element);

        /// <summary>
        /// Получить информацию о проекте
        /// </summary>
        /// <returns></returns>
        private static ProjectInfo GetProjectInfo()
        {
            // Returns the first ProjectInfo element the collector finds, or null if there is none.
            return new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
                .WhereElementIsNotElementType()
                .OfClass(typeof(ProjectInfo))
                .OfType<ProjectInfo>()
                .FirstOrDefault();
        }
    }
}
