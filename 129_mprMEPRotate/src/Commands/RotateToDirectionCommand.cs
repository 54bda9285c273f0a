/*
 * Runs the rotate-to-direction sub-command in three steps: the service gathers a fitting together
 * with its connected elements, the user picks a supporting MEP curve, and the service rotates the
 * fitting toward that curve. If no fitting model comes back, a message is shown and the command
 * ends before any picking. A cancelled pick ends as Cancelled, and any other exception is shown
 * and reported as Failed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ModPlusAPI;
using ModPlusAPI.Windows;
using mprMEPRotate.SelectionFilters;
using mprMEPRotate.Services;
using System;

namespace mprMEPRotate.Commands
{
    /// <summary>
    /// Rotation of a fitting (with the elements behind it) so that its free end points to a picked MEP curve
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class RotateToDirectionCommand : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // The 2 is this command's position in the connector's sub-command list.
                Statistic.SendCommandStarting(ModPlusConnector.Instance, 2);

                var service = new RotateToDirectionService();
                var rotateFittingModel = service.GetRotateFittingAndConnectedElements();
                // Null means no usable fitting was obtained, so the pick and the rotation are
                // never run on nothing.
                if (rotateFittingModel == null)
                {
                    MessageBox.Show(Language.GetItem("msg1"));
                    return Result.Cancelled;
                }

                // PickObject throws OperationCanceledException when the user cancels the pick, and
                // the first catch turns that into Cancelled instead of an error.
                var supportMepCurveRef = commandData.Application.ActiveUIDocument.Selection
                    .PickObject(ObjectType.Element, new MepCerveSelectionFilter(), Language.GetItem("t9"));
                return service.RotateToDirection(rotateFittingModel, supportMepCurveRef);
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
