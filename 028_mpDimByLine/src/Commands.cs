namespace mpDimByLine
{
    using Autodesk.AutoCAD.Runtime;
    using Handlers;
    using JetBrains.Annotations;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using UI;
    using Utils;
    using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

    /// <summary>
    /// Entry point for the AutoCAD command; opens the settings window and, if it is confirmed with
    /// a configuration chosen, places dimensions with that configuration.
    /// </summary>
    public static class Commands
    {
        [UsedImplicitly]
        [CommandMethod("ModPlus", "mpDimByLine", CommandFlags.Modal)]
        public static void MpDimByLine()
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance);
                var window = new MainWindow();
                if (Application.ShowModalWindow(window) == true &&
                    window.SelectedConfiguration != null)
                    new CreateDimensionHandler().Execute(window.SelectedConfiguration);
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
            }
            finally
            {
                // Clears the cached entity id list so the next run re-reads and re-filters the
                // current space, even after an exception.
                EntityUtils.ResetCache();
            }
        }
    }
}
