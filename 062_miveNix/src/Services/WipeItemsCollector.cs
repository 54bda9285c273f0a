/*
 * Builds the item lists for selective cleanup by running filtered element collectors over the
 * document, wrapping each hit in a model type and ordering the result, mostly by name. Where a
 * flag needs document-wide knowledge, such as parameter values, applied filters or sheet
 * placement, the method first gathers ids into a hash set and then tests each item against it. The
 * returned sequences are lazy, so most of the work happens when the caller enumerates them.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using miveNix.Models;

namespace miveNix.Services
{
    /// <summary>
    /// Сбор элементов документа для списков очистки
    /// </summary>
    public static class WipeItemsCollector
    {
        /// <summary>
        /// Параметры проекта: параметры документа, привязанные к категориям
        /// </summary>
        public static IEnumerable<ProjectParameter> GetProjectParameters(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(ParameterElement)).Cast<ParameterElement>()
                .Where(p => !(p is GlobalParameter) && doc.ParameterBindings.Contains(p.GetDefinition()))
                .Select(p => new ProjectParameter(p))
                .OrderBy(p => p.Name);

        /// <summary>
        /// Общие параметры документа
        /// </summary>
        public static IEnumerable<SharedParameter> GetSharedParameters(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(SharedParameterElement)).Cast<SharedParameterElement>()
                .Select(p => new SharedParameter(p, doc.ParameterBindings.Contains(p.GetDefinition())))
                .OrderBy(p => p.Name);

        /// <summary>
        /// Неиспользуемые общие параметры: не привязанные к категориям и без значений у элементов
        /// </summary>
        public static IEnumerable<SharedParameter> GetUnusedSharedParameters(Document doc)
        {
            // Collects the GUIDs of shared parameters that hold a value on any element. The two
            // collectors together cover both instances and types.
            var withValues = new FilteredElementCollector(doc).WhereElementIsNotElementType()
                .Concat(new FilteredElementCollector(doc).WhereElementIsElementType())
                .SelectMany(e => e.Parameters.Cast<Parameter>())
                .Where(p => p.IsShared && p.HasValue)
                .Select(p => p.GUID)
                .ToHashSet();
            // A parameter is listed only if it is neither bound to categories nor present in that
            // set. For example, an unbound parameter whose GUID has a value on a single type is
            // left out.
            return GetSharedParameters(doc).Where(p => !p.IsBound && !withValues.Contains(p.Guid));
        }

        /// <summary>
        /// Фильтры видов с признаком применения на видах и шаблонах
        /// </summary>
        public static IEnumerable<ViewFilter> GetViewFilters(Document doc)
        {
            // Only views that allow graphics overrides are asked for their filters. The set then
            // holds each filter id applied on any such view or template.
            var used = new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.View)).Cast<Autodesk.Revit.DB.View>()
                .Where(v => v.AreGraphicsOverridesAllowed())
                .SelectMany(v => v.GetFilters())
                .ToHashSet();
            // Every filter element is listed, and its used flag is a lookup in that set.
            return new FilteredElementCollector(doc).OfClass(typeof(FilterElement)).Cast<FilterElement>()
                .Select(f => new ViewFilter(f, used.Contains(f.Id)))
                .OrderBy(f => f.Name);
        }

        /// <summary>
        /// Спецификации с признаком размещения на листах
        /// </summary>
        public static IEnumerable<Schedule> GetSchedules(Document doc)
        {
            // Holds the ids of schedules that have at least one sheet instance. A schedule placed
            // on several sheets still appears once.
            var placed = new FilteredElementCollector(doc).OfClass(typeof(ScheduleSheetInstance))
                .Cast<ScheduleSheetInstance>()
                .Select(s => s.ScheduleId)
                .ToHashSet();
            // Schedule templates are excluded.
            return new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>()
                .Where(s => !s.IsTemplate)
                .Select(s => new Schedule(s, placed.Contains(s.Id)))
                .OrderBy(s => s.Name);
        }

        /// <summary>
        /// Неразмещенные или неокруженные помещения
        /// </summary>
        public static IEnumerable<SpatialElementWrapper> GetUnplacedRooms(Document doc) => GetUnplaced<Room>(doc);

        /// <summary>
        /// Неразмещенные или неокруженные зоны
        /// </summary>
        public static IEnumerable<SpatialElementWrapper> GetUnplacedAreas(Document doc) => GetUnplaced<Area>(doc);

        /// <summary>
        /// Неразмещенные или неокруженные пространства
        /// </summary>
        public static IEnumerable<SpatialElementWrapper> GetUnplacedSpaces(Document doc) => GetUnplaced<Space>(doc);

        /// <summary>
        /// Образцы линий с местами их использования (поиск в элементах видов - по настройке)
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <param name="isSearchInElements">Искать переопределения элементов на видах</param>
        public static IEnumerable<LinePatternWrapper> GetLinePatterns(Document doc, bool isSearchInElements)
        {
            // One scanner and one message builder serve every pattern.
            var scanner = new LinePatternUsageScanner(doc);
            var messageBuilder = new LinePatternMessageBuilder();
            // Patterns are fetched and sorted up front, then scanned one at a time as the caller
            // enumerates.
            foreach (var linePattern in new FilteredElementCollector(doc).OfClass(typeof(LinePatternElement))
                         .Cast<LinePatternElement>().OrderBy(l => l.Name).ToList())
            {
                scanner.Scan(linePattern.Id, isSearchInElements);
                // Usages are read right after this pattern's scan, and ToList copies the messages
                // before the next scan runs.
                yield return new LinePatternWrapper(linePattern, scanner.Usages.Select(messageBuilder.Message).ToList());
            }
        }

        /// <summary>
        /// Shared by the room, area and space lists. It keeps elements with no location (unplaced)
        /// or with an area of zero or less (placed but not enclosed), ordered by number, then by
        /// name.
        /// </summary>
        private static IEnumerable<SpatialElementWrapper> GetUnplaced<T>(Document doc)
            where T : SpatialElement =>
            new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>()
                .Where(e => e.Location == null || e.Area <= 0)
                .Select(e => new SpatialElementWrapper(e))
                .OrderBy(e => e.Number).ThenBy(e => e.Name);
    }
}
