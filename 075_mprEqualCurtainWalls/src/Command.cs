using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using ModPlusAPI.Windows;
using mprEqualCurtainWalls.View;
using mprEqualCurtainWalls.ViewModel;
using RenbeRia;

namespace mprEqualCurtainWalls
{
    /// <summary>
    /// Поиск одинаковых витражей
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Открытое окно плагина (null, если окно закрыто)
        /// </summary>
        private static MainWindow _window;

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance);

                // Повторный запуск только активирует открытое окно
                if (_window != null)
                {
                    _window.ActivateAndExpandContent();
                    return Result.Succeeded;
                }

                // The window is modeless: the search picks in the model and the parameters are filled through
                // the Revit event
                _window = new MainWindow();
                _window.DataContext = new MainContext(_window);
                _window.Closed += (_, _) => _window = null;
                ModPlus.ShowModeless(_window);
                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
                return Result.Failed;
            }
        }
    }
}
