/*
 * Entry point the Renga host calls to run the command. It reports the launch and subscribes once
 * to the project-closed event. It keeps at most one modeless main window: a repeated Start brings
 * that window forward, and closing the project closes it.
 */
namespace mrFindAndReplace
{
    using System;
    using System.Windows;
    using ModPlus;
    using ModPlus.Helpers;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using Renga;

    /// <inheritdoc />
    public class PluginStarter : IRengaFunction
    {
        private static MainWindow _mainWindow;
        /// <summary>
        /// Static and created only once, so repeated Starts never attach the project-closed handler
        /// twice.
        /// </summary>
        private static ApplicationEventSource _applicationEventSource;

        /// <inheritdoc />
        public void Start()
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);
            try
            {
                if (_applicationEventSource == null)
                {
                    _applicationEventSource = new ApplicationEventSource(new ApplicationClass());
                    _applicationEventSource.ProjectClosed += ApplicationEventSourceOnProjectClosed;
                }

                if (_mainWindow is not null)
                {
                    _mainWindow.Activate();
                    return;
                }

                _mainWindow = new MainWindow();
                _mainWindow.DataContext = new MainContext(ModPlusConnector.Instance, _mainWindow);
                // Clearing the field on close lets the next Start build a fresh window instead of
                // activating a closed one.
                _mainWindow.Closed += (_, _) => _mainWindow = null!;
                _mainWindow.ShowModeless();
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        private void ApplicationEventSourceOnProjectClosed()
        {
            _mainWindow?.Close();
            _mainWindow = null!;
        }
    }
}
