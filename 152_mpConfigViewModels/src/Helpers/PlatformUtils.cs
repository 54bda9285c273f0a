namespace mpConfig.Helpers
{
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Модули ModPlus, которые работают рядом с конфигуратором
    /// </summary>
    public static class PlatformUtils
    {
        /// <summary>
        /// Запустить модуль автообновления из папки ModPlus, если он есть и еще не запущен
        /// </summary>
        public static void CheckAndRunUpdater()
        {
            var updater = Path.Combine(ModPlusAPI.Constants.CurrentDirectory, "mpAutoUpdater.exe");
            if (File.Exists(updater) && !Process.GetProcessesByName("mpAutoUpdater").Any())
                Process.Start(updater);
        }
    }
}
