/*
 * Opens the plugin's single modeless window when the Revit command runs, or brings the existing
 * window forward on later runs. The static Window field is the shared state. It is set when the
 * window is created and reset to null by the window's Closed handler, so a closed window is
 * rebuilt on the next run. The window's data context is a MainContext built over a new
 * QrCodeGenerator.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using mprQRCode.Services;
using mprQRCode.ViewModels;
using mprQRCode.Views;
using IModPlusPluginGeneral = ModPlusAPI.Abstractions.IModPlusPluginGeneral;
using SupportedProduct = ModPlusAPI.Enums.SupportedProduct;

namespace mprQRCode;

/// <summary>
/// Команда
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class Command : IExternalCommand
{
    /// <summary>
    /// Окно плагина
    /// </summary>
    public static MainWindow Window;

    /// <inheritdoc />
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
                // Clearing the field on close makes the next Execute create a new window instead
                // of activating one that is already closed.
                Window.Closed += (_, _) => Window = null;
                Window.DataContext = new MainContext(new QrCodeGenerator());
                // The window is modeless, so Execute returns while it stays open. Its model
                // changes are run through RenbeRiaEvent.
                ModPlus.ShowModeless(Window);
            }

            return Result.Succeeded;
        }
        catch (Exception exception)
        {
            // ReSharper disable once LocalizableElement
            ExceptionBox.ShowInExceptionBox(exception);
            // An exception raised while opening the window is shown in a dialog and reported to
            // Revit as a failed command.
            return Result.Failed;
        }
    }
}
