/*
 * Compares materials across Revit documents, using only material names present in every document,
 * and keeps only materials that differ somewhere. For each material, Build first emits one row per
 * fixed property, read from a per-document map that ToPropMap builds and a cache holds, and tags
 * each row with a group label. It then adds one row per parameter found in any document's copy.
 * Finally it drops every row of a material when none of that material's rows is flagged as
 * different.
 */
namespace norroLio.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Comparators;
using Enums;
using ModPlusAPI;
using Extensions;
using Models.Generic;
using Models.Materials;
using Services.Contracts;

public class MaterialPivotGridService : IPivotGridService
{
    // Опорний перелік властивостей для матеріалу
    private static readonly MaterialProp[] MaterialProps =
        Enum.GetValues(typeof(MaterialProp)).Cast<MaterialProp>().ToArray();

    public PivotGridResult Build(IReadOnlyList<Document> docs, DataCache cache)
    {
        // 1) Вузькі матеріали → Dictionary<Document, Dictionary<Name, MaterialWrapper>>
        var narrow = docs.ToDictionary(
            d => d,
            d => cache.GetMaterialsWrappers(d)
                                      .GroupBy(m => m.Name)
                                      .ToDictionary(g => g.Key, g => g.First()));

        // 2) Назви, що є в усіх документах
        var allNames = narrow.Values
                             .SelectMany(d => d.Keys)
                             .GroupBy(n => n)
                             .Where(g => g.Count() == docs.Count)
                             .Select(g => g.Key)
                             .ToHashSet();

        // 3) Columns
        var columns = docs
                      .Select((doc, i) => new ColumnInfo(
                                  Language.GetCommonItem("document") + " " + (i + 1),
                                  doc.GetHashCode()))
                      .ToList();

        // Each document and material pair is turned into its property map only once, on the first
        // property that needs it.
        var mapCache = new Dictionary<DocItemNameKey, Dictionary<MaterialProp, string>>();

        // 4) Звичайні властивості
        var rows = new List<PivotRow>();

        foreach (var name in allNames.OrderBy(n => n))
        {
            // --- 1. Базові властивості ---
            foreach (var mp in MaterialProps)
            {
                var cells = new Dictionary<int, string>();

                foreach (var doc in docs)
                {
                    var key = new DocItemNameKey(doc, name);
                    if (!mapCache.TryGetValue(key, out var propMap))
                    {
                        propMap = ToPropMap(narrow[doc][name]);
                        mapCache[key] = propMap;
                    }

                    // ToPropMap lists twelve properties, and this lookup throws for any
                    // MaterialProp value that has no entry there.
                    cells[doc.GetHashCode()] = propMap[mp];
                }

                var isDiff = cells.Values.Distinct().Count() > 1;

                rows.Add(new PivotRow(
                                   name: name,          // —▶ Назва матеріалу
                                   mp.GetLocalizedName(),     // —▶ Тип властивості
                                   values: cells,
                                   isDiff: isDiff)
                {
                    Grouping1 = GetExtraGrouping(mp)    // —▶ рядок‑групувач
                });
            }

            // --- 2. Параметри матеріалу ---
            var all = new List<ParamItem>();
            // Parameters are gathered from every document, so a parameter that exists in only one
            // copy of the material still gets its own row.
            foreach (var doc in docs)
            {
                var wrapper = narrow[doc][name];
                var arr = wrapper.ParamItems;   // точно List<ParamItem>
                all.AddRange(arr);
            }

            // ParameterComparer decides which items count as the same parameter. Distinct keeps
            // the first item of each equal set, and that item supplies the row label.
            var paramNames = all.Distinct(new ParameterComparer()).ToList();
            foreach (var paramItem in paramNames)
            {
                var cells = new Dictionary<int, string>();

                foreach (var doc in docs)
                {
                    var match = narrow[doc][name].ParamItems
                                              .FirstOrDefault(p => new ParameterComparer().Equals(p, paramItem));

                    // A document whose material lacks the parameter shows the localized "t18"
                    // text. A parameter present in only some documents therefore makes the row
                    // differ, unless a stored value happens to equal that text.
                    cells[doc.GetHashCode()] = match is not null
                                                   ? match.Value
                                                   : Language.GetItem("t18");
                }

                var isDiff = cells.Values.Distinct().Count() > 1;

                rows.Add(new PivotRow(
                                   name: name,         // —▶ Назва матеріалу
                                   paramItem.Name,  // —▶ Назва параметра
                                   values: cells,
                                   isDiff: isDiff)
                {
                    Grouping1 = Language.GetCommonItem("parameters") // —▶ група параметрів
                });
            }
        }

        // --- 3. Залишаємо лише відмінний матеріал ---
        var filtered = rows
                       .GroupBy(r => r.Name)                         // спільна група
                       .Where(g => g.Count(r => r.IsDiff) > 0)       // є хоч одна відмінна клітинка
                       .SelectMany(g => g)                           // розгортаємо назад
                       .ToList();


        // Only materials with at least one flagged row reach the result, because rows are grouped
        // by material name and each group is kept whole. For one material with twelve property
        // rows and three parameter rows, a single differing Transparency cell keeps all fifteen
        // rows, while no differing cell removes all of them. GroupBy keeps the order in which
        // names first appear, so the alphabetical order set above survives.
        return new PivotGridResult(columns, filtered);
    }

    /* ---------- допоміжні методи ---------- */

    private static Dictionary<MaterialProp, string> ToPropMap(MaterialWrapper m) =>
        new()
        {
            [MaterialProp.Color] = m.Color,
            [MaterialProp.SurfaceForegroundPattern] = m.SurfaceForegroundPattern,
            [MaterialProp.SurfaceBackgroundPattern] = m.SurfaceBackgroundPattern,
            [MaterialProp.CutForegroundPattern] = m.CutForegroundPattern,
            [MaterialProp.CutBackgroundPattern] = m.CutBackgroundPattern,
            [MaterialProp.MaterialClass] = m.MaterialClass,
            [MaterialProp.UseRenderAppearanceForShading] = m.UseRenderAppearanceForShading,
            [MaterialProp.Transparency] = m.Transparency,
            [MaterialProp.SurfaceForegroundColor] = m.SurfaceForegroundColor,
            [MaterialProp.SurfaceBackgroundColor] = m.SurfaceBackgroundColor,
            [MaterialProp.CutForegroundColor] = m.CutForegroundColor,
            [MaterialProp.CutBackgroundColor] = m.CutBackgroundColor,
        };

    /// <summary>
    /// Gives each fixed property a localized group label, pairing each surface or cut, foreground
    /// or background pattern with its matching colour under one label. Properties without a case
    /// fall back to the literal "Other".
    /// </summary>
    private static string GetExtraGrouping(MaterialProp mp) => mp switch
    {
        MaterialProp.UseRenderAppearanceForShading or MaterialProp.Color or MaterialProp.Transparency => Language.GetItem("t72"),
        MaterialProp.SurfaceForegroundPattern or MaterialProp.SurfaceForegroundColor => Language.GetItem("t73"),
        MaterialProp.SurfaceBackgroundPattern or MaterialProp.SurfaceBackgroundColor => Language.GetItem("t74"),
        MaterialProp.CutForegroundPattern or MaterialProp.CutForegroundColor => Language.GetItem("t75"),
        MaterialProp.CutBackgroundPattern or MaterialProp.CutBackgroundColor => Language.GetItem("t76"),
        MaterialProp.MaterialClass => Language.GetItem("t77"),
        _ => "Other",
    };
}
