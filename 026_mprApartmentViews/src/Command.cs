/*
 * Runs the plugin command in Revit by reporting the start to statistics and then either bringing
 * the one open main window forward or creating it with a fresh view model and showing it modeless.
 * Any exception is shown in an exception box and returned as a failed result.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;
using ModPlusAPI.Abstractions;
using mprApartmentViews.ViewModels;
using mprApartmentViews.Views;
using ModPlusStyle.Controls;

namespace mprApartmentViews;

[Regeneration(RegenerationOption.Manual)]
[Transaction(TransactionMode.Manual)]
public class Command : IExternalCommand
{
    public const double Tolerance = 0.0001;

    /// <summary>
    /// Holds the single open window across command runs; it is null whenever no window is open.
    /// </summary>
    public static MainWindow Window;

    /// <inheritdoc/>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            ModPlusAPI.Statistic.SendCommandStarting(ModPlusConnector.Instance);
            if (Window != null)
            {
                Window.ActivateAndExpandContent();
            }
            else
            {
                Window = new MainWindow();
                // Clearing the static field on close makes the next run build a new window instead
                // of activating a closed one.
                Window.Closed += (_, _) => Window = null;
                var vm = new MainViewModel();
                Window.DataContext = vm;
                ModPlus.ShowModeless(Window);
            }

            return Result.Succeeded;
        }
        catch (Exception exception)
        {
            ModPlusAPI.Windows.ExceptionBox.ShowInExceptionBox(exception);
            return Result.Failed;
        }
    }
}
