using Autodesk.Revit.UI;

namespace RenbeRia.Abstractions
{
    /// <summary>
    /// Точка входа плагина, которую лаунчер вызывает при запуске и закрытии Revit
    /// </summary>
    public interface IApplicationEntryPoint
    {
        /// <summary>
        /// Запуск Revit
        /// </summary>
        /// <param name="application">Приложение Revit</param>
        void OnStartup(UIControlledApplication application);

        /// <summary>
        /// Закрытие Revit
        /// </summary>
        /// <param name="application">Приложение Revit</param>
        void OnShutdown(UIControlledApplication application);
    }
}
