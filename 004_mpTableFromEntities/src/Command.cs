/*
 * Runs the mpTableFromEntities AutoCAD command. It reports the start, locks the active document
 * and opens one transaction, then runs TableMaker inside it. The transaction is committed only
 * when TableMaker.Start returns true and aborted otherwise, so a cancelled dialog or a failed
 * build rolls back that transaction's changes. Any exception is shown in a dialog.
 */
namespace mpTableFromEntities
{
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Runtime;
    using ModPlusAPI;
    using ModPlusAPI.Windows;

    /// <summary>
    /// Автоматическое создание таблиц на основе имеющихся объектов
    /// </summary>
    public class Command
    {
        /// <summary>
        /// Init command
        /// </summary>
        [CommandMethod("ModPlus", "mpTableFromEntities", CommandFlags.UsePickSet)]
        public static void Start()
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database database = doc.Database;
                var tableMaker = new TableMaker();
                // The lock is held for the whole run because the table is appended and source
                // objects may be erased.
                using (doc.LockDocument())
                {
                    using (var tr = database.TransactionManager.StartTransaction())
                    {
                        // TableMaker and UserSettings fetch TopTransaction, so this transaction
                        // must already be open when Start is called.
                        if (tableMaker.Start())
                        {
                            tr.Commit();
                        }
                        else
                        {
                            tr.Abort();
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }
    }
}
