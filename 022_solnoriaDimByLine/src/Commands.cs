/*
 * Runs the plugin command: it reports the start, shows the settings window modally and, only when
 * the window returns true with a configuration chosen, passes that configuration to the dimension
 * handler; any exception goes to an error box.
 */
namespace solnoriaDimByLine
{
    using Handlers;
    using JetBrains.Annotations;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using Teigha.Runtime;
    using UI;
    using Utils;

    public static class Commands
    {
        [UsedImplicitly]
        [CommandMethod("ModPlus", "solnoriaDimByLine", CommandFlags.Modal)]
        public static void SolnoriaDimByLine()
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance);
                var window = new MainWindow();
                if (HostMgd.ApplicationServices.Application.ShowModalWindow(window) == true &&
                    window.SelectedConfiguration != null)
                    new CreateDimensionHandler().Execute(window.SelectedConfiguration);
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
            }
            finally
            {
                // Runs even after an exception, so the next command rebuilds the entity id cache
                // from its own configuration.
                EntityUtils.ResetCache();
            }
        }
    }
}
