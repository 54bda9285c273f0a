/*
 * Searches the names of views that are not templates and yields one result item per match, listed
 * under the view's title. Each item carries an action that runs the name check and then renames
 * the view. Results are produced lazily, so the collector query and the matching run only as the
 * caller enumerates.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
// ReSharper disable AnonymousMethodArgumentIsNeverUsed.Local
// ReSharper disable AnnotateNotNullParameter
// ReSharper disable AnnotateNotNullTypeMember
// ReSharper disable AnnotateCanBeNullTypeMember
namespace mibeBex.SearchScopes
{
    /// <summary>
    /// View name
    /// </summary>
    public class ViewName : SearchScope
    {
        /// <inheritdoc />
        public override string Name => "ViewName";
        /// <inheritdoc />
        public override string DisplayName => ModPlusAPI.Language.GetItem("ss1");

        /// <inheritdoc />
        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            // The inverted class filter drops ViewSheet elements from the views category. The
            // template test keeps ordinary views only, which leaves template names to the
            // ViewTemplateName scope.
            foreach (var view in SearchScope.GetCollector(uiApplication, searchSettings)
                         .OfCategory(BuiltInCategory.OST_Views)
                         .WherePasses(new ElementClassFilter(typeof(ViewSheet), true))
                         .OfType<View>()
                         .Where(v => !v.IsTemplate))
            {
                var searchResultValue = SearchScope.IsMatchSearchCriteria(view.Name, searchSettings);
                // A null or empty return from IsMatchSearchCriteria means no match; a non-empty
                // return becomes the item's search result value.
                if (string.IsNullOrEmpty(searchResultValue))
                    continue;
                yield return new SearchResultItems.ElementSearchResultItem(
                    view,
                    view.Title,
                    searchResultValue,
                    DisplayName,
                    (element, newValue) =>
                    {
                        RevitNameValidator.ThrowIfInvalid(newValue);
                        element.Name = newValue;
                    });
            }
        }
    }
}
