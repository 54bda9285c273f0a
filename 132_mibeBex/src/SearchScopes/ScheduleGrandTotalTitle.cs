/*
 * Searches schedules whose grand total title is shown and matches that title against the search
 * criteria. It yields items whose callback writes a new title into the schedule definition. A
 * schedule-to-sheet map is built once before the loop and reused to label every schedule.
 */
namespace mibeBex.SearchScopes;

using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using SearchResultItems;

/// <summary>
/// Заголовок общего итога в спецификации
/// </summary>
// ReSharper disable once InconsistentNaming
// ReSharper disable once IdentifierTypo
public class ScheduleGrandTotalTitle : SearchScope
{
    /// <inheritdoc />
    public override string DisplayName => Language.GetItem("scheduleGrandTotalTitle");
    
    /// <inheritdoc />
    public override string Name => nameof(ScheduleGrandTotalTitle);

    /// <inheritdoc />
    public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
    {
        // Needs an active UI document; its document feeds the sheet map.
        var doc = uiApplication.ActiveUIDocument.Document;

        // Кэшируем маппинг спецификация -> лист
        var sheetMap = Utils.BuildScheduleSheetMap(doc);

        foreach (var schedule in SearchScope.GetCollector(uiApplication, searchSettings)
                     .OfClass(typeof(ViewSchedule))
                     .OfType<ViewSchedule>())
        {
            var def = schedule.Definition;
            
            // Both flags must be on, so a title that is hidden, or that has no grand total row, is
            // skipped even if its text would match.
            if (!def.ShowGrandTotal || !def.ShowGrandTotalTitle)
                continue;

            var title = def.GrandTotalTitle;
            string searchResult = SearchScope.IsMatchSearchCriteria(title, searchSettings);
            if (string.IsNullOrEmpty(searchResult))
                continue;

            var sheetDisplay = Utils.GetScheduleSheetDisplay(schedule, sheetMap);
            // A schedule named "Doors" with the title "Total" gives "Doors", then the sheet text,
            // then " - Total".
            var displayName = $"{schedule.Name}{sheetDisplay} - {title}";

            // The definition itself is passed along so that the callback can set GrandTotalTitle
            // on it.
            yield return new ScheduleGrandTotalTitleSearchResultItem(
                schedule,
                displayName,
                searchResult,
                DisplayName,
                def,
                (scheduleDefinition, newValue) => scheduleDefinition.GrandTotalTitle = newValue);
        }
    }
}
