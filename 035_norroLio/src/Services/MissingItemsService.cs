/*
 * Builds a presence grid that shows which documents contain each name for a chosen kind of named
 * item. Names are collected per document into sets and merged into one union. Each name in the
 * union becomes a row that maps every document's hash code to whether that document has the name.
 */
namespace norroLio.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using norroLio.Models.Generic;
using Enums;

public class MissingItemsService
{
    public MissingGridResult Build(IReadOnlyList<Document> docs, DataCache dataCache, MissingItemType missingItemType)
    {
        // Any MissingItemType without a case here throws ArgumentException, so adding a kind needs
        // a matching DataCache lookup in this switch.
        Dictionary<Document, HashSet<string>> perDoc = missingItemType switch
        {
            MissingItemType.PhaseFilter =>
                docs.ToDictionary(
                    d => d,
                    d => dataCache
                         .GetPhaseFilters(d)
                         .Select(pf => pf.Name)    // filter name
                         .ToHashSet()),
            MissingItemType.WorkSet =>
                docs.ToDictionary(
                    d => d,
                    d => dataCache
                         .GetWorkSets(d)
                         .Select(ws => ws.Name)    // workset name
                         .ToHashSet()),
            MissingItemType.Filter =>
                docs.ToDictionary(
                    d => d,
                    d => dataCache
                         .GetParameterFilters(d)
                         .Select(pf => pf.Name)    // filter name
                         .ToHashSet()),
            MissingItemType.Material =>
                docs.ToDictionary(
                    d => d,
                    d => dataCache
                         .GetMaterials(d)
                         .Select(m => m.Name)    // material name
                         .ToHashSet()),
            MissingItemType.ViewTemplate =>
                docs.ToDictionary(
                    d => d,
                    d => dataCache
                         .GetViewTemplates(d)
                         .Select(vt => vt.Name) // view template name
                         .ToHashSet()),
            _ =>  throw new ArgumentException("missingItemType"),
        };

        // 2) union of all names
        var unionNames = perDoc.Values.SelectMany(names => names).ToHashSet();

        // 3) columns = one per doc
        var columns = docs
                      .Select((doc, idx) => new ColumnInfo(
                                  Header: Language.GetCommonItem("document") + " " + (idx + 1),
                                  DocId: doc.GetHashCode()))
                      .ToList();

        // 4) rows = per item name
        var rows = new List<MissingItemRow>(unionNames.Count);
        // Sorting ignores case, but the name sets compare names exactly, so names that differ only
        // in case get separate rows.
        foreach (var name in unionNames.OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
        {
            // Keys match the columns' DocId. With documents A{X,Y} and B{Y,Z}, the union is X, Y,
            // Z: row X maps A to true and B to false, while Y is true for both.
            var present = docs.ToDictionary(
                d => d.GetHashCode(),
                d => perDoc[d].Contains(name));

            rows.Add(new MissingItemRow(name, present));
        }

        return new MissingGridResult(columns, rows);
    }
}
