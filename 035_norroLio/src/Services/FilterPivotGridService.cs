/*
 * Compares parameter filters across several Revit documents, using only filter names that exist in
 * every document. ToMap turns each filter into a map of string values once per document. Build
 * then emits one row per filter and property, with one cell per document keyed by the document's
 * hash code, and flags rows whose cells disagree.
 */
namespace norroLio.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using norroLio.Enums;
using norroLio.Extensions;
using norroLio.Factories;
using norroLio.Helpers;
using norroLio.Models.Generic;
using norroLio.Services.Contracts;

public class FilterPivotGridService : IPivotGridService
{
    // 🔹 Усі властивості фільтра
    private static readonly FilterProp[] FilterProps =
        Enum.GetValues(typeof(FilterProp)).Cast<FilterProp>().ToArray();

    public PivotGridResult Build(IReadOnlyList<Document> docs, DataCache dataCache)
    {
        // Filters are grouped by name inside each document and only the first of each group is
        // kept, so duplicate names cannot make the inner ToDictionary throw.
        var data = docs.ToDictionary(
            d => d,
            d => dataCache
                  .GetParameterFilters(d)
                  .GroupBy(pf => pf.Name)
                  .ToDictionary(g => g.Key, g => g.First()));

        // Each document's names are already unique, so a name counted docs.Count times is in every
        // document; with A{F1,F2} and B{F2}, only F2 survives.
        var itemNames = data.Values
                           .SelectMany(d => d.Keys)
                           .GroupBy(n => n)
                           .Where(g => g.Count() == docs.Count)
                           .Select(g => g.Key)
                           .ToHashSet();

        // Headers number the documents from 1. The column id and the cell keys below both use
        // doc.GetHashCode(), which lets cells line up with columns.
        var columns = docs
                      .Select((doc, idx) => new ColumnInfo(
                                  string.Format(Language.GetItem("t17"), idx + 1),
                                  doc.GetHashCode()))
                      .ToList();

        // Caching per document and filter makes ToMap run once per pair instead of once per
        // property.
        var cache = new Dictionary<DocItemNameKey, Dictionary<FilterProp, string>>();
        var rows = new List<PivotRow>();

        foreach (var itemName in itemNames.OrderBy(n => n))
        {
            foreach (var prop in FilterProps)
            {
                var cells = new Dictionary<int, string>();

                foreach (var doc in docs)
                {
                    var key = new DocItemNameKey(doc, itemName);
                    if (!cache.TryGetValue(key, out var props))
                    {
                        var inst = data[doc][itemName];
                        props = ToMap(inst, doc);
                        cache[key] = props;
                    }

                    cells[doc.GetHashCode()] = props[prop];
                }

                bool isDiff = cells.Values.Distinct().Count() > 1;

                rows.Add(new PivotRow(
                             name: itemName,                          // ← название фильтра
                             prop.GetLocalizedName(),                 // ← напр. “Категории”
                             values: cells,
                             isDiff: isDiff));
            }
        }

        return new PivotGridResult(columns, rows);
    }

    /// <summary>
    /// Build indexes this map with every FilterProp value, so each value needs an entry here or the
    /// lookup throws. A filter with no categories gets an empty string. A filter with no rules
    /// shows the localized "t70" text instead of an expression.
    /// </summary>
    private static Dictionary<FilterProp, string> ToMap(ParameterFilterElement pf, Document doc)
    {
        var catIds = pf.GetCategories();
        var catsText = string.Empty;
        if (catIds is not null && catIds.Any())
        {
            catsText = string.Join(", ",
                                  catIds.Select(c => RevitDataFactory.GetCategoryName(doc, c)));
        }

        var rules = FilterRuleHelper.CollectRules(pf).ToList();

        return new Dictionary<FilterProp, string>
               {
                   [FilterProp.Categories] = catsText,
                   [FilterProp.RulCount] = rules.Count.ToString(),
                   [FilterProp.Rules] = rules.Count > 0
                                                ? FilterRuleHelper.ToExpression(pf)
                                                : Language.GetItem("t70")
               };
    }
}
