/*
 * Caches the door and window instances of a Revit document for callers that ask for them
 * repeatedly. GetDoorsAndWindows collects the doors and windows of the host document or a linked
 * one, wraps each in OpeningWrapper and keeps only those that have help lines.
 * GetDoorsAndWindowsOfCurtainWalls keeps only openings whose host resolves, through
 * GetCurtainHost, to a curtain wall or curtain system and that have a room on some phase.
 * Panel-to-owner maps are built once per document and reused by that host resolution. Every cache
 * lives as long as the instance, and Dispose releases the shared category filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using dorsaNix.Enums;
using dorsaNix.Models;
using dorsaNix.Utils;

namespace dorsaNix.Services
{
    /// <summary>
    /// Хранилище дверей и окон
    /// </summary>
    public class DoorsAndWindowsStorage : IDisposable
    {
        /// <summary>
        /// Results of GetDoorsAndWindows, keyed by the document hash or by the document hash plus
        /// the link instance hash, with each opening paired with its help lines.
        /// </summary>
        private readonly Dictionary<int, List<Tuple<OpeningWrapper, List<Line>>>> _storage;
        /// <summary>
        /// Curtain-wall openings per scope. A second call with the same scope returns the stored
        /// list without collecting again.
        /// </summary>
        private readonly Dictionary<ViewOrModel, List<OpeningWrapper>> _doorsAndWindowsOfCurtainWalls;
        /// <summary>
        /// Per-document map from a curtain panel id to the wall or curtain system whose grid holds
        /// that panel, filled by GetCurtainPanelsOwners.
        /// </summary>
        private readonly Dictionary<int, Dictionary<ElementId, HostObject>> _curtainPanelsOwners;
        /// <summary>
        /// Shared by both queries, and passes only elements of the door and window categories.
        /// </summary>
        private readonly ElementMulticategoryFilter _filter;

        public DoorsAndWindowsStorage()
        {
            _storage = new Dictionary<int, List<Tuple<OpeningWrapper, List<Line>>>>();
            _doorsAndWindowsOfCurtainWalls = new Dictionary<ViewOrModel, List<OpeningWrapper>>();
            _curtainPanelsOwners = new Dictionary<int, Dictionary<ElementId, HostObject>>();

            _filter = new ElementMulticategoryFilter(
                new List<BuiltInCategory> { BuiltInCategory.OST_Doors, BuiltInCategory.OST_Windows });
        }

        /// <summary>
        /// Получение списка экземпляров семейств дверей и окон
        /// </summary>
        /// <param name="doc">Вызывающий документ</param>
        /// <param name="revitLinkInstance">Экземпляр связи, в которой будет происходить поиск. Опционально</param>
        public List<Tuple<OpeningWrapper, List<Line>>> GetDoorsAndWindows(Document doc, RevitLinkInstance revitLinkInstance)
        {
            // Without a link the key is the document hash alone. With a link the two hash codes
            // are added, so one linked document seen through two link instances gets two entries.
            int key = revitLinkInstance == null
                ? doc.GetHashCode()
                : doc.GetHashCode() + revitLinkInstance.GetHashCode();
            if (_storage.TryGetValue(key, out var openings))
                return openings;

            // The design option is taken from the active document even when doc is a linked one.
            var activeOptId = DesignOption.GetActiveDesignOptionId(RevitInterop.Document);

            var designOptionFilter = new ElementDesignOptionFilter(activeOptId);

            openings = new List<Tuple<OpeningWrapper, List<Line>>>();

            // Nested instances, which have SuperComponent set, are left out, and so are instances
            // with neither a location nor a bounding box.
            var familyInstances = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .WherePasses(_filter)
                .WherePasses(designOptionFilter)
                .OfClass(typeof(FamilyInstance))
                .OfType<FamilyInstance>()
                .Where(f => f.Location != null || f.get_BoundingBox(null) != null)
                .Where(f => f.SuperComponent == null);

            foreach (var fi in familyInstances)
            {
                var opening = new OpeningWrapper(fi, revitLinkInstance);

                // Openings whose wrapper produced no help lines are dropped.
                if (opening.HelpLines.Count == 0)
                    continue;

                openings.Add(new Tuple<OpeningWrapper, List<Line>>(opening, opening.HelpLines));
            }

            // The list is cached even when empty, so the collector runs once per key.
            _storage.Add(key, openings);

            return openings;
        }

        /// <summary>
        /// Получить двери и окна, имеющие отношение к стенам, которые расположены в витражных панелях
        /// </summary>
        /// <param name="scope">Оьбласть видимости</param>
        public IEnumerable<OpeningWrapper> GetDoorsAndWindowsOfCurtainWalls(ViewOrModel scope)
        {
            if (_doorsAndWindowsOfCurtainWalls.TryGetValue(scope, out var result))
                return result;

            var activeOptId = DesignOption.GetActiveDesignOptionId(RevitInterop.Document);
            var designOptionFilter = new ElementDesignOptionFilter(activeOptId);

            result = new List<OpeningWrapper>();

            var collector = GetCollector(scope)
                .WhereElementIsNotElementType()
                .WherePasses(_filter)
                .WherePasses(designOptionFilter)
                .OfClass(typeof(FamilyInstance));

            foreach (var fi in collector.OfType<FamilyInstance>())
            {
                // Only instances whose host chain ends at a curtain wall or curtain system go on;
                // GetCurtainHost returns null for every other host.
                var host = GetCurtainHost(fi.Host);
                if (host == null)
                    continue;
                // No link instance is passed because these come from the active document, and the
                // resolved curtain host is handed to the wrapper.
                var opening = new OpeningWrapper(fi, null, host);

                // no rooms at the opening, skip
                if (!opening.PhaseRooms.Values.Any(p => p.HasFromAndToRooms || p.Room != null))
                    continue;

                result.Add(opening);
            }

            _doorsAndWindowsOfCurtainWalls.Add(scope, result);

            return result;
        }

        public void Dispose()
        {
            // The cached dictionaries are not cleared; only the filter is disposed.
            _filter?.Dispose();
        }

        private static FilteredElementCollector GetCollector(ViewOrModel scope)
        {
            // Model scope searches the whole active document, and any other scope limits the
            // collector to the active graphical view.
            return scope == ViewOrModel.Model
                ? new FilteredElementCollector(RevitInterop.Document)
                : new FilteredElementCollector(RevitInterop.Document, RevitInterop.ActiveGraphicalView.Id);
        }

        private static void AddPanelsToMap(
            Dictionary<ElementId, HostObject> map,
            HostObject owner,
            CurtainGrid? curtainGrid)
        {
            // A wall with no curtain grid adds nothing to the map.
            if (curtainGrid == null)
                return;

            foreach (ElementId panelId in curtainGrid.GetPanelIds())
            {
                // The indexer is used, so a panel id already in the map is reassigned to the later
                // owner instead of throwing.
                map[panelId] = owner;
            }
        }

        /// <summary>
        /// Resolves the curtain wall or curtain system behind an opening's host by walking
        /// stacked-wall owners and panel hosts. visitedIds is passed down the recursion, so a chain
        /// that reaches an id a second time ends with null instead of looping.
        /// </summary>
        private HostObject? GetCurtainHost(Element? host, HashSet<ElementId>? visitedIds = null)
        {
            if (host == null)
                return null;

            visitedIds ??= new HashSet<ElementId>();
            if (!visitedIds.Add(host.Id)) // косвенный цикл — выходим
                return null;

            switch (host)
            {
                // A curtain panel wall first follows its stacked-wall owner, and if that gives
                // nothing, the panel map of its document is checked.
                case Wall wall when wall.Category.Is(BuiltInCategory.OST_CurtainWallPanels):
                    return GetOwnerOfCurtainPanelWall(wall, visitedIds) ?? GetCurtainOwnerOfPanel(wall);
                // A wall that carries a curtain grid is itself the owner.
                case Wall wall when wall.CurtainGrid != null:
                    return wall;
                case CurtainSystem cs:
                    return cs;
                case Panel p:
                    // A panel climbs to its own host first, with the map lookup as the fallback.
                    return GetCurtainHost(p.Host, visitedIds) ?? GetCurtainOwnerOfPanel(p);
                default:
                    // Any other host counts only if its id appears as a panel in the map.
                    return GetCurtainOwnerOfPanel(host);
            }
        }

        private HostObject? GetOwnerOfCurtainPanelWall(Wall wall, HashSet<ElementId> visitedIds)
        {
            ElementId stackedWallOwnerId = wall.StackedWallOwnerId;
            // Null, invalid or self-referencing owner ids stop the walk here.
            if (stackedWallOwnerId == null || stackedWallOwnerId == ElementId.InvalidElementId || stackedWallOwnerId == wall.Id)
                return null;

            return GetCurtainHost(wall.Document.GetElement(stackedWallOwnerId), visitedIds);
        }

        private HostObject? GetCurtainOwnerOfPanel(Element? element)
        {
            if (element == null)
                return null;

            return GetCurtainPanelsOwners(element.Document).TryGetValue(element.Id, out var owner)
                ? owner
                : null;
        }

        private Dictionary<ElementId, HostObject> GetCurtainPanelsOwners(Document doc)
        {
            // Uses the same hash-based keying as _storage, so the map is built once per document.
            int key = doc.GetHashCode();
            if (_curtainPanelsOwners.TryGetValue(key, out var result))
                return result;

            result = new Dictionary<ElementId, HostObject>();

            foreach (var wall in new FilteredElementCollector(doc)
                         .WhereElementIsNotElementType()
                         .OfClass(typeof(Wall))
                         .OfType<Wall>())
            {
                AddPanelsToMap(result, wall, wall.CurtainGrid);
            }

            // Curtain systems are scanned after walls, so a panel id found under both keeps the
            // system as its owner.
            foreach (var system in new FilteredElementCollector(doc)
                         .WhereElementIsNotElementType()
                         .OfClass(typeof(CurtainSystem))
                         .OfType<CurtainSystem>())
            {
                // Systems without grids are skipped.
                if (system.CurtainGrids == null)
                    continue;
                foreach (CurtainGrid curtainGrid in system.CurtainGrids)
                {
                    AddPanelsToMap(result, system, curtainGrid);
                }
            }

            _curtainPanelsOwners.Add(key, result);
            return result;
        }
    }
}
