/*
 * Finds search matches in schedule column headings and in the text cells of each schedule's header
 * section, and yields result items whose callbacks write replacement text back. For each schedule,
 * field headings are checked first, and the trimmed text of every matching heading is remembered.
 * Header cells with the same text are then skipped, so one heading is not reported twice. The
 * header is scanned cell by cell, and a merged block counts only at its top-left cell. Results
 * come out lazily, so schedules are visited only as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using mibeBex.SearchResultItems;
using ModPlusAPI;
using SearchAndReplaceCore.ReplacementStrategies;

namespace mibeBex.SearchScopes
{
    public class ScheduleHeaders : SearchScope
    {
        public override string DisplayName => Language.GetItem("ss24");

        public override string Name => "ScheduleHeaders";

        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            var doc = uiApplication.ActiveUIDocument.Document;
            // The sheet map is built once per search and reused for every schedule's display
            // suffix.
            var sheetMap = Utils.BuildScheduleSheetMap(doc);
            foreach (var viewSchedule in GetCollector(uiApplication, searchSettings).OfClass(typeof(ViewSchedule)).OfType<ViewSchedule>())
            {
                var definition = viewSchedule.Definition;
                if (definition == null)
                    continue;

                var sheetDisplay = Utils.GetScheduleSheetDisplay(viewSchedule, sheetMap);

                // The comparison is ordinal, so "Area" and "area" are separate entries. The set is
                // per schedule and holds only headings that matched the search.
                var headingRows = new HashSet<string>(StringComparer.Ordinal);
                var fieldCount = definition.GetFieldCount();
                for (var i = 0; i < fieldCount; i++)
                {
                    var field = definition.GetField(i);
                    if (field == null)
                        continue;

                    // An empty or null result means no match, and the field is skipped. Otherwise
                    // the returned string goes into the result item.
                    var result = IsMatchSearchCriteria(field.ColumnHeading, searchSettings);
                    if (string.IsNullOrEmpty(result))
                        continue;

                    // The heading is trimmed so that a header cell with the same text but extra
                    // spaces still compares equal in the header-cell check below.
                    if (!string.IsNullOrEmpty(field.ColumnHeading))
                        headingRows.Add(field.ColumnHeading.Trim());

                    var displayName = $"{viewSchedule.Name}{sheetDisplay} - {field.GetName()}";
                    // The replacement callback assigns the new text to ColumnHeading of the field
                    // instance held by the item.
                    yield return new ScheduleFieldSearchResultItem(viewSchedule, displayName, result, DisplayName, field,
                        (scheduleField, newValue) => scheduleField.ColumnHeading = newValue);
                }

                // A schedule with no valid header section skips the cell scan. Its field results
                // have already been yielded.
                if (!viewSchedule.IsValidSectionType(SectionType.Header))
                    continue;

                var tableSectionData = viewSchedule.GetTableData().GetSectionData(SectionType.Header);
                if (tableSectionData == null)
                    continue;

                // When the title is hidden, int.MinValue matches no row, so isTitle is false
                // everywhere. With ShowTitle on and FirstRowNumber 0, row 0 is the title and is
                // exempt from the heading filter.
                var titleRow = definition.ShowTitle ? tableSectionData.FirstRowNumber : int.MinValue;

                for (var r = tableSectionData.FirstRowNumber; r <= tableSectionData.LastRowNumber; r++)
                {
                    for (var c = tableSectionData.FirstColumnNumber; c <= tableSectionData.LastColumnNumber; c++)
                    {
                        var cellText = Utils.GetCellTextSafe(() => viewSchedule.GetCellText(SectionType.Header, r, c));
                        var result = IsMatchSearchCriteria(cellText, searchSettings);
                        if (string.IsNullOrEmpty(result))
                            continue;

                        var mergedCell = tableSectionData.GetMergedCell(r, c);
                        // Only the top-left cell of a merged block is reported. For a block
                        // spanning columns 0 to 2 of row 1, cells (1,1) and (1,2) are skipped and
                        // (1,0) is yielded.
                        if (mergedCell != null && (r != mergedCell.Top || c != mergedCell.Left))
                            continue;

                        var isTitle = r == titleRow;
                        // A non-title cell whose trimmed text equals an already matched column
                        // heading is dropped as a duplicate of that field result.
                        if (!isTitle && headingRows.Contains(cellText.Trim()))
                            continue;

                        var displayName = $"{viewSchedule.Name}{sheetDisplay} - {cellText}";
                        // The item stores the row and column, and the callback fetches the header
                        // section data again from the schedule when the replacement runs.
                        yield return new ScheduleTitleSearchResultItem(viewSchedule, displayName, result, DisplayName, r, c,
                            (schedule, row, col, newValue) =>
                            {
                                var td = schedule.GetTableData().GetSectionData(SectionType.Header);
                                var t = td.GetCellType(row, col);
                                // Cells bound to parameters throw InvalidOperationException
                                // instead of being written. Every other cell type gets
                                // SetCellText.
                                if (t == CellType.Parameter || t == CellType.CombinedParameter || t == CellType.ParameterText)
                                    throw new InvalidOperationException("Ячейка привязана к параметру. Замена невозможна");

                                td.SetCellText(row, col, newValue);
                            });
                    }
                }
            }
        }
    }
}
