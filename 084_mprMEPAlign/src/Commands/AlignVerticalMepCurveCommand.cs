/*
 * Revit command that aligns MEP curves vertically. It takes the MEP curves selected before the
 * command from AlignMepCurvesService, or the single element picked when there are none, and passes
 * the list to ExecuteVerticalAlignment on the same service instance. Cancellation of either kind
 * yields Cancelled; other errors go to the exception box and yield Failed.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using ModPlusAPI.Windows;
using mprMEPAlign.Services;

namespace mprMEPAlign.Commands
{
    /// <summary>
    /// Команда выравнивания MEP элементов по вертикали
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class AlignVerticalMepCurveCommand : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance, 4);
            try
            {
                // The elements selected before the command, else one picked
                var service = new AlignMepCurvesService();
                var mepCurves = service.GetPredSelectedMepCurves();
                // A count of 0 means nothing usable was selected beforehand, and the one service
                // instance serves both the fallback pick and the alignment.
                if (mepCurves.Count == 0)
                    mepCurves.Add(service.GetAlignableMepCurve());
                service.ExecuteVerticalAlignment(mepCurves);
                return Result.Succeeded;
            }
            catch (OperationCanceledException)
            {
                return Result.Cancelled;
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
