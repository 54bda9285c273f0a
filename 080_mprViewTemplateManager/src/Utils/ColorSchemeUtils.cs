/*
 * Reads, lists and assigns color fill schemes on a view, limited to the spaces, areas and rooms
 * categories. GetCategoryIds narrows the view's supported color fill categories to those three,
 * and every public method works from that list. GetAvailableColorSchemes filters the document's
 * schemes by category and by whether they can be applied. GetColorScheme matches the view's
 * current scheme against that list. SetColorScheme clears the other spatial categories and assigns
 * the chosen scheme. Revit API exceptions during category lookup or the applicability check become
 * an empty list or false.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using mprViewTemplateManager.Models;

namespace mprViewTemplateManager.Utils
{
    public static class ColorSchemeUtils
    {
        private static readonly BuiltInCategory[] SpatialCategories =
        {
            BuiltInCategory.OST_MEPSpaces,
            BuiltInCategory.OST_Areas,
            BuiltInCategory.OST_Rooms
        };
        
        public static List<NamedElementWrapper> GetAvailableColorSchemes(
            View view,
            IList<NamedElementWrapper> documentColorSchemes)
        {
            // An empty wrapper always comes first and stands for "no scheme", so GetEmpty can
            // later find it in this list.
            var result = new List<NamedElementWrapper> { new NamedElementWrapper() };
            result.AddRange(
                GetCategoryIds(view).SelectMany(
                    categoryId => documentColorSchemes.Where(w =>
                        !w.IsEmpty && w.CategoryId == categoryId && CanApply(view, w))));
            return result;
        }
        
        public static NamedElementWrapper GetColorScheme(View view, IList<NamedElementWrapper> availableColorSchemes)
        {
            var categoryIds = GetCategoryIds(view);
            foreach (var categoryId in categoryIds)
            {
                var colorSchemeId = view.GetColorFillSchemeId(categoryId);
                if (colorSchemeId == ElementId.InvalidElementId)
                    continue;

                // Prefers the instance already in the given list, so the caller gets that list's
                // own object back.
                var colorScheme = Find(availableColorSchemes, colorSchemeId);
                if (colorScheme != null)
                    return colorScheme;
                // A scheme assigned to the view but absent from the list, for example one that
                // failed CanApply, is still reported by wrapping it anew.
                if (view.Document.GetElement(colorSchemeId) is ColorFillScheme scheme)
                    return new NamedElementWrapper(scheme, categoryId);
            }

            // The view has spatial categories but none holds a scheme, so the result is "none".
            // The parameter is read only when the view supports no spatial category at all.
            if (categoryIds.Count > 0)
                return GetEmpty(availableColorSchemes);
            return GetColorSchemeFromParameter(view, availableColorSchemes);
        }
        
        public static void SetColorScheme(View view, NamedElementWrapper colorScheme)
        {
            var categoryIds = GetCategoryIds(view);
            foreach (var categoryId in categoryIds)
            {
                // The target category is skipped here so it is not cleared and then set again.
                if (!colorScheme.IsEmpty && categoryId == colorScheme.CategoryId)
                    continue;

                // Set is called only when a scheme is actually assigned, so categories that are
                // already clear are left untouched.
                if (view.GetColorFillSchemeId(categoryId) != ElementId.InvalidElementId)
                    view.SetColorFillSchemeId(categoryId, ElementId.InvalidElementId);
            }

            if (colorScheme.IsEmpty)
                return;

            // Example: a rooms scheme on a view supporting rooms and areas clears the area scheme
            // and sets rooms only if it differs; if the view lacks the scheme's category, nothing
            // is assigned.
            foreach (var categoryId in categoryIds.Where(id => id == colorScheme.CategoryId))
            {
                if (view.GetColorFillSchemeId(categoryId) != colorScheme.ElementId)
                    view.SetColorFillSchemeId(categoryId, colorScheme.ElementId);
            }
        }
        
        private static NamedElementWrapper GetColorSchemeFromParameter(
            View view,
            IList<NamedElementWrapper> availableColorSchemes)
        {
            var colorScheme = view.get_Parameter(BuiltInParameter.VIEWER_COLOR_SCHEME);

            // A missing parameter and an invalid id both mean no scheme.
            var colorSchemeId = colorScheme?.AsElementId() ?? ElementId.InvalidElementId;
            if (colorSchemeId == ElementId.InvalidElementId)
                return GetEmpty(availableColorSchemes);

            var result = Find(availableColorSchemes, colorSchemeId);
            if (result != null)
                return result;

            // For an id that is not in the list, the parameter's display text becomes the name,
            // unless that text counts as "none".
            var s = colorScheme.AsValueString();
            return IsNoValueString(s) ? GetEmpty(availableColorSchemes) : new NamedElementWrapper(colorSchemeId, s);
        }
        
        /// <summary>
        /// Check parameter valueString to define parameter value is NONE
        /// </summary>
        /// <param name="valueString">As <see cref="Parameter.AsValueString"/> value</param>
        private static bool IsNoValueString(string valueString)
        {
            var s = valueString?.Trim();
            // Example: "  <None> " trims to angle-bracketed text and yields true, a blank string
            // yields true, and "Scheme A" yields false.
            return string.IsNullOrEmpty(s) || (s[0] == '<' && s[s.Length - 1] == '>');
        }
        
        private static NamedElementWrapper Find(IEnumerable<NamedElementWrapper> colorSchemes, ElementId elementId)
        {
            return colorSchemes.FirstOrDefault(w => !w.IsEmpty && w.ElementId == elementId);
        }
        
        private static NamedElementWrapper GetEmpty(IEnumerable<NamedElementWrapper> colorSchemes)
        {
            return colorSchemes.FirstOrDefault(w => w.IsEmpty) ?? new NamedElementWrapper();
        }
        
        private static List<ElementId> GetCategoryIds(View view)
        {
            // Built from BuiltInCategory values so they compare equal to the category ids the view
            // returns.
            var groupCategoryIds = SpatialCategories.Select(c => new ElementId(c)).ToList();
            try
            {
                return view.SupportedColorFillCategoryIds()
                    .Where(id => groupCategoryIds.Any(c => c == id)).ToList();
            }
            catch (ApplicationException)
            {
                return new List<ElementId>();
            }
        }
        
        private static bool CanApply(View view, NamedElementWrapper colorScheme)
        {
            try
            {
                return view.CanApplyColorFillScheme(colorScheme.CategoryId, colorScheme.ElementId);
            }
            catch (ApplicationException)
            {
                // Any API exception counts as "cannot apply", which drops the scheme from the
                // available list.
                return false;
            }
        }
    }
}
