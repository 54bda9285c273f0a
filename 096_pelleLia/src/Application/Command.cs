/*
 * Runs the plugin's Revit command as a single modeless window. A static field holds the open
 * window, so a repeat run only brings that window forward instead of building a second one. On a
 * fresh start, the rebar type and shape search caches are cleared, the window gets its view model
 * and is shown, and its Closed handler empties the field so the next run opens a new window. Two
 * static helpers serve the rest of the plugin: one opens the overlap and anchoring length dialog
 * for a bar type, the other reports the theme of the open window.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI.Windows;
using ModPlusStyle;
using pelleLia.ViewModels;
using pelleLia.Views;
using RenbeRia;

namespace pelleLia.Application
{
    /// <inheritdoc />
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Открытое окно плагина (null, если окно закрыто)
        /// </summary>
        private static MainWindow _mainWindow;

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // The usage statistic is sent before the early return, so a repeat run that only
                // activates the window is counted too.
                ModPlusAPI.Statistic.SendCommandStarting(ModPlusConnector.Instance);

                // Повторный запуск только активирует открытое окно
                if (_mainWindow != null)
                {
                    _mainWindow.ActivateAndExpandContent();
                    return Result.Succeeded;
                }

                // Caches are cleared only when a new window is created, so each window session
                // reads rebar types and shapes afresh.
                Reinforcement.Common.Services.RebarTypeService.Instance.ClearCache();
                Reinforcement.Common.Services.RebarShapeSearchService.Instance.ClearCache();
                _mainWindow = new MainWindow();
                var vm = new MainViewModel(_mainWindow);
                _mainWindow.DataContext = vm;
                // Emptying the field on close is what lets the next run create a window; without
                // it, later runs would try to activate a closed window.
                _mainWindow.Closed += (_, _) => _mainWindow = null;
                ModPlus.ShowModeless(_mainWindow);

                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                // Any exception is shown in a dialog and reported to Revit as Failed instead of
                // propagating.
                ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }

        /// <summary>
        /// Задание длины выпуска в диалоговом окне
        /// </summary>
        /// <param name="includeAnchoring">Включать анкеровку в расчет</param>
        /// <param name="includeOverlap">Включать нахлест в расчет</param>
        /// <param name="rebarBarTypeWrapper">Тип арматурного стержня</param>
        /// <returns>Значение выпуска</returns>
        public static double GetAnchoringWithChangeTopMost(
            bool includeAnchoring,
            bool includeOverlap,
            Reinforcement.Common.Models.RebarBarTypeWrapper rebarBarTypeWrapper)
        {
            return ModPlusAPI.Calculations.ReinforcementOverlapBox.Show(
                includeAnchoring,
                includeOverlap,
                rebarBarTypeWrapper.NominalDiameterMm,
                rebarBarTypeWrapper.RebarBarTypeName);
        }

        /// <summary>
        /// Метод, возвращающий статус темы - темная/светлая
        /// </summary>
        public static bool IsDarkTheme()
        {
            // With no open window the result is false, so the light theme is assumed.
            return _mainWindow != null && ThemeManager.GetTheme(_mainWindow.Resources).IsDark;
        }
    }
}
