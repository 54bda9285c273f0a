/*
 * Turns the configuration held by SettingsWindowViewModel.Instance into one of several numbering
 * flows, all running inside the caller's transaction. In pick mode, single objects are numbered
 * one at a time with a running counter. Otherwise text objects are selected, blocks are changed to
 * attributes, and the entities are filtered and sorted before being numbered in one pass. Table
 * modes number a row or column, a range between two cells of the same table, or cells picked one
 * by one. Each interactive loop ends when the selection helper returns false.
 */
using System.Collections.Generic;
using Teigha.DatabaseServices;
using solnoriaNumbering.Enum;
using solnoriaNumbering.Helpers;
using Application = HostMgd.ApplicationServices.Application;

// ReSharper disable SpecifyACultureInStringConversionExplicitly
// ReSharper disable CommentTypo
namespace solnoriaNumbering
{
    public class Iterator
    {
        public void StartNumbering()
        {
            var currentUserConfiguration = SettingsWindowViewModel.Instance.CurrentConfiguration;
            if (currentUserConfiguration.SearchMethod == SearchMethod.ByUserPick)
            {
                StartSingleElementNumbering();
            }
            else
            {
                StartMultElementNumbering();
            }
        }

        public void StartTableNumbering()
        {
            var currentUserConfiguration = SettingsWindowViewModel.Instance.CurrentConfiguration;
            // An enum value not listed here matches no case, and nothing happens.
            switch (currentUserConfiguration.TableNumerationMethod)
            {
                case TableNumerationMethod.Horizontal:
                case TableNumerationMethod.Vertical:
                    StartRowColumnNumbering();
                    break;
                case TableNumerationMethod.RangeHorizontalFirst:
                case TableNumerationMethod.RangeVerticalFirst:
                    StartRangeNumbering();
                    break;
                case TableNumerationMethod.UserPick:
                    StartSingleCellNumbering();
                    break;
            }
        }

        private void StartSingleElementNumbering()
        {
            var clsDoc = Application.DocumentManager.MdiActiveDocument;
            var clsBase = clsDoc.Database;
            // The counter advances only after an object has been numbered, so the picks valid,
            // null, valid use counters 0 and 1.
            var counter = 0;
            while (true)
            {
                if (SelectionHelper.GetSingleObjectsFromUserWithNested(out var objectId) == false)
                {
                    break;
                }

                // A null id repeats the prompt without using up a number.
                if (objectId == ObjectId.Null)
                {
                    continue;
                }

                var numberingString = NumberingHelper.GetSignleNumberedString(counter);
                var entities = EntityHelper.GetEntitiesFromIds(new List<ObjectId> {objectId}, true);
                EntityHelper.ApplyNumbering(entities[0], numberingString);
                // Flushing graphics after each pick makes the new number visible while the loop
                // waits for the next pick.
                clsBase.TransactionManager.QueueForGraphicsFlush();
                counter++;
            }
        }

        private void StartMultElementNumbering()
        {
            // A cancelled selection and an empty selection both end the flow before any entity is
            // opened.
            if (SelectionHelper.SelectTextObjects(out var validObjectIds) == false || validObjectIds.Count == 0)
            {
                return;
            }

            // The id list is processed here, before the entities are opened from it on the next
            // line.
            EntityHelper.ChangeValidBlockToValidAttributes(validObjectIds);
            var entities = EntityHelper.GetEntitiesFromIds(validObjectIds, true);
            // A false result from filtering, an empty result, or a false result from sorting each
            // stop the flow before numbering.
            if (FilterHelper.FilterByAdditionalSettings(entities) == false || entities.Count == 0)
            {
                return;
            }

            if (SortHelper.SortObjects(entities) == false)
            {
                return;
            }

            NumberingHelper.ApplyNumbering(entities);
        }

        private void StartSingleCellNumbering()
        {
            var clsDoc = Application.DocumentManager.MdiActiveDocument;
            var clsBase = clsDoc.Database;

            var counter = 0;
            while (true)
            {
                if (SelectionHelper.GetTableAndHitInfoFromUser(out var table, out var hitTestInfo, "msg9") ==
                    false)
                {
                    break;
                }

                // Each picked cell receives the current counter, starting at 0, and the counter
                // then advances.
                NumberingHelper.ApplyNumberingToCell(table, hitTestInfo, counter);
                counter++;
                // The table block is recomputed and the view regenerated so that the edited cell
                // shows before the next prompt.
                table.RecomputeTableBlock(true);
                clsBase.TransactionManager.QueueForGraphicsFlush();
                clsDoc.Editor.Regen();
            }
        }

        private void StartRangeNumbering()
        {
            // The first cell sets the table and the start of the range; cancelling here numbers
            // nothing.
            if (SelectionHelper.GetTableAndHitInfoFromUser(out var firstTable, out var firstHitTestInfo, "msg17") ==
                false)
            {
                return;
            }

            while (true)
            {
                if (SelectionHelper.GetTableAndHitInfoFromUser(out var secondTable, out var secondHitTestInfo,
                    "msg18"))
                {
                    // A second cell from another table repeats only the second prompt, and the
                    // first cell stays as chosen.
                    if (firstTable.Id != secondTable.Id)
                    {
                        continue;
                    }

                    NumberingHelper.ApplyNumberingToRange(firstTable, firstHitTestInfo, secondHitTestInfo);
                }

                // Reached after numbering the range or after the second prompt is cancelled.
                break;
            }
        }

        private void StartRowColumnNumbering()
        {
            if (SelectionHelper.GetTableAndHitInfoFromUser(out var table, out var hitTestInfo, "msg9") == false)
            {
                return;
            }

            NumberingHelper.ApplyNumberingToTable(table, hitTestInfo);
        }
    }
}
