/*
 * Opens the colorizer configuration window as a single modeless window; a repeated start only
 * activates the open one. The view model receives the window itself. The window's Loaded and
 * Closed events are forwarded to the view model's commands, so loading runs once the window is up
 * and cleanup runs when it closes. The static field is cleared on close, so the next run builds a
 * new window and context.
 */
namespace mprColorizer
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
    /// Раскраска элементов: немодальное окно конфигураций раскраски
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Shared across runs; only the Closed handler sets it back to null.
        /// </summary>
        private static MainWindow _window;

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // Sent on every run, including runs that only bring an open window forward.
                Statistic.SendCommandStarting(ModPlusConnector.Instance);

                // The window is modeless and single: a second start brings the open one forward.
                if (_window != null)
                {
                    _window.Activate();
                    return Result.Succeeded;
                }

                // Assigned only on the first run in a session.
                ModPlus.UiApplication ??= commandData.Application;
                _window = new MainWindow();
                var context = new MainContext(_window, commandData.Application);
                _window.DataContext = context;
                // Loading waits for the Loaded event, so it runs after the window and its visual
                // tree exist rather than in this method.
                _window.Loaded += (_, _) => context.OnLoadedCommand.Execute(null);
                _window.Closed += (_, _) =>
                {
                    // The context's close command runs before the field is cleared, so a later
                    // start cannot reuse a window that is being torn down.
                    context.OnClosedCommand.Execute(null);
                    _window = null;
                };
                ModPlus.ShowModeless(_window);
                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                // Any exception while building or showing the window is shown to the user and
                // reported as a failed command.
                ExceptionBox.Show(exception);
                return Result.Failed;
            }
        }
    }
}
