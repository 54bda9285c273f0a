/*
 * Finds the places in a Revit document where a given line pattern is set as a projection or cut
 * pattern and records each place as a LinePatternUsedIn. Scan clears earlier results and stores
 * the pattern id and the element-search flag in fields. It then checks object styles of categories
 * and subcategories, then category and filter overrides in views whose display style can be
 * modified, and, when the flag is set, per-element overrides in non-template views. IsAddCategory
 * is the shared test for document-level styles and per-view category overrides. Usages exposes the
 * same list Scan fills, so its contents change whenever Scan runs again.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using miveNix.Extensions;
using miveNix.Models;

namespace miveNix.Services
{
    using View = Autodesk.Revit.DB.View;

    /// <summary>
    /// Scan document for using <see cref="LinePattern"/>
    /// </summary>
    public class LinePatternUsageScanner
    {
        /// <summary>
        /// Create scanner
        /// </summary>
        /// <param name="doc">Document for scan</param>
        public LinePatternUsageScanner(Document doc)
        {
            // The document is kept for the scanner's lifetime; each Scan queries it afresh.
            _document = doc;
            _usages = new List<LinePatternUsedIn>();
        }

        /// <summary>
        /// Collection with elements for report
        /// </summary>
        public IReadOnlyList<LinePatternUsedIn> Usages => _usages;

        /// <summary>
        /// Find all usages of line pattern
        /// </summary>
        /// <param name="id"><see cref="ElementId"/> for search</param>
        /// <param name="isSearchInElements">Is searching selected in settings?</param>
        public void Scan(ElementId id, bool isSearchInElements)
        {
            // Results from an earlier Scan are dropped, so Usages reflects only the latest pattern
            // id.
            _usages.Clear();
            _patternId = id;
            _isSearchInElements = isSearchInElements;
            // The order of the checks fixes the order of entries in Usages: object styles, then
            // view overrides, then element overrides.
            CheckObjectStyles();
            CheckOverridesViews();
            if(_isSearchInElements)
            {
                CheckOverridesElements();
            }
        }

        /// <summary>
        /// Check categories with setting style to object
        /// </summary>
        private void CheckObjectStyles()
        {
            foreach (Category objectStyleCategory in _document.Settings.Categories)
            {
                if (objectStyleCategory is null)
                    continue;
                if(IsAddCategory(objectStyleCategory))
                {
                    _usages.Add(LinePatternUsedIn.FromObjectStyleCategory(objectStyleCategory));
                }

                // Subcategories are checked even when the parent category does not use the
                // pattern, so a match on a subcategory alone is still recorded.
                if (objectStyleCategory.SubCategories != null)
                {
                    foreach (Category objectStyleSubCategory in objectStyleCategory.SubCategories)
                    {
                        if (IsAddCategory(objectStyleSubCategory))
                        {
                            _usages.Add(LinePatternUsedIn.FromObjectStyleSubCategory(objectStyleCategory, objectStyleSubCategory));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check categories with overrides in views
        /// </summary>
        private void CheckOverridesViews()
        {
            // Templates are included here; CanModifyDisplayStyle leaves out views whose graphics
            // cannot be overridden.
            var collector = new FilteredElementCollector(_document).OfClass(typeof(View)).Cast<View>().Where(v => v.CanModifyDisplayStyle());
            foreach (View view in collector)
            {
                if (view is null) continue;
                // Each category and subcategory is tested against this view's overrides, so the
                // work grows with the number of views times the number of categories.
                foreach (Category viewOverrisesCategory in _document.Settings.Categories)
                {
                    if (viewOverrisesCategory is null) continue;
                    
                    if(IsAddCategory(viewOverrisesCategory, view))
                    {
                        _usages.Add(LinePatternUsedIn.FromViewOverrideCategory(viewOverrisesCategory, view));
                    }
                    
                    if (viewOverrisesCategory.SubCategories != null)
                    {
                        foreach (Category category in viewOverrisesCategory.SubCategories)
                        {
                            if(IsAddCategory(category,
                                view))
                            {
                                _usages.Add(LinePatternUsedIn.FromViewOverrideSubCategory(viewOverrisesCategory,
                                    category, view));
                            }
                        }
                    }
                }

                // A view whose filters cannot be read is skipped after its category overrides have
                // already been recorded.
                ICollection<ElementId> filter;
                try
                {
                    filter = view.GetFilters();
                }
                catch
                {
                    continue;
                }

                foreach (ElementId id in filter)
                {
                    if (id is null)
                        continue;
                    OverrideGraphicSettings os;
                    try
                    {
                        os = view.GetFilterOverrides(id);
                    }
                    catch
                    {
                        continue;
                    }

                    // A filter counts when either its projection or its cut line pattern equals
                    // the pattern; ids that do not resolve to a FilterElement are ignored.
                    if (os.ProjectionLinePatternId == _patternId || os.CutLinePatternId == _patternId)
                    {
                        if (!(_document.GetElement(id) is FilterElement filterElement)) continue;
                        _usages.Add(LinePatternUsedIn.FromViewFilter(filterElement, view));
                    }
                }
            }
        }

        private void CheckOverridesElements()
        {
            // Unlike CheckOverridesViews, this method leaves out templates.
            var collector = new FilteredElementCollector(_document).OfClass(typeof(View)).OfType<View>()
                .Where(v => !v.IsTemplate && v.CanModifyDisplayStyle());
            foreach (View view in collector)
            {
                // A collector bound to a view returns only the elements visible in it, so an
                // override on a hidden element is not found.
                var elements = new FilteredElementCollector(_document, view.Id).WhereElementIsNotElementType();
                foreach (Element element in elements)
                {
                    if(element is null) continue;
                    OverrideGraphicSettings os;
                    try
                    {
                        os = view.GetElementOverrides(element.Id);
                    }
                    catch
                    {
                        continue;
                    }

                    // An element whose projection and cut patterns both match is recorded once.
                    if (os.ProjectionLinePatternId == _patternId || os.CutLinePatternId == _patternId)
                    {
                        _usages.Add(LinePatternUsedIn.FromViewElement(element, view));
                    }
                }
            }
        }

        /// <summary>
        /// Without a view, the category's own projection and cut patterns are compared; with a
        /// view, that view's category overrides are compared. A match on either pattern is enough,
        /// and a failing override lookup counts as no match.
        /// </summary>
        private bool IsAddCategory(Category category, View view = null)
        {
            if (category is null) return false;
            
            if (view is null)
            {
                if (category.GetLinePatternId(GraphicsStyleType.Projection) != _patternId &&
                    category.GetLinePatternId(GraphicsStyleType.Cut) != _patternId) return false;
            }
            else
            {
                OverrideGraphicSettings os;
                try
                {
                    os = view.GetCategoryOverrides(category.Id);
                }
                catch
                {
                    return false;
                }
                
                if(os.ProjectionLinePatternId != _patternId && os.CutLinePatternId != _patternId)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Set by each Scan and read by the check methods, so they hold meaningful values only from
        /// the first Scan on.
        /// </summary>
        private ElementId _patternId;
        private bool _isSearchInElements;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Document _document;

        private readonly List<LinePatternUsedIn> _usages;
    }
}
