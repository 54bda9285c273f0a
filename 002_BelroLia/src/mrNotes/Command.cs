/*
 * Opens the notes window as a single modeless instance. Static fields keep the window and one
 * application event source across calls, so a repeated start only activates the open window, and
 * closing the project closes it. The view model loads its notes once the window has loaded, and
 * the Closed handler clears the static reference so that the next start builds a fresh window.
 */
using System;
using System.Windows;
using ModPlusAPI;
using ModPlusAPI.Windows;
using Renga;

namespace mrNotes
{
    /// <summary>
    /// The command (function)
    /// </summary>
    public class Command : ModPlus.IRengaFunction
    {
        private static MainWindow _mainWindow;
        private static ApplicationEventSource _applicationEventSource;

        public void Start()
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);
            try
            {
                // The event source is created and subscribed once, and later starts reuse it so
                // the handler is not attached twice.
                if (_applicationEventSource == null)
                {
                    _applicationEventSource = new ApplicationEventSource(new ApplicationClass());
                    _applicationEventSource.ProjectClosed += ApplicationEventSourceOnProjectClosed;
                }

                if (_mainWindow != null)
                {
                    _mainWindow.ActivateAndExpandContent();
                }
                else
                {
                    _mainWindow = new MainWindow();
                    var vm = new MainViewModel(_mainWindow, new ApplicationClass());
                    _mainWindow.DataContext = vm;

                    _mainWindow.Loaded += (_, _) => vm.LoadNotes();
                    _mainWindow.Closed += (_, _) => _mainWindow = null;

                    ModPlus.ModPlus.ShowModeless(_mainWindow);
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        private void ApplicationEventSourceOnProjectClosed()
        {
            _mainWindow?.Close();
            _mainWindow = null;
        }
    }
}
