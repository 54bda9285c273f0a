/*
 * Lets the user pick one MEP element and breaks every link between its connectors and connectors
 * of other elements, all inside one transaction. The picked element's connector manager is read
 * either from the curve itself or from the family instance's MEP model. Each of its connectors is
 * then disconnected from the end or curve connectors of other owners. Pressing Esc during the pick
 * ends as Cancelled. Any other exception is shown in the exception box and reported as Failed.
 */
namespace syriRix.Commands
{
    using System;
    using System.Linq;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using SelectionFilters;

    /// <summary>
    /// Отсоединить элемент от всех присоединенных к нему элементов
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class DisconnectConnectorsCommand : IExternalCommand
    {
        /// <inheritdoc/>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The index 4 is the same one used below to get the localized transaction name.
            Statistic.SendCommandStarting(ModPlusConnector.Instance, 4);
            try
            {
                var uiDoc = commandData.Application.ActiveUIDocument;
                var doc = uiDoc.Document;
                // PickObject throws OperationCanceledException when the user presses Esc, which
                // the first catch turns into Result.Cancelled.
                var element = doc.GetElement(uiDoc.Selection.PickObject(ObjectType.Element, new FittingConnectSelectionFilter()));
                // Pipes and ducts (MEPCurve) expose their connectors directly; any other picked
                // element is cast to FamilyInstance and read through its MEPModel.
                var connectorManager = element is MEPCurve mepCurve
                    ? mepCurve.ConnectorManager
                    : ((FamilyInstance)element).MEPModel.ConnectorManager;

                using (var t = new Transaction(doc, Language.GetPluginLocalName(ModPlusConnector.Instance.Name, 4)))
                {
                    t.Start();
                    foreach (var connector in connectorManager.Connectors.OfType<Connector>())
                    {
                        // Only the physical links to other elements are broken
                        foreach (var other in connector.AllRefs.OfType<Connector>()
                                     .Where(c => c.Owner.Id != element.Id && c.ConnectorType is ConnectorType.End or ConnectorType.Curve)
                                     .ToList())
                        {
                            // The references were copied with ToList first because each disconnect
                            // changes the connection set being walked. The owner check skips links
                            // back to the element itself.
                            connector.DisconnectFrom(other);
                        }
                    }

                    // If anything in the loop throws, the transaction is disposed without Commit
                    // and its changes are rolled back.
                    t.Commit();
                }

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
