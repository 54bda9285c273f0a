/*
 * Reads data from the Revit document for the finishing tool. It finds rooms of the document, of
 * the active view, picked by the user or selected before the start, and it also reads links,
 * levels, element types, column family names and parameter names by category. Each room query has
 * a twin that wraps the rooms in RoomWrapper. Methods that take no document read the active one
 * through ModPlus.UiApplication, so that must be set first. Queries ending without ToList are
 * deferred and read the document only when they are enumerated.
 */
namespace renreRa.Factories
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.UI.Selection;
    using Helpers;
    using Models;
    using RenbeRia.Models;
    using RenbeRia.Utils;
    using SelectionFilters;

    /// <summary>
    /// Получение данных из документа Revit
    /// </summary>
    public static class RevitDataFactory
    {
        /// <summary>Размещённые помещения документа</summary>
        /// <param name="doc">Документ</param>
        public static IEnumerable<Room> GetAllRooms(Document doc) =>
            new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Rooms)
                .WhereElementIsNotElementType()
                .OfType<Room>()
                .Where(RevitUtils.IsValidRoom);

        /// <summary>Помещения документа</summary>
        /// <param name="doc">Документ</param>
        public static IEnumerable<RoomWrapper> GetAllRoomWrappers(Document doc) => GetAllRooms(doc).Select(r => new RoomWrapper(r));

        /// <summary>Размещённые помещения текущего вида</summary>
        public static IEnumerable<Room> GetRoomsOnView()
        {
            // The active document of the running session is used, not a passed document.
            var uiDoc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument;
            // Only elements visible in the active graphical view are collected, and
            // RevitUtils.IsValidRoom then filters them as in the document-wide query.
            return new FilteredElementCollector(uiDoc.Document, uiDoc.ActiveGraphicalView.Id)
                .OfCategory(BuiltInCategory.OST_Rooms)
                .WhereElementIsNotElementType()
                .OfType<Room>()
                .Where(RevitUtils.IsValidRoom);
        }

        /// <summary>Помещения текущего вида</summary>
        public static IEnumerable<RoomWrapper> GetRoomWrappersOnView() => GetRoomsOnView().Select(r => new RoomWrapper(r));

        /// <summary>Выбор помещений пользователем</summary>
        public static IEnumerable<Room> PickRooms()
        {
            // Rooms can only be clicked where RoomSelectionFilter allows it. Cancelling the pick
            // throws from PickObjects. Because the list is built at once, the pick happens when
            // the method is called, not when its result is enumerated.
            var uiDoc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument;
            // Anything that is not a Room after lookup is dropped by OfType.
            return uiDoc.Selection
                .PickObjects(ObjectType.Element, new RoomSelectionFilter())
                .Select(r => uiDoc.Document.GetElement(r))
                .OfType<Room>()
                .ToList();
        }

        /// <summary>Выбор помещений пользователем</summary>
        public static IEnumerable<RoomWrapper> PickRoomWrappers() => PickRooms().Select(r => new RoomWrapper(r));

        /// <summary>Размещённые помещения среди выбранных до запуска элементов</summary>
        /// <param name="doc">Документ</param>
        public static IList<Room> GetPreSelectedRooms(Document doc) =>
            RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Selection.GetElementIds()
                .Select(doc.GetElement)
                .OfType<Room>()
                .Where(RevitUtils.IsValidRoom)
                .ToList();

        /// <summary>Помещения среди выбранных до запуска элементов</summary>
        /// <param name="doc">Документ</param>
        public static IList<RoomWrapper> GetPreSelectedRoomWrappers(Document doc) =>
            GetPreSelectedRooms(doc).Select(r => new RoomWrapper(r)).ToList();

        /// <summary>Экземпляры связей документа</summary>
        /// <param name="doc">Документ</param>
        public static IEnumerable<RevitLinkInstance> GetRevitLinkInstances(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>();

        /// <summary>Уровни документа по возрастанию отметки</summary>
        /// <param name="doc">Документ</param>
        public static IList<Level> GetLevels(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().OrderBy(l => l.Elevation).ToList();

        /// <summary>Типы перекрытий (полов)</summary>
        /// <param name="doc">Документ</param>
        public static IEnumerable<FloorType> GetFloorTypes(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(FloorType)).Cast<FloorType>();

        /// <summary>Типы потолков</summary>
        /// <param name="doc">Документ</param>
        public static IEnumerable<CeilingType> GetCeilingTypes(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(CeilingType)).Cast<CeilingType>();

        /// <summary>Типы базовых стен</summary>
        /// <param name="doc">Документ</param>
        public static IEnumerable<WallType> GetWallTypes(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(WallType)).Cast<WallType>().Where(t => t.Kind == WallKind.Basic);

        /// <summary>Типы составных стен</summary>
        /// <param name="doc">Документ</param>
        public static IEnumerable<WallType> GetStackedWallTypes(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(WallType)).Cast<WallType>().Where(t => t.Kind == WallKind.Stacked);

        /// <summary>Имена семейств колонн (архитектурных и несущих)</summary>
        /// <param name="doc">Документ</param>
        public static IEnumerable<string> GetColumnNames(Document doc) =>
            new FilteredElementCollector(doc)
                .WherePasses(new LogicalOrFilter(
                    new ElementCategoryFilter(BuiltInCategory.OST_Columns),
                    new ElementCategoryFilter(BuiltInCategory.OST_StructuralColumns)))
                .WhereElementIsElementType()
                .OfType<FamilySymbol>()
                .Select(s => s.FamilyName)
                .Distinct();

        /// <summary>
        /// Стены, присоединённые к концам стены (в её документе, с тем же преобразованием)
        /// </summary>
        /// <param name="wallWrapper">Стена</param>
        public static IEnumerable<WallWrapper> GetBoundWallWrappers(WallWrapper wallWrapper)
        {
            // A wall without a location curve has no ends to join at, so it yields no neighbours.
            if (!(wallWrapper.Wall.Location is LocationCurve locationCurve))
                return Enumerable.Empty<WallWrapper>();
            // Walls joined at either end are collected, with the wall itself excluded and a wall
            // met at both ends kept once. Each neighbour is wrapped with the source wall's
            // transform.
            return new[] { 0, 1 }
                .SelectMany(end => locationCurve.get_ElementsAtJoin(end).Cast<Element>())
                .OfType<Wall>()
                .Where(w => w.Id != wallWrapper.Id)
                .GroupBy(w => w.Id)
                .Select(g => new WallWrapper(g.First(), wallWrapper.Transform))
                .ToList();
        }

        /// <summary>Имена параметров помещений</summary>
        public static IList<CategoryParameterNamesItem> GetRoomParameterNames() => GetParameterNames(BuiltInCategory.OST_Rooms, false);

        /// <summary>Имена параметров перекрытий</summary>
        public static IList<CategoryParameterNamesItem> GetFloorParameterNames() => GetParameterNames(BuiltInCategory.OST_Floors, false);

        /// <summary>Имена текстовых параметров перекрытий</summary>
        public static IList<CategoryParameterNamesItem> GetFloorParameterAsStringNames() => GetParameterNames(BuiltInCategory.OST_Floors, true);

        /// <summary>Имена параметров потолков</summary>
        public static IList<CategoryParameterNamesItem> GetCeilingParameterNames() => GetParameterNames(BuiltInCategory.OST_Ceilings, false);

        /// <summary>Имена текстовых параметров потолков</summary>
        public static IList<CategoryParameterNamesItem> GetCeilingParameterAsStringNames() => GetParameterNames(BuiltInCategory.OST_Ceilings, true);

        /// <summary>Имена параметров стен</summary>
        public static IList<CategoryParameterNamesItem> GetWallParameterNames() => GetParameterNames(BuiltInCategory.OST_Walls, false);

        /// <summary>Имена текстовых параметров стен</summary>
        public static IList<CategoryParameterNamesItem> GetWallParameterAsStringNames() => GetParameterNames(BuiltInCategory.OST_Walls, true);

        /// <summary>
        /// Имена параметров экземпляров и типов категории в текущем документе; только текстовые - если задано
        /// </summary>
        private static IList<CategoryParameterNamesItem> GetParameterNames(BuiltInCategory category, bool onlyString)
        {
            // Names come from instances of the one category in the current document, through
            // ElementApplyFilter.
            var items = ElementApplyFilter.SearchParameterNamesFromInstancesInCurrentDocument(
                new List<RevitBuiltInCategory> { new RevitBuiltInCategory(category) }).ToList();
            // With onlyString false, every found name is returned without checking storage types.
            if (!onlyString)
                return items;

            // For the text-only lists, the category's elements are collected with no instance or
            // type filter, so both instances and types are scanned.
            var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
            var elements = new FilteredElementCollector(doc).OfCategory(category).ToList();
            // A name counts as text when at least one element has a String parameter of that name,
            // and matching is by name only.
            var stringNames = new HashSet<string>(elements
                .SelectMany(e => e.Parameters.Cast<Parameter>())
                .Where(p => p.StorageType == StorageType.String)
                .Select(p => p.Definition.Name));
            // Each category item is rebuilt with only the instance and type parameters whose names
            // are in that set. The category is kept even when both lists end up empty.
            return items
                .Select(i => new CategoryParameterNamesItem(
                    i.Category,
                    i.InstanceParameters.Where(p => stringNames.Contains(p.Name)).ToList(),
                    i.TypeParameters.Where(p => stringNames.Contains(p.Name)).ToList()))
                .ToList();
        }
    }
}
