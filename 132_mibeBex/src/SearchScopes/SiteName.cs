/*
 * Tests ProjectLocation names from the document's project locations and yields renamable items.
 * Because it iterates doc.ProjectLocations directly, the selected-elements option and GetCollector
 * play no part here.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using mibeBex.SearchResultItems;
using ModPlusAPI;

namespace mibeBex.SearchScopes
{
    public class SiteName : SearchScope
    {
        public override string Name => "SiteName";

        public override string DisplayName => Language.GetItem("siteName");

        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            var doc = uiApplication.ActiveUIDocument.Document;
            // OfType keeps only ProjectLocation entries from the set.
            foreach (var projectLocation in doc.ProjectLocations.OfType<Autodesk.Revit.DB.ProjectLocation>())
            {
                var result = IsMatchSearchCriteria(projectLocation.Name, searchSettings);
                if (string.IsNullOrEmpty(result))
                    continue;

                yield return new ElementSearchResultItem(projectLocation, projectLocation.Name, result, DisplayName,
                    (element, newValue) =>
                    {
                        // Validation runs first, so an invalid name throws before Element.Name is
                        // changed.
                        RevitNameValidator.ThrowIfInvalid(newValue);
                        element.Name = newValue;
                    });
            }
        }
    }
}
