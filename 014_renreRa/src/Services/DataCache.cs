/*
 * Holds per-document lookups of Revit floor, ceiling, wall and stacked wall types, levels,
 * parameter-name lists and link transforms, so that repeated requests reuse the first result. Each
 * getter checks a dictionary keyed by the document's hash code, calls RevitDataFactory on a miss
 * and stores what it returned. The private type getters supply both the lookups by TypeNameItem
 * and the TypeNameItem lists built by CreateTypeNameItems, which marks names that occur more than
 * once. The combined wall and column name list also walks loaded links, filling the per-link
 * caches along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Models;
using ModPlusAPI.IO;
using renreRa.Factories;
using renreRa.Models;

namespace renreRa.Services
{
    /// <summary>
    /// Кеширование данных из BD
    /// </summary>
    public class DataCache
    {
        /// <summary>
        /// Each dictionary below maps a document's GetHashCode value to the list built on the first
        /// request for that document; a later call with a document of the same hash gets that same
        /// stored list back.
        /// </summary>
        private readonly Dictionary<int, IList<FloorType>> _floorTypesCache = new Dictionary<int, IList<FloorType>>();
        private readonly Dictionary<int, IList<CeilingType>> _ceilingTypesCache = new Dictionary<int, IList<CeilingType>>();
        private readonly Dictionary<int, IList<WallType>> _wallTypesCache = new Dictionary<int, IList<WallType>>();
        private readonly Dictionary<int, IList<WallType>> _stackedWallTypesCache = new Dictionary<int, IList<WallType>>();
        private readonly Dictionary<int, IList<CategoryParameterNamesItem>> _roomParameterNamesCache = new Dictionary<int, IList<CategoryParameterNamesItem>>();
        private readonly Dictionary<int, IList<CategoryParameterNamesItem>> _floorParameterNamesCache = new Dictionary<int, IList<CategoryParameterNamesItem>>();
        private readonly Dictionary<int, IList<CategoryParameterNamesItem>> _floorParameterAsStringNamesCache = new Dictionary<int, IList<CategoryParameterNamesItem>>();
        private readonly Dictionary<int, IList<CategoryParameterNamesItem>> _ceilingParameterNamesCache = new Dictionary<int, IList<CategoryParameterNamesItem>>();
        private readonly Dictionary<int, IList<CategoryParameterNamesItem>> _ceilingParameterAsStringNamesCache = new Dictionary<int, IList<CategoryParameterNamesItem>>();
        private readonly Dictionary<int, IList<CategoryParameterNamesItem>> _wallParameterNamesCache = new Dictionary<int, IList<CategoryParameterNamesItem>>();
        private readonly Dictionary<int, IList<CategoryParameterNamesItem>> _wallParameterAsStringNamesCache = new Dictionary<int, IList<CategoryParameterNamesItem>>();
        private readonly Dictionary<int, IList<Level>> _levelsCache = new Dictionary<int, IList<Level>>();
        /// <summary>
        /// Keyed by the hash of a link instance's UniqueId string rather than by a document.
        /// </summary>
        private readonly Dictionary<int, Transform> _transformFromLinksCache = new Dictionary<int, Transform>();
        private readonly Dictionary<int, IList<TypeNameItem>> _wallTypeAndColumnsNamesWithLinksCache = new Dictionary<int, IList<TypeNameItem>>();
        private readonly Dictionary<int, IList<TypeNameItem>> _wallTypeNamesCache = new Dictionary<int, IList<TypeNameItem>>();
        private readonly Dictionary<int, IList<TypeNameItem>> _wallAndStackedWallTypeNamesCache = new Dictionary<int, IList<TypeNameItem>>();
        /// <summary>
        /// Shared by the name sorts in this class, so ordering follows ordinal string comparison
        /// rather than culture rules.
        /// </summary>
        private readonly OrdinalStringComparer _ordinalStringComparer = new OrdinalStringComparer();

        /// <summary>
        /// A null typeName returns null without touching the cache; otherwise FindMatch receives
        /// the cached floor types together with selectors for type name and family name.
        /// </summary>
        public FloorType GetFloorType(Document doc, TypeNameItem typeName)
        {
            return typeName?
                .FindMatch(
                    GetFloorTypes(doc),
                    t => t.Name,
                    t => t.FamilyName);
        }

        public IList<TypeNameItem> GetFloorTypeNames(Document doc)
        {
            return CreateTypeNameItems(GetFloorTypes(doc));
        }

        /// <summary>
        /// Same lookup as GetFloorType, over the cached ceiling types.
        /// </summary>
        public CeilingType GetCeilingType(Document doc, TypeNameItem typeName)
        {
            return typeName?
                .FindMatch(
                    GetCeilingTypes(doc),
                    t => t.Name,
                    t => t.FamilyName);
        }

        public IList<TypeNameItem> GetCeilingTypeNames(Document doc)
        {
            return CreateTypeNameItems(GetCeilingTypes(doc));
        }

        /// <summary>
        /// Standard wall types followed by stacked wall types are searched as one sequence, so
        /// either kind can be resolved from a single TypeNameItem.
        /// </summary>
        public WallType GetWallType(Document doc, TypeNameItem typeName)
        {
            return typeName?
                .FindMatch(
                    GetWallTypes(doc).Concat(GetStackedWallTypes(doc)),
                    t => t.Name,
                    t => t.FamilyName);
        }

        /// <summary>
        /// Deferred iterator: nothing runs until enumeration, and condition is tested against each
        /// type name again on every enumeration. Standard wall names come first, then stacked ones,
        /// with no de-duplication.
        /// </summary>
        public IEnumerable<string> GetWallTypeNames(Document doc, Predicate<string> condition)
        {
            foreach (var pair in GetWallTypes(doc).Where(t => condition(t.Name)))
                yield return pair.Name;
            foreach (var pair in GetStackedWallTypes(doc).Where(t => condition(t.Name)))
                yield return pair.Name;
        }

        /// <summary>
        /// Builds one sorted list of wall, stacked wall and column names from the host document and
        /// from each link whose document is available, cached under the host document's hash.
        /// </summary>
        public IList<TypeNameItem> GetWallTypeAndColumnsNamesWithLinks(Document doc)
        {
            if (!_wallTypeAndColumnsNamesWithLinksCache.TryGetValue(doc.GetHashCode(), out var result))
            {
                // Only DisplayName is carried over, so family names and duplicate flags from the
                // per-document items are dropped.
                IEnumerable<string> names = GetWallAndStackedWallTypeNames(doc).Select(t => t.DisplayName)
                    .Concat(RevitDataFactory.GetColumnNames(doc));

                var links = RevitDataFactory.GetRevitLinkInstances(doc);
                foreach (var link in links)
                {
                    var linkDoc = link.GetLinkDocument();
                    // GetLinkDocument returns null for a link that is not loaded, and such a link
                    // contributes no names.
                    if (linkDoc == null)
                        continue;
                    // Calling GetWallAndStackedWallTypeNames with the link document also fills the
                    // per-document caches under that link document's own hash.
                    names = names.Concat(GetWallAndStackedWallTypeNames(linkDoc).Select(t => t.DisplayName)
                        .Concat(RevitDataFactory.GetColumnNames(linkDoc)));
                }

                // Distinct collapses equal names across host and links; for example "Wall 200" in
                // the host and in two links yields one item. The result is then ordered ordinally.
                result = names
                    .Distinct()
                    .OrderBy(n => n, _ordinalStringComparer)
                    .Select(n => new TypeNameItem { DisplayName = n })
                    .ToList();
                _wallTypeAndColumnsNamesWithLinksCache[doc.GetHashCode()] = result;
            }

            return result;
        }

        /// <summary>
        /// Standard wall types only; the cached value is a list even though the return type is
        /// IEnumerable.
        /// </summary>
        public IEnumerable<TypeNameItem> GetWallTypeNames(Document doc)
        {
            if (!_wallTypeNamesCache.TryGetValue(doc.GetHashCode(), out var result))
            {
                result = CreateTypeNameItems(GetWallTypes(doc));
                _wallTypeNamesCache[doc.GetHashCode()] = result;
            }

            return result;
        }

        public IList<TypeNameItem> GetWallAndStackedWallTypeNames(Document doc)
        {
            if (!_wallAndStackedWallTypeNamesCache.TryGetValue(doc.GetHashCode(), out var result))
            {
                // Sorting by name before building items keeps same-named standard and stacked
                // types adjacent, and the duplicate check then spans both kinds.
                result = CreateTypeNameItems(
                    GetWallTypes(doc).Concat(GetStackedWallTypes(doc)).OrderBy(t => t.Name, _ordinalStringComparer));
                _wallAndStackedWallTypeNamesCache[doc.GetHashCode()] = result;
            }

            return result;
        }

        /// <summary>
        /// The document only selects the cache slot; the factory call takes no document, so each
        /// document's slot holds the result of a separate factory call.
        /// </summary>
        public IList<CategoryParameterNamesItem> GetRoomParameterNamesItems(Document doc)
        {
            if (!_roomParameterNamesCache.TryGetValue(doc.GetHashCode(), out var result))
            {
                result = RevitDataFactory.GetRoomParameterNames();
                _roomParameterNamesCache[doc.GetHashCode()] = result;
            }

            return result;
        }

        /// <summary>
        /// Floor parameter names, cached per document hash in the same way.
        /// </summary>
        public IList<CategoryParameterNamesItem> GetFloorParameterNamesItems(Document doc)
        {
            if (!_floorParameterNamesCache.TryGetValue(doc.GetHashCode(), out var result))
            {
                result = RevitDataFactory.GetFloorParameterNames();
                _floorParameterNamesCache[doc.GetHashCode()] = result;
            }

            return result;
        }

        /// <summary>
        /// The as-string variant is held in its own cache, separate from
        /// GetFloorParameterNamesItems.
        /// </summary>
        public IList<CategoryParameterNamesItem> GetFloorParameterAsStringNamesItems(Document doc)
        {
            if (!_floorParameterAsStringNamesCache.TryGetValue(doc.GetHashCode(), out var result))
            {
                result = RevitDataFactory.GetFloorParameterAsStringNames();
                _floorParameterAsStringNamesCache[doc.GetHashCode()] = result;
            }

            return result;
        }

        public IList<CategoryParameterNamesItem> GetCeilingParameterNamesItems(Document doc)
        {
            if (!_ceilingParameterNamesCache.TryGetValue(doc.GetHashCode(), out var result))
            {
                result = RevitDataFactory.GetCeilingParameterNames();
                _ceilingParameterNamesCache[doc.GetHashCode()] = result;
            }

            return result;
        }

        /// <summary>
        /// Ceiling as-string names, kept apart from GetCeilingParameterNamesItems.
        /// </summary>
        public IList<CategoryParameterNamesItem> GetCeilingParameterAsStringNamesItems(Document doc)
        {
            if (!_ceilingParameterAsStringNamesCache.TryGetValue(doc.GetHashCode(), out var result))
            {
                result = RevitDataFactory.GetCeilingParameterAsStringNames();
                _ceilingParameterAsStringNamesCache[doc.GetHashCode()] = result;
            }

            return result;
        }

        public IList<CategoryParameterNamesItem> GetWallParameterNamesItems(Document doc)
        {
            if (!_wallParameterNamesCache.TryGetValue(doc.GetHashCode(), out var result))
            {
                result = RevitDataFactory.GetWallParameterNames();
                _wallParameterNamesCache[doc.GetHashCode()] = result;
            }

            return result;
        }

        /// <summary>
        /// Wall as-string names, kept apart from GetWallParameterNamesItems.
        /// </summary>
        public IList<CategoryParameterNamesItem> GetWallParameterAsStringNamesItems(Document doc)
        {
            if (!_wallParameterAsStringNamesCache.TryGetValue(doc.GetHashCode(), out var result))
            {
                result = RevitDataFactory.GetWallParameterAsStringNames();
                _wallParameterAsStringNamesCache[doc.GetHashCode()] = result;
            }

            return result;
        }

        /// <summary>
        /// The total transform is read once per link instance; later calls return the stored
        /// Transform, so a link moved afterwards still yields the first value from this cache.
        /// </summary>
        public Transform GetTransformFromLink(RevitLinkInstance link)
        {
            // The cache key is the link instance, so each placement of the same linked model keeps
            // its own total transform.
            if (!_transformFromLinksCache.TryGetValue(link.UniqueId.GetHashCode(), out var result))
            {
                result = link.GetTotalTransform();
                _transformFromLinksCache[link.UniqueId.GetHashCode()] = result;
            }

            return result;
        }

        /// <summary>
        /// Levels come from RevitDataFactory once per document hash.
        /// </summary>
        public IList<Level> GetLevels(Document doc)
        {
            if (!_levelsCache.TryGetValue(doc.GetHashCode(), out var result))
            {
                result = RevitDataFactory.GetLevels(doc);
                _levelsCache[doc.GetHashCode()] = result;
            }

            return result;
        }

        /// <summary>
        /// Creates one item per type with its name and family name, then flags each item whose
        /// DisplayName appears more than once. For example, two types named "Generic 200" in
        /// different families both get HasDuplicateName = true, while an item with a unique name is
        /// left unchanged.
        /// </summary>
        private static IList<TypeNameItem> CreateTypeNameItems(IEnumerable<ElementType> types)
        {
            var result = types
                .Select(t => new TypeNameItem { DisplayName = t.Name, FamilyName = t.FamilyName })
                .ToList();
            // GroupBy uses default string equality, so the check is case-sensitive: "Wall" and
            // "wall" are not treated as duplicates.
            foreach (var grouping in result.GroupBy(i => i.DisplayName).Where(g => g.Count() > 1))
                foreach (var item in grouping)
                    item.HasDuplicateName = true;

            return result;
        }

        /// <summary>
        /// ToList materializes the factory result once, so later callers enumerate the stored list
        /// instead of querying the document again.
        /// </summary>
        private IList<FloorType> GetFloorTypes(Document doc)
        {
            if (!_floorTypesCache.TryGetValue(doc.GetHashCode(), out var result))
            {
                result = RevitDataFactory.GetFloorTypes(doc).ToList();
                _floorTypesCache[doc.GetHashCode()] = result;
            }

            return result;
        }

        /// <summary>
        /// Same caching as GetFloorTypes, applied to ceiling types.
        /// </summary>
        private IList<CeilingType> GetCeilingTypes(Document doc)
        {
            if (!_ceilingTypesCache.TryGetValue(doc.GetHashCode(), out var result))
            {
                result = RevitDataFactory.GetCeilingTypes(doc).ToList();
                _ceilingTypesCache[doc.GetHashCode()] = result;
            }

            return result;
        }

        /// <summary>
        /// Standard wall types, cached the same way.
        /// </summary>
        private IList<WallType> GetWallTypes(Document doc)
        {
            if (!_wallTypesCache.TryGetValue(doc.GetHashCode(), out var result))
            {
                result = RevitDataFactory.GetWallTypes(doc).ToList();
                _wallTypesCache[doc.GetHashCode()] = result;
            }

            return result;
        }

        /// <summary>
        /// Stacked wall types are cached apart from standard ones and are joined only by the
        /// callers that need both.
        /// </summary>
        private IList<WallType> GetStackedWallTypes(Document doc)
        {
            if (!_stackedWallTypesCache.TryGetValue(doc.GetHashCode(), out var result))
            {
                result = RevitDataFactory.GetStackedWallTypes(doc).ToList();
                _stackedWallTypesCache[doc.GetHashCode()] = result;
            }

            return result;
        }
    }
}
