/*
 * Lets the user pick two elements in turn, each limited by the same selection filter, casts them
 * to MEP curves and passes them to a connection service. The service's result report is then shown
 * over the Revit window. Pressing Escape while picking raises Revit's OperationCanceledException,
 * which ends the command as cancelled. Any other exception is shown and the command reports
 * failure.
 */
namespace syriRix.Commands
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using RenbeRia;
    using SelectionFilters;
    using Services;

    /// <summary>
    /// Соединить два соосных прямых элемента
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class ConnectStraightCommand : IExternalCommand
    {
        /// <inheritdoc/>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Sent before the try block, so the start is reported even when picking is cancelled.
            Statistic.SendCommandStarting(ModPlusConnector.Instance, 3);
            try
            {
                var uiDoc = commandData.Application.ActiveUIDocument;
                var doc = uiDoc.Document;
                // A direct cast: if the filter ever allowed a non-MEPCurve element, the
                // InvalidCastException would end in the failure branch below.
                var first = (MEPCurve)doc.GetElement(uiDoc.Selection.PickObject(ObjectType.Element, new ConnectStraightSelectionFilter()));
                var second = (MEPCurve)doc.GetElement(uiDoc.Selection.PickObject(ObjectType.Element, new ConnectStraightSelectionFilter()));

                var service = new ConnectStraightService(first, second);
                // Null is passed where the diffuser command passes its confirmed settings context.
                service.Connect(null);
                // The report is shown after Connect returns, with the Revit main window as its
                // owner.
                service.ResultService.Show(ModPlus.GetRevitWindowHandle());

                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // Escape during either pick ends here, before the service is created.
                return Result.Cancelled;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }
    }
}
