/*
 * Tests each schedule view's name against the search and yields one item per match. The display
 * text is the name plus the schedule's sheet suffix. Applying a replacement validates the new name
 * with RevitNameValidator before assigning Element.Name.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using mibeBex.SearchResultItems;
using ModPlusAPI;

namespace mibeBex.SearchScopes
{
    public class ScheduleName : SearchScope
    {
        public override string Name => "ScheduleName";

        public override string DisplayName => Language.GetItem("ss2");

        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            var doc = uiApplication.ActiveUIDocument.Document;
            // The map is built once, before the loop, and then passed for each schedule's display
            // lookup.
            var sheetMap = Utils.BuildScheduleSheetMap(doc);
            foreach (var viewSchedule in GetCollector(uiApplication, searchSettings).OfClass(typeof(ViewSchedule)).OfType<ViewSchedule>())
            {
                var result = IsMatchSearchCriteria(viewSchedule.Name, searchSettings);
                if (string.IsNullOrEmpty(result))
                    continue;

                var displayName = $"{viewSchedule.Name}{Utils.GetScheduleSheetDisplay(viewSchedule, sheetMap)}";
                yield return new ElementSearchResultItem(viewSchedule, displayName, result, DisplayName, (element, newValue) =>
                {
                    // Validation runs first, so an invalid name throws and the element keeps its
                    // old name.
                    RevitNameValidator.ThrowIfInvalid(newValue);
                    element.Name = newValue;
                });
            }
        }
    }
}
