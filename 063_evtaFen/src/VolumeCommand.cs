/*
 * Revit command that opens the layer-volumes window for the active document and returns Succeeded
 * once the modal window closes. It first reports the start to statistics. Any exception is shown
 * in an error box and the command returns Failed.
 */
namespace evtaFen;

using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using ModPlusAPI.Windows;
using UI;

/// <summary>
/// Объемы слоев: окно типов с составными конструкциями и объемами их слоев
/// </summary>
[Regeneration(RegenerationOption.Manual)]
[Transaction(TransactionMode.Manual)]
public class VolumeCommand : IExternalCommand
{
    /// <inheritdoc />
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);
            var doc = commandData.Application.ActiveUIDocument.Document;
            var window = new VolumeWindow(doc);
            // The context gets both the window and the document before the window is shown.
            window.DataContext = new VolumeContext(window) { Document = doc };
            RenbeRia.ModPlus.ShowModal(window);
            return Result.Succeeded;
        }
        catch (Exception exception)
        {
            ExceptionBox.Show(exception);
            return Result.Failed;
        }
    }
}
