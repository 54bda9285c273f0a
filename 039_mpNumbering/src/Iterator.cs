/*
 * Runs numbering after the settings dialog is confirmed, reading the chosen configuration from
 * SettingsWindowViewModel.Instance. StartNumbering and StartTableNumbering are the two entry
 * points chosen by Command, and each dispatches on the configuration to one routine. Element
 * numbering either loops over single user picks, numbering each one immediately, or takes one
 * selection that is converted, filtered and sorted before numbering. Table routines prompt for
 * cells through SelectionHelper and pass the table and hit info to NumberingHelper. All work runs
 * inside the transaction opened by Command, which commits it.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using mpNumbering.Helpers;

using System.Collections.Generic;

namespace mpNumbering
{
    /// <summary>
    /// Методы управляющие запуском проекта после сбора настроек
    /// </summary>
    public class Iterator
    {
        /// <summary>Performs start numbering with current settings</summary>
        public void StartNumbering()
        {
            var config = SettingsWindowViewModel.Instance.CurrentConfiguration;
            // ByUserPick numbers one pick at a time; every other search method uses one
            // multi-object selection.
            if (config.SearchMethod == Enum.SearchMethod.ByUserPick)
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
            var config = SettingsWindowViewModel.Instance.CurrentConfiguration;
            // Horizontal and Vertical share one routine, as do both range orders; any other value
            // does nothing.
            switch (config.TableNumerationMethod)
            {
                case Enum.TableNumerationMethod.Horizontal:
                case Enum.TableNumerationMethod.Vertical:
                    StartRowColumnNumbering();
                    break;
                case Enum.TableNumerationMethod.RangeHorizontalFirst:
                case Enum.TableNumerationMethod.RangeVerticalFirst:
                    StartRangeNumbering();
                    break;
                case Enum.TableNumerationMethod.UserPick:
                    StartSingleCellNumbering();
                    break;
            }
        }

        /// <summary>Запуск нумерации при выборе по одиночным элементам</summary>
        private void StartSingleElementNumbering()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            // Counts numbered picks from 0 and is passed to NumberingHelper for each string, so
            // the first pick uses 0 and the second uses 1.
            int number = 0;
            while (SelectionHelper.GetSingleObjectsFromUserWithNested(out var pickedObject))
            {
                // A null id keeps prompting without using up a number.
                if (pickedObject == ObjectId.Null)
                {
                    continue;
                }

                string numberedString = NumberingHelper.GetSignleNumberedString(number);

                // The single id is wrapped in a list to reuse the list-based helper, and
                // entities[0] is the picked object.
                var entities = EntityHelper.GetEntitiesFromIds(new List<ObjectId>{ pickedObject }, true);
                Entity entity = entities[0];
                EntityHelper.ApplyNumbering(entity, numberedString);
                // Queues a redraw so each numbered object shows the change while the user keeps
                // picking, before the transaction commits.
                db.TransactionManager.QueueForGraphicsFlush();
                number++;
            }
        }

        /// <summary> Запуск нумерации при выборе по нескольким элементам </summary>
        private void StartMultElementNumbering()
        {
            var isSuccess = SelectionHelper.SelectTextObjects(out List<ObjectId> allPickedObjectsIds);

            // Each stage returns early on failure or an empty result, so nothing is numbered
            // unless selection, filtering and sorting all succeed.
            if (!isSuccess || allPickedObjectsIds.Count == 0)
            {
                return;
            }

            // Called on the id list before GetEntitiesFromIds, so its changes to the ids take
            // effect before the entities are opened.
            EntityHelper.ChangeValidBlockToValidAttributes(allPickedObjectsIds);
            
            var entities = EntityHelper.GetEntitiesFromIds(allPickedObjectsIds, true);
            isSuccess = FilterHelper.FilterByAdditionalSettings(entities);
            
            // The count is checked after filtering, because the filter can leave nothing to
            // number.
            if (!isSuccess || entities.Count == 0)
            {
                return;
            }

            isSuccess = SortHelper.SortObjects(entities);
            
            if (!isSuccess)
            {
                return;
            }

            NumberingHelper.ApplyNumbering(entities);
        }


        /// <summary>
        /// Запуск нумерации одной ячейки таблицы
        /// </summary>
        private void StartSingleCellNumbering()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            int number = 0;
            // Same counter pattern as single elements, one number per picked cell; the loop ends
            // when the helper returns false.
            while (SelectionHelper.GetTableAndHitInfoFromUser(out Table table, out TableHitTestInfo hitInfoTable, "msg9"))
            {
                NumberingHelper.ApplyNumberingToCell(table, hitInfoTable, number);
                db.TransactionManager.QueueForGraphicsFlush();
                number++;
            }
        }

        private void StartRangeNumbering()
        {
            // The first pick fixes the table and the start cell; cancelling it ends the command.
            if (!SelectionHelper.GetTableAndHitInfoFromUser(out Table firstTable, out TableHitTestInfo firstHitInfoTable, "msg17"))
            {
                return;
            }
            while (SelectionHelper.GetTableAndHitInfoFromUser(out Table lastTable, out TableHitTestInfo lastHitInfoTable, "msg18"))
            {
                // A second pick on a different table is ignored and the user is asked again; only
                // a pick on the same table numbers the range and ends the loop.
                if (firstTable.Id != lastTable.Id)
                {
                    continue;
                }
                
                NumberingHelper.ApplyNumberingToRange(firstTable, firstHitInfoTable, lastHitInfoTable);
                break;
            }
        }
        
        private void StartRowColumnNumbering()
        {
            // One pick gives both the table and the starting cell for the whole row or column run.
            if (!SelectionHelper.GetTableAndHitInfoFromUser(out Table table, out TableHitTestInfo hitInfoTable, "msg9"))
            {
                return; 
            }
            
            NumberingHelper.ApplyNumberingToTable(table, hitInfoTable);
        }
    }
}
