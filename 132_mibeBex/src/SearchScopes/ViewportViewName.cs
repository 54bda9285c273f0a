/*
 * Finds viewports whose view-name parameter matches and offers to rename the view placed in them,
 * not the viewport itself. Matching reads the viewport's parameter, while the list shows the
 * referenced view's own Name. At replace time the action looks the view up again from the
 * viewport's ViewId, then validates and assigns the new name.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
// ReSharper disable AnonymousMethodArgumentIsNeverUsed.Local
// ReSharper disable AnnotateNotNullParameter
namespace mibeBex.SearchScopes
{
    /// <summary>
    /// Имя вида на видовом экране
    /// </summary>
    public class ViewportViewName : SearchScope
    {
        /// <inheritdoc />
        public override string Name => "ViewportViewName";
        /// <inheritdoc />
        public override string DisplayName => ModPlusAPI.Language.GetItem("ss16");

        /// <inheritdoc />
        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            foreach (var viewport 
                     in SearchScope.GetCollector(uiApplication, searchSettings)
                     .OfCategory(BuiltInCategory.OST_Viewports)
                     .OfType<Viewport>())
            {
                var nameParameter = viewport.get_Parameter(BuiltInParameter.VIEWPORT_VIEW_NAME);
                // Only viewports that carry the parameter as text are matched; the others are
                // skipped without error.
                if (nameParameter == null || nameParameter.StorageType != StorageType.String)
                    continue;

                var searchResultValue = SearchScope.IsMatchSearchCriteria(nameParameter.AsString(), searchSettings);
                if (string.IsNullOrEmpty(searchResultValue))
                    continue;

                // A viewport whose ViewId does not resolve to a View yields no item, even after a
                // successful match.
                if (viewport.Document.GetElement(viewport.ViewId) is not View view)
                    continue;

                yield return new SearchResultItems.ElementSearchResultItem(
                    viewport,
                    view.Name,
                    searchResultValue,
                    DisplayName,
                    (element, newValue) =>
                    {
                        var containedView = element.Document.GetElement(((Viewport)element).ViewId) as View;
                        // If the view no longer resolves when Replace runs, the action does
                        // nothing and raises no error.
                        if (containedView != null)
                        {
                            RevitNameValidator.ThrowIfInvalid(newValue);
                            containedView.Name = newValue;
                        }
                    });
            }
        }
    }
}
