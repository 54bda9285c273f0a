/*
 * Shows the model warnings window as a single modeless window; a repeated start only activates the
 * open one. The context is created and filled by Refresh before the window exists, so the window
 * has data when it first appears. On close, the context's OnClosed runs and the static field is
 * cleared, so a later start builds everything again.
 */
namespace mprWarningViewer
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using RenbeRia;
    using ViewModels;
    using Views;

    /// <summary>
    /// Предупреждения модели: немодальное окно
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Non-null only while a warnings window is open.
        /// </summary>
        private static MainWindow _window;

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance);
                if (_window != null)
                {
                    _window.Activate();
                    return Result.Succeeded;
                }

                ModPlus.UiApplication ??= commandData.Application;
                var context = new MainContext(commandData.Application);
                // Runs synchronously before any window exists; if it throws, the catch below
                // reports it and the field stays null.
                context.Refresh();
                // The field is set only after Refresh succeeds, so a failed load never leaves a
                // window reference behind.
                _window = new MainWindow { DataContext = context };
                _window.Closed += (_, _) =>
                {
                    // The context is told first; then the field is cleared so the next run creates
                    // a fresh context.
                    context.OnClosed();
                    _window = null;
                };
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
