/*
 * Revit command that gets MEP curves from EdgeTrayService and shows a modal window whose buttons
 * rotate those curves. All work done while the window is open runs inside one transaction group.
 * The dialog result decides between Succeeded and Cancelled. A Revit cancellation returns
 * Cancelled, and any other exception is shown to the user and returns Failed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Windows;
using mprMEPRotate.DataContexts;
using mprMEPRotate.Services;
using mprMEPRotate.Views;
using RenbeRia;
using System;
using System.Collections.Generic;

namespace mprMEPRotate.Commands
{
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class EdgeTrayCommand : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance, 3);

                var edgeTrayService = new EdgeTrayService();
                List<MEPCurve> mepCurves = edgeTrayService.GetRotateToEdgeMepCurves();
                var context = new EdgeTrayContext(edgeTrayService, mepCurves);
                var win = new EdgeTrayWindow { DataContext = context };

                using (var transGroup = new TransactionGroup(
                           commandData.Application.ActiveUIDocument.Document, Language.GetItem("tr1")))
                {
                    transGroup.Start();

                    // ShowModal returns true only when AcceptCommand sets DialogResult. Closing
                    // the window any other way gives Cancelled.
                    Result result = win.ShowModal() == true ? Result.Succeeded : Result.Cancelled;

                    // Assimilate runs for both outcomes, so rotations made before a cancel are
                    // kept as a single undo step.
                    transGroup.Assimilate();

                    return result;
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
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
