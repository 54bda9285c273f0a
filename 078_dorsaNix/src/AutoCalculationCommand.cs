/*
 * Revit external command that records the command start in statistics and opens the automatic
 * calculation window modally, returning Succeeded once it closes normally. Cancellation exceptions
 * from .NET or the Revit API become Cancelled; any other exception is shown in an exception box
 * and returns Failed.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using ModPlusAPI.Windows;
using RenbeRia;
using dorsaNix.View;

namespace dorsaNix
{
    /// <summary>
    /// Команда автоматического расчета
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class AutoCalculationCommand : IExternalCommand
    {
        /// <inheritdoc/>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance);
                
                // Blocks until the window closes. Exceptions thrown while it is open reach the
                // catch blocks below.
                ModPlus.ShowModal(new AutoCalculationWindow());
                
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
                exception.ShowInExceptionBox();
                return Result.Failed;
            }
        }
    }
}
