namespace ixriDor;

using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DataContexts;
using ModPlusAPI;
using ModPlusAPI.Windows;
using Views;

/// <summary>
/// Разрезание и соединение трубопроводов, воздуховодов и других линейных MEP-элементов
/// </summary>
[Regeneration(RegenerationOption.Manual)]
[Transaction(TransactionMode.Manual)]
public class Command : IExternalCommand
{
    private static MainWindow _window;

    /// <inheritdoc />
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);

            // The window is modeless and single: a second start brings the open one forward. The filter sets are
            // loaded when it opens and saved when it closes.
            if (_window != null)
            {
                _window.Activate();
                return Result.Succeeded;
            }

            _window = new MainWindow();
            var context = new MainDataContext(_window);
            _window.DataContext = context;
            _window.Loaded += (_, _) => context.OnLoadedCommand.Execute(null);
            _window.Closed += (_, _) =>
            {
                context.OnWindowClosed.Execute(null);
                _window = null;
            };
            RenbeRia.ModPlus.ShowModeless(_window);
            return Result.Succeeded;
        }
        catch (Exception exception)
        {
            ExceptionBox.Show(exception);
            return Result.Failed;
        }
    }
}
