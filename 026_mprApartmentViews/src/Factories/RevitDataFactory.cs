/*
 * Answers read-only queries against a Revit document: floor-plan templates sorted by name, room
 * parameter names, non-template floor plans, the first floor-plan view family type, placed rooms,
 * a room parameter's value as text, and the walls near a given wall. The wall search moves the
 * wall's bounding box into host coordinates and widens it slightly. It collects overlapping walls
 * from the host document, then from each loaded link after mapping the box into that link's own
 * coordinates. The only shared state is the comparer used for sorting names.
 */
namespace mprApartmentViews.Factories
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using RenbeRia;
    using RenbeRia.Models;
    using RenbeRia.Utils;
    using ModPlusAPI.Annotations;
    using ModPlusAPI.IO;
    using Models;
    using View = Autodesk.Revit.DB.View;

    /// <summary>
    /// Фабрика для получения данных из Revit
    /// </summary>
    public static class RevitDataFactory
    {
        /// <summary>
        /// One comparer instance is reused for every template sort, so names are ordered by ordinal
        /// string rules rather than culture rules.
        /// </summary>
        private static readonly OrdinalStringComparer OrdinalStringComparer = new ();

        /// <summary>
        /// Получение шаблонов для планов этажей
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <returns>Список переменных типа <see cref="View"/></returns>
        public static IEnumerable<View> GeViewFloorPlaneTemplates([NotNull] Document doc)
        {
            // The query is lazy, so the document is collected again each time the result is
            // enumerated.
            return new FilteredElementCollector(doc)
                .OfClass(typeof(View))
                .OfType<View>()
                .Where(view => view.IsTemplate && view.ViewType == ViewType.FloorPlan)
                .OrderBy(view => view.Name, OrdinalStringComparer);
        }

        /// <summary>
        /// Получение списка параметров комнат с их категориями
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <returns>Список переменных типа <see cref="CategoryParameterNamesItem"/></returns>
        public static IEnumerable<CategoryParameterNamesItem> GetRoomCategoryParameterNamesItems(Document doc)
        {
            return ElementApplyFilter.SearchParameterNamesFromInstancesInCurrentDocument(
                new List<RevitBuiltInCategory>
                {
                    new (BuiltInCategory.OST_Rooms)
                });
        }

        /// <summary>
        /// Получение списка оберток для стен, которые есть внутри Bounding Box заданной стены
        /// </summary>
        /// <param name="wallWrapper">Обертка для стены</param>
        /// <param name="hostDocument">Документ</param>
        /// <returns>Список стен</returns>
        public static IList<WallWrapper> GetBoundingBoxIntersectedWallWrappers(
            [NotNull] WallWrapper wallWrapper,
            [NotNull] Document hostDocument)
        {
            var result = new List<WallWrapper>();
            // A wall without geometry has no bounding box, and the search then returns an empty
            // list.
            var bbox = wallWrapper.Wall.get_BoundingBox(null);
            if (bbox == null)
                return result;

            // The box is read in the wall's own document coordinates and mapped by the wrapper's
            // Transform, so later steps work in host coordinates.
            var (min, max) = TransformBoundingBox(wallWrapper.Wall.get_BoundingBox(null).Min, wallWrapper.Wall.get_BoundingBox(null).Max, wallWrapper.Transform);
            // The box is widened by one internal unit along its diagonal so that walls that only
            // touch it are still found; for min (0,0,0) and max (3,0,4) the unit diagonal is
            // (0.6,0,0.8), giving min (-0.6,0,-0.8) and max (3.6,0,4.8).
            var direction = (max - min).Normalize();
            min -= direction;
            max += direction;

            // добавляем из основного документа
            CollectIntersectedWalls(hostDocument, min, max, null, wallWrapper, result);

            // добавляем из документов связей
            foreach (var revitLinkInstance in new FilteredElementCollector(hostDocument)
                         .OfClass(typeof(RevitLinkInstance)).OfType<RevitLinkInstance>())
            {
                // A link that is not loaded has no document and is skipped.
                var linkDoc = revitLinkInstance.GetLinkDocument();
                if (linkDoc == null)
                    continue;

                // The inverse of the link's total transform maps the host-space box into the
                // link's coordinates, because the filter runs in the link document.
                var (transformedMin, transformedMax) = TransformBoundingBox(min, max, revitLinkInstance.GetTotalTransform().Inverse);
                CollectIntersectedWalls(linkDoc, transformedMin, transformedMax, revitLinkInstance, wallWrapper, result);
            }

            return result;
        }

        /// <summary>
        /// Получение значения параметра вида помещения
        /// </summary>
        /// <param name="room">Переменная типа <see cref="Room"/></param>
        /// <param name="parameterName">Имя параметра</param>
        /// <returns>Значение параметра</returns>
        public static string GetViewParameterValue(Room room, string parameterName)
        {
            // This takes the first parameter that has a value and an internal definition and
            // matches either by display name or by built-in parameter name.
            var parameter = room.Parameters
                .OfType<Parameter>()
                .Where(x => x.HasValue && x.Definition is InternalDefinition)
                .FirstOrDefault(x => IsMatch(x, parameterName));

            var value = string.Empty;
            if (parameter != null)
            {
                // Non-string parameters are formatted as display text with units, and a null
                // string becomes empty; a missing parameter also yields an empty string.
                value = parameter.StorageType != StorageType.String
                    ? parameter.AsValueString()
                    : parameter.AsString() ?? string.Empty;
            }

            return value;
        }

        /// <summary>
        /// Получение видов этажей
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <returns>Список переменных типа <see cref="View"/></returns>
        public static IEnumerable<View> GetFloorViews(Document doc)
        {
            return new FilteredElementCollector(doc)
                .OfClass(typeof(ViewPlan))
                .OfType<ViewPlan>()
                .Where(view => !view.IsTemplate && view.ViewType == ViewType.FloorPlan);
        }

        /// <summary>
        /// Получение плана этажа типа вида
        /// </summary>
        /// <param name="document">Документ</param>
        /// <returns>Ид элемента</returns>
        public static ElementId GetFloorPlanViewFamilyTypeId([NotNull] Document document)
        {
            var type = new FilteredElementCollector(document)
                .OfClass(typeof(ViewFamilyType))
                .OfType<ViewFamilyType>()
                .FirstOrDefault(type => type.ViewFamily == ViewFamily.FloorPlan);

            // When no floor-plan type exists, InvalidElementId is returned, so callers must check
            // it before creating views.
            return type?.Id ?? ElementId.InvalidElementId;
        }

        /// <summary>
        /// Получение помещений
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <returns>Список переменных типа <see cref="Room"/></returns>
        public static IEnumerable<Room> GetRooms(Document doc)
        {
            // Unplaced rooms have no Location and unenclosed rooms have zero area, so both are
            // dropped.
            return new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Rooms)
                .WhereElementIsNotElementType()
                .OfType<Room>()
                .Where(room => room.Location != null && room.Area > 0);
        }

        private static void CollectIntersectedWalls(
            Document doc,
            XYZ min,
            XYZ max,
            RevitLinkInstance sourceLinkInstance,
            WallWrapper sourceWallWrapper,
            List<WallWrapper> result)
        {
            var linkedWalls = new FilteredElementCollector(doc)
                .OfClass(typeof(Wall))
                .WherePasses(new BoundingBoxIntersectsFilter(
                    new Outline(min, max)))
                .OfType<Wall>();

            foreach (var wall in linkedWalls)
            {
                // The source wall is skipped only inside its own document, because the same Id in
                // another document belongs to a different wall.
                if (doc.Equals(sourceWallWrapper.Wall.Document) && wall.Id == sourceWallWrapper.Wall.Id)
                    continue;

                // Walls found in a link keep their link instance, so the wrapper can relate them
                // back to host coordinates.
                result.Add(sourceLinkInstance == null
                        ? new WallWrapper(wall)
                        : new WallWrapper(wall, sourceLinkInstance));
            }
        }

        private static (XYZ new_min, XYZ new_max) TransformBoundingBox(XYZ min, XYZ max, Transform transform)
        {
            // An identity transform leaves the box unchanged, so the corner work is skipped.
            if (transform.IsIdentity)
                return (min, max);

            // All eight corners are transformed because a rotation can move the extremes to other
            // corners; a 90° turn about Z maps the box (0,0)-(2,1) to corners whose new bounds are
            // (-1,0)-(0,2), while transforming only min and max would give (0,0) and (-1,2).
            var points = new[]
            {
                new XYZ(min.X, min.Y, min.Z),
                new XYZ(max.X, min.Y, min.Z),
                new XYZ(min.X, max.Y, min.Z),
                new XYZ(max.X, max.Y, min.Z),
                new XYZ(min.X, min.Y, max.Z),
                new XYZ(max.X, min.Y, max.Z),
                new XYZ(min.X, max.Y, max.Z),
                new XYZ(max.X, max.Y, max.Z)
            };
            
            var transformedPoints = points.Select(transform.OfPoint).ToList();

            XYZ new_min = new XYZ(
                transformedPoints.Min(p => p.X),
                transformedPoints.Min(p => p.Y),
                transformedPoints.Min(p => p.Z));

            XYZ new_max = new XYZ(
                transformedPoints.Max(p => p.X),
                transformedPoints.Max(p => p.Y),
                transformedPoints.Max(p => p.Z));

            return (new_min, new_max);
        }

        private static bool IsMatch(Parameter parameter, string parameterName)
        {
            // The display name is checked first, so a user-visible name wins over a built-in enum
            // name.
            if (parameter.Definition.Name == parameterName)
                return true;

            // A negative Id marks a built-in parameter, so a caller may also pass the enum name,
            // such as ROOM_NUMBER.
            if (parameter.Id.IsNegative() && parameter.Definition is InternalDefinition definition)
            {
                if (definition.BuiltInParameter.ToString() == parameterName)
                    return true;
            }

            return false;
        }
    }
}
