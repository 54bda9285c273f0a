/*
 * Searches the detail number text of viewports. Each viewport whose string parameter matches
 * yields an item listed by that text, and the item's replace action writes the new value back into
 * the same built-in parameter.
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
    /// Метка видового экрана
    /// </summary>
    public class ViewportLabel : SearchScope
    {
        /// <inheritdoc />
        public override string Name => "ViewportLabel";
        /// <inheritdoc />
        public override string DisplayName => ModPlusAPI.Language.GetItem("ss14");

        /// <inheritdoc />
        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            foreach (var viewport 
                     in SearchScope.GetCollector(uiApplication, searchSettings)
                     .OfCategory(BuiltInCategory.OST_Viewports)
                     .OfType<Viewport>())
            {
                var labelParameter = viewport.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER);
                // Viewports that lack the parameter, or hold it with a non-string storage type,
                // are skipped, so AsString is only read from a text parameter.
                if (labelParameter == null || labelParameter.StorageType != StorageType.String)
                    continue;

                var searchResultValue = SearchScope.IsMatchSearchCriteria(labelParameter.AsString(), searchSettings);
                if (string.IsNullOrEmpty(searchResultValue))
                    continue;

                yield return new SearchResultItems.ElementSearchResultItem(
                    viewport,
                    labelParameter.AsString(),
                    searchResultValue,
                    DisplayName,
                    (element, newValue) => element.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).Set(newValue));
            }
        }
    }
}
