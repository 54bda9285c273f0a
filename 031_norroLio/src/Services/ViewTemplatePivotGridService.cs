/*
 * Compares Revit view templates across several documents and builds a pivot grid with one column
 * per document and rows for settings of each template whose name and view type occur in every
 * document. Build reads templates from DataCache and turns each template's wrapper into string
 * maps through the three private helpers, caching each map per document and template. From these
 * it emits rows for controlled-parameter flags, schedule or view properties, parameters, and
 * category, filter, workset and Revit link overrides. Each cell is keyed by its document's hash
 * code, which is also the id of that document's column. Only templates with at least one differing
 * row are returned.
 */
namespace norroLio.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Comparators;
    using Contracts;
    using Enums;
    using Extensions;
    using Models.Generic;
    using Models.ViewTemplate;
    using ModPlusAPI;

    /// <inheritdoc />
    public class ViewTemplatePivotGridService : IPivotGridService
    {
        /// <inheritdoc />
        public PivotGridResult Build(IReadOnlyList<Document> docs, DataCache cache)
        {
            // Per document, templates are keyed by the anonymous (Name, ViewType) pair, and only
            // the first template of each duplicate pair is kept. As a result, each key occurs at
            // most once per document, which is what the count test below relies on.
            var viewTemplatesByDoc = docs.ToDictionary(d => d,
                d => cache.GetViewTemplates(d).GroupBy(m => new { Name = m.Name, ViewType = m.ViewType })
                    .ToDictionary(g => g.Key, g => g.First()));

            // Anonymous types compare by value, so equal (Name, ViewType) pairs from different
            // documents group together. Example: with 3 documents, a pair found in all 3 has a
            // group count of 3 and is kept, while a pair found in only 2 is dropped.
            var commonViewTemplates = viewTemplatesByDoc.Values.SelectMany(d => d.Keys)
                .GroupBy(n => n).Where(g => g.Count() == docs.Count).Select(g => g.Key).ToHashSet();

            // Column ids are the documents' hash codes, and every val dictionary below is keyed
            // the same way, which is how a cell finds its column. The label is the localized word
            // plus a 1-based index, such as "… 1", "… 2".
            var columns = docs.Select((doc, i) => new ColumnInfo($"{Language.GetCommonItem("document")} {i + 1}",
                doc.GetHashCode())).ToList();

            // Per-document, per-template maps are built once and then reused for every enum value
            // of the matching loop below. Without this cache the wrapper would be flattened again
            // for each row.
            var propMapCache =
                new Dictionary<DocItemNameKey, Dictionary<ViewTemplateProp, string>>();
            var conroledPropMapCache =
                new Dictionary<DocItemNameKey, Dictionary<ViewTemplateControlledParam, string>>();

            // The schedule map cache is kept separate from the non-schedule one because the two
            // maps have different key enums.
            var scheduleMapProps =
                new Dictionary<DocItemNameKey, Dictionary<ScheduleProp, string>>();

            var rows = new List<PivotRow>();

            // The outer order is by template name only. Pairs that share a name but differ in view
            // type keep the set's enumeration order relative to each other.
            foreach (var viewTemplateName in commonViewTemplates.OrderBy(n => n.Name))
            {
                var name = viewTemplateName.Name;
                var viewType = viewTemplateName.ViewType;

                // Every ViewTemplateControlledParam value is looked up in the map, so
                // ToConroledPropMap must contain a key for each enum value, or the dictionary
                // indexer throws KeyNotFoundException.
                foreach (var controlledParam in Enum.GetValues(typeof(ViewTemplateControlledParam))
                    .Cast<ViewTemplateControlledParam>())
                {
                    var val = new Dictionary<int, string>();
                    foreach (var doc in docs)
                    {
                        // The cache key string joins the name and the view type's enum text
                        // without a separator, for example "Plan A" and FloorPlan give "Plan
                        // AFloorPlan".
                        var key = new DocItemNameKey(doc, $"{name}{viewType}");
                        if (!conroledPropMapCache.TryGetValue(key, out var map))
                        {
                            var vt = cache.GetViewTemplateWrapper(viewTemplatesByDoc[doc][viewTemplateName]);
                            map = ToConroledPropMap(vt);
                            conroledPropMapCache[key] = map;
                        }

                        // Each document contributes exactly one cell, stored under its hash code
                        // so that it lands in the matching column.
                        val[doc.GetHashCode()] = map[controlledParam];
                    }

                    // A row is skipped when no document has a value for that setting, so a
                    // property that every wrapper leaves null or empty never shows up.
                    if (val.All(v => string.IsNullOrEmpty(v.Value))) continue;

                    // A row is flagged as differing when the documents hold more than one distinct
                    // string. Example: "True", "True", "False" gives 2 distinct values, so the
                    // flag is true.
                    var cmp = val.Values.Distinct().Count() > 1;
                    rows.Add(new PivotRow(name, controlledParam.GetLocalizedName(), val, cmp)
                    {
                        ExtraName = $"{viewType}", RowsFilter = RowsFilter.ControlledParameters
                    });
                }

                // Schedules only get the schedule property rows. The view properties, parameters,
                // overrides, filters, worksets and links below apply only to non-schedule
                // templates.
                if (viewType == ViewType.Schedule)
                {
                    foreach (var schedulePropType in Enum.GetValues(typeof(ScheduleProp)).Cast<ScheduleProp>())
                    {
                        var val = new Dictionary<int, string>();
                        foreach (var doc in docs)
                        {
                            var key = new DocItemNameKey(doc, $"{name}{viewType}");
                            if (!scheduleMapProps.TryGetValue(key, out var map))
                            {
                                var vt = cache.GetViewTemplateWrapper(viewTemplatesByDoc[doc][viewTemplateName]);
                                map = ToSchedulePropMap(vt);
                                scheduleMapProps[key] = map;
                            }

                            val[doc.GetHashCode()] = map[schedulePropType];
                        }

                        if (val.All(v => string.IsNullOrEmpty(v.Value))) continue;

                        var cmp = val.Values.Distinct().Count() > 1;
                        rows.Add(new PivotRow(name, schedulePropType.GetLocalizedName(), val, cmp)
                        {
                            ExtraName = $"{viewType}", RowsFilter = RowsFilter.Props
                        });
                    }
                }
                else
                {
                    // Every ViewTemplateProp value is looked up here, so ToPropMap must cover the
                    // whole enum.
                    foreach (var viewTemplateProp in Enum.GetValues(typeof(ViewTemplateProp)).Cast<ViewTemplateProp>())
                    {
                        var val = new Dictionary<int, string>();
                        foreach (var doc in docs)
                        {
                            var key = new DocItemNameKey(doc, $"{name}{viewType}");
                            if (!propMapCache.TryGetValue(key, out var map))
                            {
                                var vt = cache.GetViewTemplateWrapper(viewTemplatesByDoc[doc][viewTemplateName]);
                                map = ToPropMap(vt);
                                propMapCache[key] = map;
                            }

                            val[doc.GetHashCode()] = map[viewTemplateProp];
                        }

                        if (val.All(v => string.IsNullOrEmpty(v.Value))) continue;

                        var cmp = val.Values.Distinct().Count() > 1;
                        // The eight view range properties are grouped under one localized heading,
                        // and all other properties get no group.
                        var category = viewTemplateProp switch
                        {
                            ViewTemplateProp.ViewRangeTop or ViewTemplateProp.ViewRangeCutPlane
                                or ViewTemplateProp.ViewRangeBottom or ViewTemplateProp.ViewRangeTopOffset
                                or ViewTemplateProp.ViewRangeCutPlaneOffset or ViewTemplateProp.ViewRangeBottomOffset
                                or ViewTemplateProp.ViewRangeViewDepth or ViewTemplateProp.ViewRangeViewDepthOffset
                                => Language.GetItem("t82"),
                            _ => null
                        };

                        rows.Add(new PivotRow(name, viewTemplateProp.GetLocalizedName(), val, cmp)
                        {
                            ExtraName = $"{viewType}", Grouping1 = category, RowsFilter = RowsFilter.Props
                        });
                    }
                    
                    // Parameter items of this template from every document are pooled, so a
                    // parameter that exists in just one document still gets a row.
                    var parameters = new List<ParamItem>();
                    foreach (var doc in docs)
                    {
                        var vt = cache.GetViewTemplateWrapper(viewTemplatesByDoc[doc][viewTemplateName]);
                        var paramItems = vt.ParamItems;
                        parameters.AddRange(paramItems);
                    }

                    // Duplicates are collapsed with ParameterComparer, so each parameter appears
                    // once, represented by the first matching item found.
                    var commonParams = parameters.Distinct(new ParameterComparer()).ToList();
                    foreach (var paramItem in commonParams)
                    {
                        var val = new Dictionary<int, string>();
                        foreach (var doc in docs)
                        {
                            // The same comparer is used to find the parameter in each document.
                            var item = cache.GetViewTemplateWrapper(viewTemplatesByDoc[doc][viewTemplateName])
                                .ParamItems.FirstOrDefault(p => new ParameterComparer().Equals(p, paramItem));
                            // When the parameter is missing from a document, a localized
                            // placeholder text is used instead, so it normally shows as a
                            // difference from the documents that have it. Unlike the rows above,
                            // parameter rows are never skipped for empty values.
                            val[doc.GetHashCode()] = item != null ? item.Value : Language.GetItem("t18");
                        }

                        var cmp = val.Values.Distinct().Count() > 1;
                        rows.Add(new PivotRow(name, paramItem.Name, val, cmp)
                        {
                            ExtraName = $"{viewType}",
                            Grouping1 = Language.GetItem("t83"),
                            RowsFilter = RowsFilter.Props
                        });
                    }

                    // A document's override category list may be null, and the null-conditional
                    // lookups below handle that.
                    var categoriesByDoc = docs.ToDictionary(doc => doc,
                        doc => cache.GetViewTemplateWrapper(viewTemplatesByDoc[doc][viewTemplateName]).OverideCategories);

                    // All categories found in any document are pooled and deduplicated by Id, with
                    // the first occurrence kept. Unlike filters and worksets, there is no test
                    // that a category exists in every document.
                    var commonCategories = categoriesByDoc.Values.Where(list => list != null).SelectMany(list => list)
                        .GroupBy(c => c.Id).Select(g => g.First()).ToList();
                    var categoryIds = commonCategories.Select(c => c.Id);
                    foreach (var categoryId in categoryIds)
                    {
                        // The kept first occurrence supplies the grouping names and category type
                        // used for every row of this category.
                        var category = commonCategories.FirstOrDefault(c => c.Id.Equals(categoryId));
                        foreach (OverrideProp overrideProp in Enum.GetValues(typeof(OverrideProp)))
                        {
                            // IsEnabled is left out only for categories. The filter loop below
                            // includes it.
                            if (overrideProp == OverrideProp.IsEnabled) continue;
                            var val = new Dictionary<int, (string Value, bool Active)>();
                            foreach (var doc in docs)
                            {
                                var docCategory =
                                    categoriesByDoc[doc]?.FirstOrDefault(c => c.Id.Equals(categoryId));

                                var prop =
                                    docCategory?.Overrides?.FirstOrDefault(o => o.NameProp == overrideProp);
                                // A document with no such category or no such override entry
                                // counts as not overridden.
                                var active = prop?.IsOverride ?? false;
                                string value = null;
                                // When no entry is recorded, a default text is filled in: "True"
                                // for the visibility properties, a localized text for DetailLevel,
                                // and null for the rest. This lets a missing entry compare equal
                                // to a recorded value with the same text.
                                if (prop == null)
                                {
                                    value = overrideProp switch
                                    {
                                        OverrideProp.IsVisible or OverrideProp.IsSurfaceForegroundPatternVisible
                                            or OverrideProp.IsSurfaceBackgroundPatternVisible
                                            or OverrideProp.IsCutForegroundPatternVisible
                                            or OverrideProp.IsCutBackgroundPatternVisible => true.ToString(),
                                        OverrideProp.DetailLevel => Language.GetItem("t84"),
                                        _ => value
                                    };
                                }
                                else
                                    value = prop.Value;

                                val[doc.GetHashCode()] = (value, active);
                            }

                            // A row appears only if at least one document marks this property as
                            // overridden.
                            if (!val.Any(v => v.Value.Active)) continue;
                            // The difference test looks only at the value text and ignores the
                            // Active flag. Two documents with equal text are not flagged even if
                            // only one overrides the property.
                            var cmp = val.Values.Select(v => v.Value).Distinct().Count() > 1;
                            // The Active flag is dropped here because PivotRow takes plain
                            // strings.
                            var promptValues = val.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Value);
                            // Subcategories are grouped under their parent name with their own
                            // name as the second level, and top-level categories use their name
                            // alone. A category type other than model, annotation or analytical
                            // model throws ArgumentOutOfRangeException.
                            rows.Add(new PivotRow(name, overrideProp.GetLocalizedName(), promptValues, cmp)
                            {
                                ExtraName = $"{viewType}",
                                Grouping1 = category.ParentCategoryName ?? category.Name,
                                Grouping2 = category.ParentCategoryName != null ? category.Name : null,
                                RowsFilter = category.CategoryType switch
                                {
                                    CategoryType.Model => RowsFilter.ModelOverides,
                                    CategoryType.Annotation => RowsFilter.AnnotationOverides,
                                    CategoryType.AnalyticalModel => RowsFilter.AnaliticalOverides,
                                    _ => throw new ArgumentOutOfRangeException()
                                }
                            });
                        }
                    }

                    var filtersByDoc = docs.ToDictionary(doc => doc,
                        doc => cache.GetViewTemplateWrapper(viewTemplatesByDoc[doc][viewTemplateName])
                            .FilterOverrides);

                    // Filter names are kept when their total count equals the number of documents.
                    // When names are unique within each document, this means the filter exists in
                    // every document.
                    var commonFilterNames = filtersByDoc.Values.Where(list => list != null).SelectMany(list => list)
                        .GroupBy(c => c.Name).Where(g => g.Count() == docs.Count).Select(g => g.Key).ToHashSet();
                    foreach (var filterName in commonFilterNames)
                    {
                        // Here every OverrideProp value is compared, including IsEnabled.
                        foreach (OverrideProp overrideProp in Enum.GetValues(typeof(OverrideProp)))
                        {
                            var val = new Dictionary<int, (string Value, bool Active)>();
                            foreach (var doc in docs)
                            {
                                var docFilter =
                                    filtersByDoc[doc]?.FirstOrDefault(c => c.Name.Equals(filterName));

                                var prop =
                                    docFilter?.Overrides?.FirstOrDefault(o => o.NameProp == overrideProp);
                                var active = prop?.IsOverride ?? false;
                                // With no recorded entry the value stays null, and no default text
                                // is filled in as it is for categories.
                                var value = prop?.Value;

                                val[doc.GetHashCode()] = (value, active);
                            }

                            // As with categories, only properties overridden in at least one
                            // document become rows, and differences are judged by value text
                            // alone.
                            if (!val.Any(v => v.Value.Active)) continue;
                            var cmp = val.Values.Select(v => v.Value).Distinct().Count() > 1;
                            var promptValues = val.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Value);
                            rows.Add(new PivotRow(name, overrideProp.GetLocalizedName(), promptValues, cmp)
                            {
                                ExtraName = $"{viewType}", Grouping1 = filterName, RowsFilter = RowsFilter.FilterOverrides
                            });
                        }
                    }

                    // This pass covers every filter name from any document, sorted. It records
                    // whether each document has the filter at all, so filters missing from some
                    // documents still show up.
                    var uniquieFilterNames = filtersByDoc.Values.Where(list => list != null).SelectMany(list => list)
                        .Select(f => f.Name).Distinct().OrderBy(n => n).ToList();
                    foreach (var filterName in uniquieFilterNames)
                    {
                        var val = new Dictionary<int, string>();
                        foreach (var doc in docs)
                        {
                            var any = filtersByDoc[doc]?.Any(f => f.Name.Equals(filterName)) ?? false;
                            // Presence is stored as the boolean's text, so a filter found in two
                            // of three documents gives "True", "True", "False" and is flagged.
                            val[doc.GetHashCode()] = any.ToString();
                        }

                        var cmp = val.Values.Distinct().Count() > 1;
                        rows.Add(new PivotRow(name, filterName, val, cmp)
                        {
                            ExtraName = $"{viewType}", RowsFilter = RowsFilter.ExistsFilterOverrides
                        });
                    }

                    var worksetsByDoc = docs.ToDictionary(doc => doc,
                        doc => cache.GetViewTemplateWrapper(viewTemplatesByDoc[doc][viewTemplateName])
                            .WorksetOverrides);

                    // Worksets use the same test as filters, with the name's total count equal to
                    // the document count.
                    var worksetNames = worksetsByDoc.Values.Where(list => list != null).SelectMany(list => list)
                        .GroupBy(w => w.Name).Where(g => g.Count() == docs.Count).Select(g => g.Key).ToHashSet();

                    foreach (var worksetName in worksetNames)
                    {
                        var val = new Dictionary<int, string>();
                        foreach (var doc in docs)
                        {
                            var wset = worksetsByDoc[doc]?.FirstOrDefault(w => w.Name.Equals(worksetName));
                            // A workset that cannot be found gives "Unknown", and otherwise the
                            // localized visibility name is used.
                            string visValue = wset?.Visibility.GetLocalizedName() ?? "Unknown";
                            val[doc.GetHashCode()] = visValue;
                        }

                        var cmp = val.Values.Distinct().Count() > 1;
                        rows.Add(new PivotRow(name, worksetName, val, cmp)
                        {
                            ExtraName = $"{viewType}", RowsFilter = RowsFilter.WorksetVisibility
                        });
                    }

                    var linksByDoc = docs.ToDictionary(doc => doc,
                        doc => cache.GetViewTemplateWrapper(viewTemplatesByDoc[doc][viewTemplateName])
                            .RvtLinkOverrides);
                    // Links are matched by name with the same all-documents count test. The result
                    // is a list here rather than a set.
                    var commonLinksNames = linksByDoc.Values.Where(list => list != null).SelectMany(list => list)
                        .GroupBy(x => x.Name).Where(g => g.Count() == docs.Count).Select(g => g.Key).ToList();
                    foreach (var linkName in commonLinksNames)
                    {
                        foreach (var overrideProp in Enum.GetValues(typeof(RevitLinkProp)).Cast<RevitLinkProp>())
                        {
                            var val = new Dictionary<int, string>();
                            foreach (var doc in docs)
                            {
                                var docLink = linksByDoc[doc]?.FirstOrDefault(x => x.Name == linkName);
                                // Only the VisibilityType and Visible values fill cells. Any other
                                // RevitLinkProp value would leave val empty, giving a row that is
                                // never flagged.
                                if (overrideProp == RevitLinkProp.VisibilityType)
                                    val[doc.GetHashCode()] = docLink?.VisibilityType.ToString() ?? "Unknown";

                                // Visibility is read straight from the matched link, which relies
                                // on the name filter above having found the link in each document.
                                if (overrideProp == RevitLinkProp.Visible)
                                    val[doc.GetHashCode()] = docLink.IsVisible.ToString();
                            }

                            var cmp = val.Values.Distinct().Count() > 1;
                            // Link rows use the enum's raw name as the label rather than a
                            // localized name, and they are grouped under the link name.
                            rows.Add(new PivotRow(name, overrideProp.ToString(), val, cmp)
                            {
                                ExtraName = $"{viewType}", Grouping1 = linkName, RowsFilter = RowsFilter.RevitLinkOverides
                            });
                        }
                    }
                }
            }

            // Rows are grouped by template name, and a template's rows are all kept if any of them
            // has IsDiff set. Example: template A with three rows, one differing, keeps all three,
            // while template B with no differing row is dropped. The grouping ignores view type,
            // so same-named templates of different types are kept or dropped together.
            var result =
                new PivotGridResult(columns,
                    rows.GroupBy(r => r.Name).Where(g => g.Count(r => r.IsDiff) > 0).SelectMany(g => g).ToList());

            return result;
        }

        /// <summary>
        /// Turns each "is controlled" flag of the wrapper into its text form, with one entry per
        /// ViewTemplateControlledParam value read by Build.
        /// </summary>
        private Dictionary<ViewTemplateControlledParam, string> ToConroledPropMap(ViewTemplateWrapper vt)
        {
            var map = new Dictionary<ViewTemplateControlledParam, string>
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
            return map;
        }

        /// <summary>
        /// Copies the wrapper's string properties as they are. Null or empty values here make Build
        /// skip that row when every document shares the emptiness.
        /// </summary>
        private Dictionary<ViewTemplateProp, string> ToPropMap(ViewTemplateWrapper vt)
        {
            var map = new Dictionary<ViewTemplateProp, string>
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
            return map;
        }
        
        /// <summary>
        /// Mixes plain strings with the text form of the wrapper's flags. The StripeRows key is
        /// filled from StripesOnSheets.
        /// </summary>
        private Dictionary<ScheduleProp, string> ToSchedulePropMap(ViewTemplateWrapper vt)
        {
            var map = new Dictionary<ScheduleProp, string>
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
            return map;
        }
    }
}
