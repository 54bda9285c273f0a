/*
 * Builds a comparison table of phase filters across several Revit documents. Build indexes each
 * document's filters by name and keeps only the names found in every document. For each kept name
 * it emits one row per PhaseStatus value, with one cell per document holding the localized
 * presentation text. ToMap and GetPhaseStatusLocalizedString turn a filter into those texts, and a
 * row is flagged when the documents disagree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using norroLio.Enums;
using norroLio.Extensions;
using norroLio.Models.Generic;
using norroLio.Services.Contracts;

namespace norroLio.Services
{
    /// <inheritdoc />
    public class PhaseFilterPivotGridService : IPivotGridService
    {
        /// <summary>
        /// All PhaseStatus values in enum value order; they set the order of the sub-rows under
        /// each filter name.
        /// </summary>
        private static readonly PhaseStatus[] Phases =
            (PhaseStatus[])Enum.GetValues(typeof(PhaseStatus));

        /// <summary>
        /// Maps a presentation to its localized label; a presentation missing from this table is
        /// shown by its enum name instead.
        /// </summary>
        private static readonly Dictionary<PhaseStatusPresentation, string> PhaseStatusPresentationLocalizedStrings =
            new Dictionary<PhaseStatusPresentation, string>
            {
                [PhaseStatusPresentation.ShowByCategory] = ModPlusAPI.Language.GetItem("t79"),
                [PhaseStatusPresentation.ShowOverriden] = ModPlusAPI.Language.GetItem("t80"),
                [PhaseStatusPresentation.DontShow] = ModPlusAPI.Language.GetItem("t81")
            };
        
        /// <inheritdoc />
        public PivotGridResult Build(IReadOnlyList<Document> docs, DataCache dataCache)
        {
            // Per-document lookup from filter name to filter, used later to fetch the same-named
            // filter in each document.
            var filtersByDoc = docs.ToDictionary(
                d => d,
                d => dataCache.GetPhaseFilters(d).ToDictionary(pf => pf.Name, pf => pf));

            // строки: имена фильтров стадий, есть в КАЖДОМ документе
            var phaseNames = filtersByDoc.Values
                .SelectMany(d => d.Keys)
                .GroupBy(k => k)
                .Where(g => g.Count() == docs.Count)
                .Select(g => g.Key)
                .ToHashSet();

            // One column per document, captioned with its 1-based position and keyed by the
            // document hash code, the same key the row cells use.
            var columns = docs
                .Select((doc, idx) => new ColumnInfo(string.Format(ModPlusAPI.Language.GetItem("t17"), idx + 1), doc.GetHashCode()))
                .ToList();

            // Caches the map for each document and name pair, so ToMap runs once per filter rather
            // than once per phase.
            var mapCache = new Dictionary<DocItemNameKey, Dictionary<PhaseStatus, string>>();
            var rows = new List<PivotRow>();
            // Names are sorted alphabetically; with no documents the name set is empty, so no rows
            // are built.
            foreach (var name in phaseNames.OrderBy(n => n))
            {
                foreach (var phase in Phases)
                {
                    var cells = new Dictionary<int, string>();
                    foreach (var doc in docs)
                    {
                        var key = new DocItemNameKey(doc, name);
                        if (!mapCache.TryGetValue(key, out var map))
                        {
                            var pf = filtersByDoc[doc][name];
                            map = ToMap(pf);
                            mapCache[key] = map;
                        }

                        cells[doc.GetHashCode()] = map[phase];
                    }

                    // Flags the row when the documents disagree: cells A, A give one distinct
                    // value (false), while A, B give two (true). With a single document the flag
                    // is always false.
                    var diff = cells.Values.Distinct().Count() > 1;
                    rows.Add(new PivotRow(name, phase.GetLocalizedName(), cells, diff));
                }
            }

            return new PivotGridResult(columns, rows);
        }

        private static Dictionary<PhaseStatus, string> ToMap(PhaseFilter pf) =>
            new Dictionary<PhaseStatus, string>
            {
                [PhaseStatus.Existing] = GetPhaseStatusLocalizedString(pf, ElementOnPhaseStatus.Existing),
                [PhaseStatus.Demolished] = GetPhaseStatusLocalizedString(pf, ElementOnPhaseStatus.Demolished),
                [PhaseStatus.New] = GetPhaseStatusLocalizedString(pf, ElementOnPhaseStatus.New),
                [PhaseStatus.Temporary] = GetPhaseStatusLocalizedString(pf, ElementOnPhaseStatus.Temporary)
            };

        private static string GetPhaseStatusLocalizedString(PhaseFilter phaseFilter, ElementOnPhaseStatus elementOnPhaseStatus)
        {
            var presentation = phaseFilter.GetPhaseStatusPresentation(elementOnPhaseStatus);
            // An unrecognized presentation falls back to its enum name instead of failing.
            return PhaseStatusPresentationLocalizedStrings.TryGetValue(presentation, out var localized)
                ? localized
                : presentation.ToString();
        }
    }
}
