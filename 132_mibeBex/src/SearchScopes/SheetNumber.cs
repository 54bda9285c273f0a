/*
 * Uses the same sheet collection as the sheet-name scope, but tests and rewrites SheetNumber, and
 * it marks each item as needing a browser update.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using mibeBex.SearchResultItems;
using ModPlusAPI;

namespace mibeBex.SearchScopes
{
    public class SheetNumber : SearchScope
    {
        public override string Name => "SheetNumber";

        public override string DisplayName => Language.GetItem("ss15");

        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            foreach (var viewSheet in GetCollector(uiApplication, searchSettings)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_Sheets)
                .OfType<ViewSheet>())
            {
                // Only the sheet number is matched, not the name or title.
                var result = IsMatchSearchCriteria(viewSheet.SheetNumber, searchSettings);
                if (string.IsNullOrEmpty(result))
                    continue;

                yield return new ElementSearchResultItem(viewSheet, viewSheet.Title, result, DisplayName,
                    (element, newValue) => ((ViewSheet)element).SheetNumber = newValue)
                {
                    // The flag is set on every item from this scope.
                    NeedUpdateBrowser = true
                };
            }
        }
    }
}
