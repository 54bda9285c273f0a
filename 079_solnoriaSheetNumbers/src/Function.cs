/*
 * Registers a modal command that runs inside SafeExecute, reports its start to statistics, zooms
 * to extents when model space is active, and then opens the sheet-numbering window and waits for
 * it to close.
 */
using HostMgd.ApplicationServices;
using ModPlusAPI;
using Teigha.DatabaseServices;
using Teigha.Runtime;
using Application = HostMgd.ApplicationServices.Application;

namespace solnoriaSheetNumbers
{
    public class Function
    {
        /// <summary>
        /// Запуск программы с ленты
        /// </summary>
        [CommandMethod("ModPlus", "solnoriaSheetNumbers", CommandFlags.Modal)]
        public void StartFunction()
        {
            SafeExecute.Execute(
                () =>
                {
                    // Статистика
                    Statistic.SendCommandStarting(new ModPlusConnector());

                    Document doc = Application.DocumentManager.MdiActiveDocument;
                    Database db = doc.Database;
                    // TileMode is true only while model space is current, so the zoom is skipped
                    // on paper-space layouts.
                    if (db.TileMode)
                    {
                        // Dynamic late binding lets ZoomExtents be called on the host's COM
                        // application object without a typed interop reference.
                        dynamic acadApp = Application.AcadApplication;
                        acadApp.ZoomExtents();
                    }

                    SheetNumberMainWindow form = new SheetNumberMainWindow();
                    form.ShowDialog();
                });
        }
    }
}
