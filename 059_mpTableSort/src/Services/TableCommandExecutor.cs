/*
 * Runs a table action inside one transaction on the active drawing: gets the selected table,
 * passes it to the action, and commits only if the action returns normally. Errors are shown to
 * the user, and no table means nothing is committed.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using mpTableSort.Exceptions;
using ModPlusAPI.Windows;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace mpTableSort.Services;

public static class TableCommandExecutor
{
    public static void Execute(Action<Table> command)
    {
        var document = Application.DocumentManager.MdiActiveDocument;
        Database database = document.Database;

        using Transaction tr = database.TransactionManager.StartTransaction();
        try
        {
            Table? table = TableSelector.GetSelectedTable();
            if (table == null)
            {
                return;
            }

            command(table);

            tr.Commit();
        }
        catch (NullableException nullableException)
        {
            nullableException.Show();
        }
        catch (TitleIncludeException titleIncludeException)
        {
            titleIncludeException.Show();
        }
        catch (Exception ex)
        {
            // Exception is the AutoCAD runtime type via the using alias, so this catch comes
            // before System.Exception, which takes all other errors.
            ExceptionBox.ShowInExceptionBox(ex);
        }
        catch (System.Exception ex)
        {
            tr.Abort();
            ExceptionBox.ShowInExceptionBox(ex);
        }
    }
}
