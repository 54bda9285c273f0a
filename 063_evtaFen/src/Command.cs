/*
 * Runs the layer composition command: it reports the start, opens a StructureWindow for the active
 * document with a StructureContext bound to it, and shows it modally. Any exception is shown in an
 * exception box and the command returns Failed; otherwise it returns Succeeded once ShowModal
 * returns. With manual transaction mode Revit opens no transaction for the command.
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
/// Состав слоев типов: окно типов с составными конструкциями, их шаблонами и новым составом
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
            var doc = commandData.Application.ActiveUIDocument.Document;
            var window = new StructureWindow(doc);
            window.DataContext = new StructureContext(window) { Document = doc };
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
