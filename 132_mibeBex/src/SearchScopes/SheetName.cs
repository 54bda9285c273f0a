/*
 * Tests the names of sheet instances against the search and yields items labelled with the sheet
 * title. A replacement validates the new name before setting Element.Name.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using mibeBex.SearchResultItems;
using ModPlusAPI;

namespace mibeBex.SearchScopes
{
    public class SheetName : SearchScope
    {
        public override string Name => "SheetName";

        public override string DisplayName => Language.GetItem("ss4");

        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            // Element types are excluded, the sheet category is applied, and OfType keeps only
            // ViewSheet instances from whichever collector the settings chose.
            foreach (var viewSheet in GetCollector(uiApplication, searchSettings)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_Sheets)
                .OfType<ViewSheet>())
            {
                var result = IsMatchSearchCriteria(viewSheet.Name, searchSettings);
                if (string.IsNullOrEmpty(result))
                    continue;

                // The match is made on Name, but the item shows Title.
                yield return new ElementSearchResultItem(viewSheet, viewSheet.Title, result, DisplayName,
                    (element, newValue) =>
                    {
                        RevitNameValidator.ThrowIfInvalid(newValue);
                        // This is reached only after validation passes.
                        element.Name = newValue;
                    });
            }
        }
    }
}
