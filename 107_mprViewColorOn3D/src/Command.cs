namespace mprViewColorOn3D;

using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using ModPlusAPI.Windows;
using RenbeRia;

/// <summary>
/// Окно видов на 3D виде: немодальное, одно на сеанс (повторный запуск активирует его)
/// </summary>
[Regeneration(RegenerationOption.Manual)]
[Transaction(TransactionMode.Manual)]
public class Command : IExternalCommand
{
    private static MainWindow _mainWindow;

    /// <summary>
    /// Окно открыто
    /// </summary>
    public static bool HasMainWindow() => _mainWindow != null;

    /// <inheritdoc />
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            Statistic.SendCommandStarting(new ModPlusConnector());
            if (_mainWindow == null)
            {
                _mainWindow = new MainWindow();
                var context = new MainContext(_mainWindow);
                _mainWindow.DataContext = context;
                _mainWindow.Closed += (_, _) =>
                {
                    context.OnClosingCommand.Execute(null);
                    _mainWindow = null;
                };
                ModPlus.ShowModeless(_mainWindow);
            }
            else
            {
                _mainWindow.Activate();
            }

            return Result.Succeeded;
        }
        catch (Exception exception)
        {
            ExceptionBox.Show(exception);
            return Result.Failed;
        }
    }
}
