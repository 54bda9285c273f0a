/*
 * Registers an AutoCAD command that reports its start to ModPlus statistics, zooms to extents when
 * model space is active, and then opens SheetNumberMainWindow modally.
 */
namespace mpSheetNumbers
{
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.Runtime;

    /// <summary>
    /// Main plugin feature
    /// </summary>
    public class Function
    {
        /// <summary>
        /// Plugin command
        /// </summary>
        [CommandMethod("ModPlus", "mpSheetNumbers", CommandFlags.Modal)]
        public void StartFunction()
        {
            // Для статистики (не менять)
            ModPlusAPI.Statistic.SendCommandStarting(new ModPlusConnector());

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;

            // TileMode is true in model space; ZoomExtents is called late-bound through dynamic
            // COM, so it is resolved only at run time.
            if (db.TileMode)
            {
                ((dynamic)Application.AcadApplication).ZoomExtents();
            }
            
            SheetNumberMainWindow win = new SheetNumberMainWindow();
            // ShowModalWindow blocks the command until the window is closed.
            Application.ShowModalWindow(win);
        }
    }
}
