/*
 * Defines the nanoCAD command peldeNia, which reports its start to statistics and then opens the
 * main window modally, with exceptions handled by SafeExecute.
 */
namespace peldeNia
{
    using ModPlusAPI;
    using Teigha.Runtime;
    using Application = HostMgd.ApplicationServices.Application;

    /// <summary>
    /// Команда
    /// </summary>
    public class Command
    {
        /// <summary>
        /// Запуск команды: окно стандартов оформления
        /// </summary>
        [CommandMethod("ModPlus", "peldeNia", CommandFlags.Modal)]
        public void Start()
        {
            // Sent before the window is created, so the launch is counted even if opening the
            // window fails.
            Statistic.SendCommandStarting(ModPlusConnector.Instance);
            SafeExecute.Execute(() => Application.ShowModalWindow(new MainWindow()));
        }
    }
}
