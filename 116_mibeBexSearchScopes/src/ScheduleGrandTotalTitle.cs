/*
 * Searches the grand total titles of collected schedules and yields results whose replace action
 * assigns a new title on the schedule definition. A schedule-to-sheet map is built once per search
 * and used to add sheet information to each result's display name.
 */
using System.Collections.Generic;
using System.Linq;
using ModPlusAPI;
using mibeBex.SearchResultItems;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace mibeBex.SearchScopes;

public class ScheduleGrandTotalTitle : SearchScope
{
	public override string DisplayName => Language.GetItem("scheduleGrandTotalTitle");

	public override string Name => "ScheduleGrandTotalTitle";

	public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
	{
		Document doc = uiApplication.ActiveUIDocument.Document;
		var sheetMap = Utils.BuildScheduleSheetMap(doc);
		foreach (var viewSchedule in SearchScope.GetCollector(uiApplication, searchSettings, false)
			         .OfClass(typeof(ViewSchedule))
			         .OfType<ViewSchedule>())
		{
			var definition = viewSchedule.Definition;
			// Both the grand total and its title must be shown; otherwise the title is skipped
			// even if it would match.
			if (!definition.ShowGrandTotal || !definition.ShowGrandTotalTitle)
				continue;

			var result = SearchScope.IsMatchSearchCriteria(definition.GrandTotalTitle, searchSettings);
			if (string.IsNullOrEmpty(result))
				continue;
			string sheetDisplay = Utils.GetScheduleSheetDisplay(viewSchedule, sheetMap);
			// For example, a schedule named Doors with the title Total gives "Doors", then the
			// sheet text, then " - Total".
			var displayName = $"{viewSchedule.Name}{sheetDisplay} - {definition.GrandTotalTitle}";

			yield return new ScheduleGrandTotalTitleSearchResultItem(
				viewSchedule,
				displayName,
				result,
				DisplayName,
				definition,
				(scheduleDefinition, newValue) => scheduleDefinition.GrandTotalTitle = newValue);
		}
	}
}
