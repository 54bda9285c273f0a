using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using ModPlusAPI.Windows;
using mprCopyElementsToOpenDocuments.ViewModels;
using mprCopyElementsToOpenDocuments.Views;
using RenbeRia;

namespace mprCopyElementsToOpenDocuments
{
    /// <summary>
    /// Копирование элементов в открытые документы
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Открытое окно плагина (null, если окно закрыто)
        /// </summary>
        private static MainView _window;

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance);

                // Повторный запуск только активирует открытое окно
                if (_window != null)
                {
                    _window.Activate();
                    return Result.Succeeded;
                }

                // The window is modeless: the copying runs through the Revit event, the documents may be switched
                _window = new MainView();
                _window.DataContext = new MainViewModel(commandData.Application, _window);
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
