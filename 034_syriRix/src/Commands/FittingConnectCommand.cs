/*
 * Connects two user-picked MEP elements with a fitting. Both picks use the same selection filter,
 * and the elements are handed in pick order to FittingConnectService. The service's result report
 * is then shown over the Revit window. Esc at either pick cancels the command. Other exceptions
 * are shown and reported as Failed.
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
    /// Соединить два элемента фитингом
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class FittingConnectCommand : IExternalCommand
    {
        /// <inheritdoc/>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Index 2 identifies this sub-command in the usage statistics.
            Statistic.SendCommandStarting(ModPlusConnector.Instance, 2);
            try
            {
                var uiDoc = commandData.Application.ActiveUIDocument;
                var doc = uiDoc.Document;
                var first = doc.GetElement(uiDoc.Selection.PickObject(ObjectType.Element, new FittingConnectSelectionFilter()));
                // The second pick happens only after the first succeeds, so Esc here also cancels
                // with nothing changed.
                var second = doc.GetElement(uiDoc.Selection.PickObject(ObjectType.Element, new FittingConnectSelectionFilter()));

                var service = new FittingConnectService(first, second);
                service.Connect(null);
                // The report is parented to the Revit main window handle.
                service.ResultService.Show(ModPlus.GetRevitWindowHandle());

                return Result.Succeeded;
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
