/*
 * Builds a comparison grid of worksets across several documents. Worksets are first indexed by
 * name within each document, and only names found in every document are kept. Each document
 * becomes a column keyed by its hash code. Each kept name then expands into one row per workset
 * property, holding one value per document and a flag set when the values differ. For example,
 * with two documents where "Walls" exists in both and "Links" in only one, rows are produced for
 * "Walls" alone.
 */
namespace norroLio.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using Contracts;
    using Enums;
    using Extensions;
    using Models.Generic;
    using norroLio.Factories;

    /// <summary>
    /// Pivot service for work set comparison
    /// </summary>
    public class WorkSetPivotGridService : IPivotGridService
    {
        /// <summary>
        /// Every WorkSetProp value is read once and cached; their order sets the order of property
        /// rows under each workset name.
        /// </summary>
        private static readonly WorkSetProp[] WorkSetProps = System.Enum.GetValues(typeof(WorkSetProp)).Cast<WorkSetProp>().ToArray();

        /// <inheritdoc />
        public PivotGridResult Build(IReadOnlyList<Autodesk.Revit.DB.Document> docs, DataCache dataCache)
        {
            // индексы имя → элемент, по документу
            var docIndex = docs.ToDictionary(
                d => d,
                d => dataCache.GetWorkSets(d).ToDictionary(pf => pf.Name, pf => pf));

            // имена есть везде (то есть их нет как "только слева"/"только справа")
            var commonNames = docIndex.Values
                .SelectMany(d => d.Keys)
                .GroupBy(k => k)
                .Where(g => g.Count() == docs.Count)
                .Select(g => g.Key)
                .ToHashSet();

            // The header uses a localized format with a 1-based index; the hash code is the same
            // key used to fill row values below, which ties each value to its column.
            List<ColumnInfo> columns = docs
                .Select((doc, idx) => new ColumnInfo(
                    string.Format(ModPlusAPI.Language.GetItem("t17"), idx + 1),
                    doc.GetHashCode()))
                .ToList();

            // Keyed by document and workset name, so ToMap runs once per workset per document
            // instead of once per property; with 5 properties and 2 documents, that is 2 calls per
            // name rather than 10.
            var cache = new Dictionary<DocItemNameKey, Dictionary<WorkSetProp, string>>();
            List<PivotRow> rows = new List<PivotRow>();
            foreach (var name in commonNames.OrderBy(n => n))
                foreach (var wsProp in WorkSetProps)
                {
                    var values = new Dictionary<int, string>();

                    foreach (var doc in docs)
                    {
                        var docTyKey = new DocItemNameKey(doc, name);
                        if (!cache.TryGetValue(docTyKey, out var map))
                        {
                            var ws = docIndex[doc][name];
                            map = ToMap(ws, doc);
                            cache[docTyKey] = map;
                        }

                        // The indexer throws if ToMap does not provide an entry for this property.
                        values[doc.GetHashCode()] = map[wsProp];
                    }

                    // Null, empty and text values all count in Distinct; for example, "True" and
                    // "False" give 2, so the row is marked as different.
                    var isDifferent = values.Values.Distinct().Count() > 1;

                    rows.Add(new PivotRow(name, wsProp.GetLocalizedName(), values, isDifferent));
                }

            return new PivotGridResult(columns, rows);
        }

        private static Dictionary<WorkSetProp, string> ToMap(
            Autodesk.Revit.DB.Workset ws,
            Autodesk.Revit.DB.Document doc)
        {
            // An editable workset gets an empty borrower string, so the borrower lookup runs only
            // for worksets that are not editable.
            var borrow = ws.IsEditable
                ? string.Empty
                : RevitDataFactory.GetWorkSetBorrower(doc, ws);
            // This map needs an entry for every WorkSetProp value, because Build reads each one by
            // key.
            return new Dictionary<WorkSetProp, string>
            {
                [WorkSetProp.Editable] = ws.IsEditable.ToString(),
                [WorkSetProp.Opened] = ws.IsOpen.ToString(),
                [WorkSetProp.Owner] = ws.Owner,
                [WorkSetProp.VisibleInAllViews] = ws.IsVisibleByDefault.ToString(),
                [WorkSetProp.Borrowers] = borrow
            };
        }
    }
}
