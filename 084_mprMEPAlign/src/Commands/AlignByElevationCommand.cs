/*
 * Revit command that records its start under statistic index 5 and hands all the work to
 * AlignMepCurvesService.ExecuteAlignByElevation. A cancellation of either the .NET or the Revit
 * kind becomes Cancelled. Any other exception is shown in the ModPlus exception box and reported
 * as Failed.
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
    /// Команда выравнивания MEP элемента по высотной отметке другого
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class AlignByElevationCommand : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance, 5);
            try
            {
                new AlignMepCurvesService().ExecuteAlignByElevation();
                return Result.Succeeded;
            }
            catch (OperationCanceledException)
            {
                // Two catch clauses are needed because Revit's cancellation type is not the System
                // one; either ends the command without the exception box.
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
