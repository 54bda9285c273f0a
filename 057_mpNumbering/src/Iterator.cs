/*
 * Carries out numbering after the settings dialog is accepted, choosing a path from
 * SettingsWindowViewModel.Instance.CurrentConfiguration. Element numbering either loops over
 * single user picks or selects, filters and sorts a batch before numbering it. Table numbering
 * covers one cell per pick, a row or column from one pick, or a range bounded by two picks in the
 * same table. All changes go through the caller's open transaction; the pick loops queue a
 * graphics flush after each item so results appear while the user keeps picking.
 */
namespace mpNumbering;

using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Helpers;

public class Iterator
{
    public void StartNumbering()
    {
        var config = SettingsWindowViewModel.Instance.CurrentConfiguration;
        // ByUserPick numbers objects one at a time; every other search method collects a selection
        // set.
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
        // Any method value not listed here does nothing.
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

    private void StartSingleElementNumbering()
    {
        var document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        var database = document.Database;
        // The counter rises only after an object is numbered, so a null pick uses up no number;
        // for example, picks A, null, B get counters 0 and 1.
        var numberCounter = 0;

        // The loop ends when the helper returns false, which ends the picking session.
        while (SelectionHelper.GetSingleObjectsFromUserWithNested(out var oid))
        {
            if (oid == ObjectId.Null)
            {
                continue;
            }

            var numberedString = NumberingHelper.GetSignleNumberedString(numberCounter);
            var entity = EntityHelper.GetEntitiesFromIds(new List<ObjectId> { oid }, true);

            EntityHelper.ApplyNumbering(entity[0], numberedString);
            database.TransactionManager.QueueForGraphicsFlush();
            numberCounter++;
        }
    }

    private void StartMultElementNumbering()
    {
        // Each stage can stop the command: an empty selection, filtering that fails or leaves
        // nothing, or a failed sort.
        if (!SelectionHelper.SelectTextObjects(out var oids) || oids.Count == 0)
            return;

        EntityHelper.ChangeValidBlockToValidAttributes(oids);
        var entities = EntityHelper.GetEntitiesFromIds(oids, true);
        if (!FilterHelper.FilterByAdditionalSettings(entities) || entities.Count == 0)
            return;

        if (!SortHelper.SortObjects(entities))
            return;

        NumberingHelper.ApplyNumbering(entities);
    }

    private void StartSingleCellNumbering()
    {
        var document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        var database = document.Database;
        var numberCounter = 0;

        // Same counter scheme as element picking: each accepted cell pick advances the counter by
        // one.
        while (SelectionHelper.GetTableAndHitInfoFromUser(out var table, out var tableHitTestInfo, "msg9"))
        {
            NumberingHelper.ApplyNumberingToCell(table, tableHitTestInfo, numberCounter);
            database.TransactionManager.QueueForGraphicsFlush();
            numberCounter++;
        }
    }

    private void StartRangeNumbering()
    {
        if (!SelectionHelper.GetTableAndHitInfoFromUser(out var firstTable, out var firstHit, "msg17"))
        {
            return;
        }

        // The second corner must lie in the same table as the first; a pick in another table is
        // ignored and the prompt repeats. Numbering the range ends the command.
        while (SelectionHelper.GetTableAndHitInfoFromUser(out var secondTable, out var secondHit, "msg18"))
        {
            if ((firstTable.Id != secondTable.Id))
            {
                continue;
            }

            NumberingHelper.ApplyNumberingToRange(firstTable, firstHit, secondHit);
            return;
        }
    }

    private void StartRowColumnNumbering()
    {
        if (!SelectionHelper.GetTableAndHitInfoFromUser(out var table, out var tableHitTestInfo, "msg9"))
        {
            return;
        }

        NumberingHelper.ApplyNumberingToTable(table, tableHitTestInfo);
    }
}
