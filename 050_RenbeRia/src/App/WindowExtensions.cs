using System.Windows;

namespace RenbeRia
{
    /// <summary>
    /// Показ окон плагинов поверх главного окна Revit в виде <c>window.ShowModal()</c>
    /// </summary>
    public static class WindowExtensions
    {
        /// <summary>
        /// Показать окно модально поверх главного окна Revit
        /// </summary>
        /// <param name="window">Окно</param>
        public static bool? ShowModal(this Window window) => ModPlus.ShowModal(window);
    }
}
