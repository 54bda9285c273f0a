namespace mprFlipped;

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
/// Поиск и исправление отзеркаленных экземпляров семейств
/// </summary>
[Regeneration(RegenerationOption.Manual)]
[Transaction(TransactionMode.Manual)]
public class Command : IExternalCommand
{
    /// <inheritdoc />
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);

            // The window is modal, so the flips run in the command's API context.
            var window = new MainWindow { DataContext = new MainContext() };
            ModPlus.ShowModal(window);
            return Result.Succeeded;
        }
        catch (Exception exception)
        {
            ExceptionBox.Show(exception);
            return Result.Failed;
        }
    }
}
