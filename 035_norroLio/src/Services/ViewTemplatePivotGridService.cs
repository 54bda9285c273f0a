/*
 * Compares view templates across several Revit documents and builds a pivot grid with one column
 * per document and one row per compared setting. Build first matches templates by name and view
 * type, so only templates found in every document are compared. For each of these it emits rows
 * for control flags, general or schedule properties, parameters, category and filter overrides,
 * filter presence and workset visibility. The property maps come from the three private map
 * helpers, built from the cache's view template wrapper and stored per document and template. Each
 * row's cells are keyed by the document's hash code, which is also the column id, and the result
 * keeps only row groups sharing a Name in which something differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using norroLio.Comparators;
using norroLio.Enums;
using norroLio.Extensions;
using norroLio.Models.Generic;
using norroLio.Models.ViewTemplate;
using norroLio.Services.Contracts;

namespace norroLio.Services
{
    /// <summary>
    /// Holds no state, so each Build call works only from its arguments and the cache.
    /// </summary>
    public class ViewTemplatePivotGridService : IPivotGridService
    {
        /// <summary>
        /// Walks the shared templates in name order and, for each one, runs every comparison
        /// section in a fixed order, so the rows come out grouped by template. Every cell
        /// dictionary maps doc.GetHashCode() to the displayed string, so each document needs a
        /// distinct hash code to get its own cell. The order of the docs list sets the column
        /// numbering.
        /// </summary>
        public PivotGridResult Build(IReadOnlyList<Document> docs, DataCache cache)
        {
            // For each document, templates are keyed by an anonymous (Name, ViewType) pair, which
            // compares by value. If a document has two templates with the same name and type, only
            // the first one from the cache is kept, so later lookups never meet duplicates.
            var viewTemplatesByDoc = docs.ToDictionary(
                d => d,
                d => cache.GetViewTemplates(d)
                    .GroupBy(m => new { m.Name, m.ViewType })
                    .ToDictionary(g => g.Key, g => g.First()));
            // Each document's dictionary has unique keys, so a key's count across documents equals
            // the number of documents that contain it. Keeping count == docs.Count leaves only
            // templates present in all of them. Example: with three documents, a template found in
            // two has a count of 2 and gets no rows.
            var viewTemplateNames = viewTemplatesByDoc.Values
                .SelectMany(d => d.Keys)
                .GroupBy(n => n)
                .Where(g => g.Count() == docs.Count)
                .Select(g => g.Key)
                .ToHashSet();

            // Columns are numbered from 1 in list order after the localized "document" word, so
            // the second document becomes that word followed by " 2". The column id is the
            // document's hash code, the same key the row values use, and this is how a cell finds
            // its column.
            var columns = docs
                .Select((doc, i) => new ColumnInfo(
                    ModPlusAPI.Language.GetCommonItem("document") + " " + (i + 1),
                    doc.GetHashCode()))
                .ToList();
            // Memo caches keyed by document plus the template's name-and-type text. Each
            // template's property map is built once per document and reused for every enum member,
            // not rebuilt for each row. With three documents and one template, the
            // controlled-param loop builds three maps in total.
            var viewTemplateControlledParamValuesByDocByName
                = new Dictionary<DocItemNameKey, Dictionary<ViewTemplateControlledParam, string>>();
            var viewTemplatePropValuesByDocByName
                = new Dictionary<DocItemNameKey, Dictionary<ViewTemplateProp, string>>();
            var schedulePropValuesByDocByName
                = new Dictionary<DocItemNameKey, Dictionary<ScheduleProp, string>>();
            var rows = new List<PivotRow>();
            // Outer loop over the shared templates sorted by name; everything below this point
            // runs once per template.
            foreach (var viewTemplateName in viewTemplateNames.OrderBy(n => n.Name))
            {
                var vtName = viewTemplateName.Name;
                var vtType = viewTemplateName.ViewType;
                // Each member of the controlled-param enum is a row candidate. Every member must
                // have an entry in the map built by ToConroledPropMap, because the indexer below
                // throws KeyNotFoundException otherwise.
                foreach (ViewTemplateControlledParam controlledProp in Enum.GetValues(
                             typeof(ViewTemplateControlledParam)))
                {
                    var values = new Dictionary<int, string>();
                    foreach (var doc in docs)
                    {
                        // The key text is the name with the view type's enum name appended, e.g.
                        // "A" plus FloorPlan gives "AFloorPlan".
                        var key = new DocItemNameKey(
                            doc,
                            vtName + vtType);
                        if (!viewTemplateControlledParamValuesByDocByName.TryGetValue(
                                key,
                                out var docItemName2PropValues))
                        {
                            // Reached only on the first use of this document and template. The
                            // lookup cannot miss, because only names present in every document
                            // reach this loop.
                            var viewTemplate = viewTemplatesByDoc[doc][viewTemplateName];
                            var vt = cache.GetViewTemplateWrapper(viewTemplate);
                            docItemName2PropValues = ToConroledPropMap(vt);
                            viewTemplateControlledParamValuesByDocByName[key] = docItemName2PropValues;
                        }

                        values[doc.GetHashCode()] = docItemName2PropValues[controlledProp];
                    }

                    // A setting that is null or empty in every document produces no row.
                    if (values.All(v => string.IsNullOrEmpty(v.Value)))
                        continue;
                    // A row is marked different when the documents show more than one distinct
                    // string, and null and empty count as two distinct values. Example: "True",
                    // "True", "False" gives two distinct values, so IsDiff is true.
                    var isDiff = values.Values.Distinct().Count() > 1;
                    rows.Add(new PivotRow(
                        vtName,
                        controlledProp.GetLocalizedName(),
                        values,
                        isDiff)
                    {
                        ExtraName = vtType.ToString(),
                        RowsFilter = RowsFilter.ControlledParameters
                    });
                }

                // Schedule templates get only the schedule property set. The else branch, with
                // view properties, parameters, overrides, filters and worksets, runs for every
                // other view type.
                if (vtType == ViewType.Schedule)
                {
                    foreach (ScheduleProp schProp in Enum.GetValues(
                                 typeof(ScheduleProp)))
                    {
                        var values = new Dictionary<int, string>();
                        foreach (var doc in docs)
                        {
                            // Uses the same key format as the other caches, but this memo is
                            // separate, so a schedule's map never collides with the
                            // controlled-param entry stored under the same key.
                            var key = new DocItemNameKey(
                                doc,
                                vtName + vtType);
                            if (!schedulePropValuesByDocByName.TryGetValue(
                                    key,
                                    out var docItemName2PropValues))
                            {
                                var viewTemplate = viewTemplatesByDoc[doc][viewTemplateName];
                                var vt = cache.GetViewTemplateWrapper(viewTemplate);
                                docItemName2PropValues = ToSchedulePropMap(vt);
                                schedulePropValuesByDocByName[key] = docItemName2PropValues;
                            }

                            values[doc.GetHashCode()] = docItemName2PropValues[schProp];
                        }

                        if (values.All(v => string.IsNullOrEmpty(v.Value)))
                            continue;
                        var isDiff = values.Values.Distinct().Count() > 1;
                        rows.Add(new PivotRow(
                            vtName,
                            schProp.GetLocalizedName(),
                            values,
                            isDiff)
                        {
                            ExtraName = vtType.ToString(),
                            RowsFilter = RowsFilter.Props
                        });
                    }
                }
                else
                {
                    // View properties go through the same build, skip and diff steps as the
                    // control flags, using ToPropMap and their own memo.
                    foreach (ViewTemplateProp viewTemplateProp in Enum.GetValues(typeof(ViewTemplateProp)))
                    {
                        var values = new Dictionary<int, string>();
                        foreach (var doc in docs)
                        {
                            var key = new DocItemNameKey(
                                doc,
                                vtName + vtType);
                            if (!viewTemplatePropValuesByDocByName.TryGetValue(
                                    key,
                                    out var docItemName2PropValues))
                            {
                                var viewTemplate = viewTemplatesByDoc[doc][viewTemplateName];
                                var vt = cache.GetViewTemplateWrapper(viewTemplate);
                                docItemName2PropValues = ToPropMap(vt);
                                viewTemplatePropValuesByDocByName[key] = docItemName2PropValues;
                            }

                            values[doc.GetHashCode()] = docItemName2PropValues[viewTemplateProp];
                        }

                        if (values.All(v => string.IsNullOrEmpty(v.Value)))
                            continue;
                        var isDiff = values.Values.Distinct().Count() > 1;
                        // The eight view range properties share one localized group label so the
                        // grid can nest them together. Every other property leaves Grouping1 null
                        // and stays ungrouped.
                        string grouping1 = null;
                        switch (viewTemplateProp)
                        {
                            case ViewTemplateProp.ViewRangeTop:
                            case ViewTemplateProp.ViewRangeCutPlane:
                            case ViewTemplateProp.ViewRangeBottom:
                            case ViewTemplateProp.ViewRangeTopOffset:
                            case ViewTemplateProp.ViewRangeCutPlaneOffset:
                            case ViewTemplateProp.ViewRangeBottomOffset:
                            case ViewTemplateProp.ViewRangeViewDepth:
                            case ViewTemplateProp.ViewRangeViewDepthOffset:
                                grouping1 = ModPlusAPI.Language.GetItem("t82");
                                break;
                        }

                        rows.Add(new PivotRow(
                            vtName,
                            viewTemplateProp.GetLocalizedName(),
                            values,
                            isDiff)
                        {
                            ExtraName = vtType.ToString(),
                            Grouping1 = grouping1,
                            RowsFilter = RowsFilter.Props
                        });
                    }

                    // Collects this template's parameter items from every document, then
                    // ParameterComparer reduces them to one item per parameter it treats as equal.
                    // A parameter found in just one document therefore still gets a row.
                    var valsList = new List<ParamItem>();
                    foreach (var doc in docs)
                    {
                        var viewTemplate = viewTemplatesByDoc[doc][viewTemplateName];
                        var vt = cache.GetViewTemplateWrapper(viewTemplate);
                        var paramItems = vt.ParamItems;
                        valsList.AddRange(paramItems);
                    }

                    var valueItems = valsList.Distinct(new ParameterComparer()).ToList();
                    foreach (var paramItem in valueItems)
                    {
                        var values = new Dictionary<int, string>();
                        foreach (var doc in docs)
                        {
                            var viewTemplate = viewTemplatesByDoc[doc][viewTemplateName];
                            var vt = cache.GetViewTemplateWrapper(viewTemplate);
                            // Looks the parameter up again in each document with the same
                            // comparer. A document without it shows a fixed localized text instead
                            // of null, so its absence counts as a difference against any document
                            // that has it. Rows in this section are never skipped for being empty.
                            var paramItem2
                                = vt.ParamItems.FirstOrDefault(p => new ParameterComparer().Equals(p, paramItem));
                            values[doc.GetHashCode()] = paramItem2 != null
                                ? paramItem2.Value
                                : ModPlusAPI.Language.GetItem("t18");
                        }

                        var isDiff = values.Values.Distinct().Count() > 1;
                        rows.Add(new PivotRow(
                            vtName,
                            paramItem.Name,
                            values,
                            isDiff)
                        {
                            ExtraName = vtType.ToString(),
                            Grouping1 = ModPlusAPI.Language.GetItem("t83"),
                            RowsFilter = RowsFilter.Props
                        });
                    }

                    // Override categories for each document. A document's list may be null, and
                    // null lists are filtered out before the merge below.
                    var docCategories = docs.ToDictionary(
                        doc => doc,
                        doc =>
                            cache.GetViewTemplateWrapper(viewTemplatesByDoc[doc][viewTemplateName])
                                .OverideCategories);
                    // Union of categories across documents by Id, keeping the first occurrence's
                    // names and type. Unlike filters and worksets, a category present in only some
                    // documents is still compared.
                    var allCategories = docCategories.Values
                        .Where(list => list != null)
                        .SelectMany(list => list)
                        .GroupBy(c => c.Id)
                        .Select(g => g.First())
                        .ToList();
                    var categoryIds = allCategories.Select(c => c.Id);
                    foreach (var categoryId in categoryIds)
                    {
                        // The first record for this Id supplies the names and category type for
                        // every row of this category.
                        var categoryData = allCategories.FirstOrDefault(c => c.Id.Equals(categoryId));
                        foreach (OverrideProp overrideProp in Enum.GetValues(typeof(OverrideProp)))
                        {
                            // IsEnabled is never compared as a row of its own for categories.
                            if (overrideProp == OverrideProp.IsEnabled)
                                continue;
                            // Each cell holds the displayed value and whether that document
                            // actually overrides the setting. The flag only decides whether the
                            // row appears.
                            var values = new Dictionary<int, (string, bool)>();
                            foreach (var doc in docs)
                            {
                                var category = docCategories[doc]
                                    ?.FirstOrDefault(c => c.Id.Equals(categoryId));
                                var ov = category?.Overrides?.FirstOrDefault(o => o.NameProp == overrideProp);
                                var hasOv = ov?.IsOverride ?? false;
                                string val = null;
                                // With no override entry, a document shows a default instead of
                                // the entry's value: "True" for the five visibility settings, a
                                // localized text for DetailLevel, and null for anything else.
                                // hasOv stays false, so a missing entry compares equal to an entry
                                // holding that same default value.
                                if (ov == null)
                                {
                                    switch (overrideProp)
                                    {
                                        case OverrideProp.IsVisible:
                                        case OverrideProp.IsSurfaceForegroundPatternVisible:
                                        case OverrideProp.IsSurfaceBackgroundPatternVisible:
                                        case OverrideProp.IsCutForegroundPatternVisible:
                                        case OverrideProp.IsCutBackgroundPatternVisible:
                                            val = true.ToString();
                                            break;
                                        case OverrideProp.DetailLevel:
                                            val = ModPlusAPI.Language.GetItem("t84");
                                            break;
                                    }
                                }
                                else
                                {
                                    val = ov.Value;
                                }

                                values[doc.GetHashCode()] = (val, hasOv);
                            }

                            // Rows where no document overrides the setting are dropped, even if
                            // the displayed values differ. Example: values "True" and "False" with
                            // both flags false give no row.
                            if (!values.Values.Any(v => v.Item2))
                                continue;
                            // Difference is judged on displayed values only, so two documents with
                            // the same value but different override flags are not marked
                            // different.
                            var isDiff = values.Values.Select(v => v.Item1).Distinct().Count() > 1;
                            var valsAsDict = values.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Item1);
                            // A subcategory nests under its parent: Grouping1 takes the parent
                            // name and Grouping2 the subcategory name. A top-level category puts
                            // its own name in Grouping1 and leaves Grouping2 null. The category
                            // type picks the grid section, and any type other than model,
                            // annotation or analytical model throws ArgumentOutOfRangeException.
                            rows.Add(new PivotRow(
                                    vtName,
                                    overrideProp.GetLocalizedName(),
                                    valsAsDict,
                                    isDiff)
                                {
                                    ExtraName = vtType.ToString(), Grouping1 = categoryData.ParentCategoryName ?? categoryData.Name,
                                    Grouping2 = categoryData.ParentCategoryName != null ? categoryData.Name : null,
                                    RowsFilter = categoryData.CategoryType switch
                                    {
                                        CategoryType.Model => RowsFilter.ModelOverides,
                                        CategoryType.Annotation => RowsFilter.AnnotationOverides,
                                        CategoryType.AnalyticalModel => RowsFilter.AnaliticalOverides,
                                        _ => throw new ArgumentOutOfRangeException()
                                    }
                                });
                        }
                    }

                    // Filter overrides for each document; a document's list may be null.
                    var filtersByDoc = docs.ToDictionary(doc => doc,
                        doc =>
                            cache.GetViewTemplateWrapper(viewTemplatesByDoc[doc][viewTemplateName])
                                .FilterOverrides);
                    // Keeps names whose total count equals the number of documents. When each
                    // document lists a filter name once, that means the filter is applied in every
                    // document. A filter found in only some documents appears only in the presence
                    // rows below.
                    var filterNames = filtersByDoc.Values
                        .Where(list => list != null)
                        .SelectMany(list => list)
                        .GroupBy(c => c.Name)
                        .Where(g => g.Count() == docs.Count)
                        .Select(g => g.Key)
                        .ToHashSet();
                    foreach (var filterName in filterNames)
                    {
                        // Unlike the category loop, IsEnabled is not skipped here.
                        foreach (OverrideProp overrideProp in Enum.GetValues(typeof(OverrideProp)))
                        {
                            var values = new Dictionary<int, (string, bool)>();
                            foreach (var doc in docs)
                            {
                                // Filters are matched by string.Equals, which is an exact,
                                // case-sensitive ordinal comparison.
                                var filter = filtersByDoc[doc]
                                    ?.FirstOrDefault(c => c.Name.Equals(filterName));
                                var ov = filter?.Overrides?.FirstOrDefault(o => o.NameProp == overrideProp);
                                var hasOv = ov?.IsOverride ?? false;
                                // No defaults here: a missing filter or override entry gives a
                                // null value and a false flag.
                                var val = ov?.Value;
                                values[doc.GetHashCode()] = (val, hasOv);
                            }

                            // Same rule as for categories: a row is kept only if some document
                            // overrides the setting.
                            if (!values.Values.Any(v => v.Item2))
                                continue;
                            var isDiff = values.Values.Select(v => v.Item1).Distinct().Count() > 1;
                            var valsAsDict = values.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Item1);
                            // Grouping1 is the filter name, so all settings of one filter nest
                            // together.
                            rows.Add(new PivotRow(
                                    vtName,
                                    overrideProp.GetLocalizedName(),
                                    valsAsDict,
                                    isDiff)
                                {
                                    ExtraName = vtType.ToString(), Grouping1 = filterName,
                                    RowsFilter = RowsFilter.FilterOverrides
                                }
                            );
                        }
                    }

                    // All filter names from any document, deduplicated and sorted, feed presence
                    // rows that are always added, even when nothing differs.
                    var flNames = filtersByDoc.Values
                        .Where(list => list != null)
                        .SelectMany(list => list)
                        .Select(f => f.Name)
                        .Distinct()
                        .OrderBy(n => n)
                        .ToList();
                    foreach (var filterName in flNames)
                    {
                        var values = new Dictionary<int, string>();
                        foreach (var doc in docs)
                        {
                            // A null filter list counts as not having the filter. The cell is
                            // "True" or "False" from bool.ToString, so a filter missing from one
                            // document shows up as a difference there.
                            var filter = filtersByDoc[doc]
                                ?.Any(f => f.Name.Equals(filterName)) ?? false;
                            values[doc.GetHashCode()] = filter.ToString();
                        }

                        var isDiff = values.Values.Distinct().Count() > 1;
                        rows.Add(new PivotRow(
                            vtName,
                            filterName,
                            values,
                            isDiff)
                        {
                            ExtraName = vtType.ToString(), RowsFilter = RowsFilter.ExistsFilterOverrides
                        });
                    }

                    // Workset overrides for each document. As with filters, only names whose count
                    // equals the number of documents are compared.
                    var worksetsByDoc = docs.ToDictionary(doc => doc,
                        doc =>
                            cache.GetViewTemplateWrapper(viewTemplatesByDoc[doc][viewTemplateName])
                                .WorksetOverrides);
                    var worksetNames = worksetsByDoc.Values
                        .Where(list => list != null)
                        .SelectMany(list => list)
                        .GroupBy(w => w.Name)
                        .Where(g => g.Count() == docs.Count)
                        .Select(g => g.Key)
                        .ToHashSet();
                    foreach (var worksetName in worksetNames)
                    {
                        var values = new Dictionary<int, string>();
                        foreach (var doc in docs)
                        {
                            var workset = worksetsByDoc[doc]
                                ?.FirstOrDefault(w => w.Name.Equals(worksetName));
                            // The cell shows the localized visibility name, or "Unknown" when the
                            // document has no matching workset or no list. Workset rows are never
                            // skipped and have no grouping.
                            var tVal = workset?.Visibility.GetLocalizedName() ?? "Unknown";
                            values[doc.GetHashCode()] = tVal;
                        }

                        var isDiff = values.Values.Distinct().Count() > 1;
                        rows.Add(new PivotRow(
                            vtName,
                            worksetName,
                            values,
                            isDiff)
                        {
                            ExtraName = vtType.ToString(), RowsFilter = RowsFilter.WorksetVisibility
                        });
                    }
                }
            }

            // Rows are grouped by Name, and a group is kept whole when any of its rows is marked
            // different; otherwise the whole group is dropped. Example: rows with IsDiff false,
            // true, false under one Name are all kept, while a Name whose rows are all false
            // disappears. The columns list is returned unchanged.
            var diffRows = rows
                .GroupBy(r => r.Name)
                .Where(g => g.Count(r => r.IsDiff) > 0)
                .SelectMany(g => g)
                .ToList();
            return new PivotGridResult(columns, diffRows);
        }

        /// <summary>
        /// Turns each control flag into its ToString text. Build indexes this map for every member
        /// of the enum, so a member added to the enum also needs an entry here.
        /// </summary>
        private Dictionary<ViewTemplateControlledParam, string> ToConroledPropMap(ViewTemplateWrapper vt)
        {
            return new Dictionary<ViewTemplateControlledParam, string>
            {
                [ViewTemplateControlledParam.ViewScale] = vt.IsScaleControlled.ToString(),
                [ViewTemplateControlledParam.DisplayModel] = vt.IsDisplayModelControlled.ToString(),
                [ViewTemplateControlledParam.DetailLevel] = vt.IsDetailLevelControlled.ToString(),
                [ViewTemplateControlledParam.PartsVisibility] = vt.IsPartsVisibilityControlled.ToString(),
                [ViewTemplateControlledParam.UnderlayOrientation] = vt.IsUnderlayOrientationControlled.ToString(),
                [ViewTemplateControlledParam.Orientation] = vt.IsOrientationControlled.ToString(),
                [ViewTemplateControlledParam.PhaseFilter] = vt.IsPhaseFilterControlled.ToString(),
                [ViewTemplateControlledParam.Discipline] = vt.IsDisciplineControlled.ToString(),
                [ViewTemplateControlledParam.ShowHiddenLines] = vt.IsShowHiddenLinesControlled.ToString(),
                [ViewTemplateControlledParam.ColorSchemeLocation] = vt.IsColorSchemeLocationControlled.ToString(),
                [ViewTemplateControlledParam.ColorScheme] = vt.IsColorschemeControlled.ToString(),
                [ViewTemplateControlledParam.SystemColorScheme] = vt.IsSystemColorSchemeControlled.ToString(),
                [ViewTemplateControlledParam.ViewRange] = vt.IsViewRangeControlled.ToString(),
                [ViewTemplateControlledParam.DepthClipping] = vt.IsDepthClippingControlled.ToString(),
                [ViewTemplateControlledParam.ModelOverride] = vt.IsModelOverrideControlled.ToString(),
                [ViewTemplateControlledParam.AnnotationOverride] = vt.IsAnnotationOverrideControlled.ToString(),
                [ViewTemplateControlledParam.AnalyticalOveride] = vt.IsAnalyticalOverrideControlled.ToString(),
                [ViewTemplateControlledParam.FilterOverride] = vt.IsFilterOverrideControlled.ToString(),
                [ViewTemplateControlledParam.WorkSetsOverride] = vt.IsWorkSetsOverrideControlled.ToString(),
                [ViewTemplateControlledParam.RvtLinkOverride] = vt.IsRvtlinkOverrideControlled.ToString(),
                [ViewTemplateControlledParam.ModelDisplay] = vt.IsModelDisplayControlled.ToString(),
                [ViewTemplateControlledParam.Shadows] = vt.IsShadowsControlled.ToString(),
                [ViewTemplateControlledParam.SketchyLines] = vt.IsSketchyLinesControlled.ToString(),
                [ViewTemplateControlledParam.Lighting] = vt.IsLightingControlled.ToString(),
                [ViewTemplateControlledParam.PhotoExposure] = vt.IsPhotoExposureControlled.ToString(),
                [ViewTemplateControlledParam.AppearanceSchedule] = vt.IsAppearanceScheduleControlled.ToString()
            };
        }

        /// <summary>
        /// Copies the wrapper's string properties as they are, including the eight view range
        /// entries that Build groups under a shared label. Every ViewTemplateProp member needs an
        /// entry here, or the lookup in Build throws.
        /// </summary>
        private Dictionary<ViewTemplateProp, string> ToPropMap(ViewTemplateWrapper vt)
        {
            return new Dictionary<ViewTemplateProp, string>
            {
                [ViewTemplateProp.ViewScale] = vt.Scale,
                [ViewTemplateProp.DisplayModel] = vt.DisplayModel,
                [ViewTemplateProp.DetailLevel] = vt.DetailLevel,
                [ViewTemplateProp.PartsVisibility] = vt.PartsVisibility,
                [ViewTemplateProp.Discipline] = vt.Discipline,
                [ViewTemplateProp.ShowHiddenLines] = vt.ShowHiddenLines,
                [ViewTemplateProp.ColorSchemeLocation] = vt.ColorSchemeLocation,
                [ViewTemplateProp.ColorScheme] = vt.Colorscheme,
                [ViewTemplateProp.SystemColorScheme] = vt.SystemColorScheme,
                [ViewTemplateProp.ViewRangeTop] = vt.Top,
                [ViewTemplateProp.ViewRangeCutPlane] = vt.CutPlane,
                [ViewTemplateProp.ViewRangeBottom] = vt.Bottom,
                [ViewTemplateProp.ViewRangeTopOffset] = vt.TopOffset,
                [ViewTemplateProp.ViewRangeCutPlaneOffset] = vt.CutPlaneOffset,
                [ViewTemplateProp.ViewRangeBottomOffset] = vt.BottomOffset,
                [ViewTemplateProp.ViewRangeViewDepth] = vt.DepthPlane,
                [ViewTemplateProp.ViewRangeViewDepthOffset] = vt.DepthPlaneOffset,
                [ViewTemplateProp.Orientation] = vt.Orientation,
                [ViewTemplateProp.PhaseFilter] = vt.PhaseFilter,
                [ViewTemplateProp.UnderlayOrientation] = vt.UnderlayOrientation,
                [ViewTemplateProp.DepthClipping] = vt.DepthClipping,
            };
        }

        /// <summary>
        /// Schedule counterpart of the map above: the phase filter, text types and row colors are
        /// copied as strings, and the flags go through ToString. The StripeRows entry is filled
        /// from StripesOnSheets, not from a property of the same name.
        /// </summary>
        private Dictionary<ScheduleProp, string> ToSchedulePropMap(ViewTemplateWrapper vt)
        {
            return new Dictionary<ScheduleProp, string>
            {
                [ScheduleProp.PhaseFilter] = vt.PhaseFilter,
                [ScheduleProp.ShowTitle] = vt.ShowTitle.ToString(),
                [ScheduleProp.ShowHeaders] = vt.ShowHeaders.ToString(),
                [ScheduleProp.ShowGridLines] = vt.ShowGridLines.ToString(),
                [ScheduleProp.TitleTextType] = vt.TitleTextType,
                [ScheduleProp.HeaderTextType] = vt.HeaderTextType,
                [ScheduleProp.BodyTextType] = vt.BodyTextType,
                [ScheduleProp.HasStripedRows] = vt.HasStripedRows.ToString(),
                [ScheduleProp.StripeRows] = vt.StripesOnSheets.ToString(),
                [ScheduleProp.StripeFirstRowColor] = vt.StripeFirstRowColor,
                [ScheduleProp.StripeSecondRowColor] = vt.StripeSecondRowColor,
            };
        }
    }
}
