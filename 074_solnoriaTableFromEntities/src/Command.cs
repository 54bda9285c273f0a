/*
 * Runs the table-from-entities command: it records the start, locks the active drawing, opens a
 * transaction and hands the work to TableMaker. It commits only when TableMaker reports success
 * and aborts otherwise. Any exception is caught and shown in a dialog rather than passed to the
 * host.
 */
using System;
using HostMgd.ApplicationServices;
using ModPlusAPI.Windows;

// ReSharper disable InconsistentNaming
namespace solnoriaTableFromEntities
{
    public class Command
    {
        [Teigha.Runtime.CommandMethod("ModPlus", "solnoriaTableFromEntities", Teigha.Runtime.CommandFlags.UsePickSet)]
        public static void Start()
        {
            ModPlusAPI.Statistic.SendCommandStarting(ModPlusConnector.Instance);
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                var db = doc.Database;
                var maker = new TableMaker();
                // The transaction must be open before Start runs, because the settings and table
                // code read TopTransaction instead of opening their own.
                using (doc.LockDocument())
                {
                    using (var transaction = db.TransactionManager.StartTransaction())
                    {
                        if (maker.Start())
                            transaction.Commit();
                        else
                            transaction.Abort();
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }
    }
}
