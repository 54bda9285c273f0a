/*
 * Opens the main window as one modeless instance: the first run builds it with a MainContext as
 * its DataContext, later runs bring it to the front, and closing it clears the static reference so
 * the next run rebuilds it.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using ModPlusAPI;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace mpTotals
{
    /// <summary>
    /// Команда программы
    /// </summary>
    public class Command
    {
        private static MainWindow _mainWindow;

        [CommandMethod("ModPlus", "mpTotals", CommandFlags.Modal)]
        public void Main()
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);

            if (_mainWindow == null)
            {
                _mainWindow = new MainWindow();
                var c = new Contexts.MainContext(_mainWindow);
                _mainWindow.DataContext = c;
                // Without this reset a closed window would be reused.
                _mainWindow.Closed += (_, __) => _mainWindow = null;
            }

            if (_mainWindow.IsLoaded)
                _mainWindow.Activate();
            else
                Application.ShowModelessWindow(Application.MainWindow.Handle, _mainWindow);
        }
    }
}
