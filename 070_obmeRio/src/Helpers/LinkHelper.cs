using Autodesk.Revit.DB;
using System.IO;

namespace obmeRio.Helpers
{
    /// <summary>
    /// The link helper
    /// </summary>
    public static class LinkHelper
    {
        /// <summary>
        /// Проверяет наличие файла связи.
        /// Обычные пути проверяются через File.Exists.
        /// Серверные пути rsn://... — через RevitServerAvailabilityService.
        /// </summary>
        public static bool IsFileAccessible(string linkPath)
        {
            // Only rsn paths go to the service. Everything else, including null or empty, goes to
            // File.Exists, which returns false in those cases.
            if (RevitServerPathHelper.IsServerPath(linkPath))
            {
                // Серверный путь — проверяем доступность модели на сервере.
                // Используем глобальный синглтон, чтобы не создавать отдельный клиент на каждый путь.
                return Services.RevitServerAvailabilityService.Instance.IsModelAvailable(linkPath);
            }

            // Обычный путь — локальная/сетевая папка
            return File.Exists(linkPath);
        }
    }
}
