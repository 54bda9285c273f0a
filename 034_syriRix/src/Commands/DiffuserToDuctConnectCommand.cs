/*
 * Connects air terminals to ducts in three stages. First, one multi-pick collects both kinds of
 * element through a single filter. Next, a modal settings window is filled with the duct and
 * flexible duct types found in the document. Last, a service does the connection and shows a
 * report. The same air terminal wrappers go to both the settings context and the service.
 * Cancelling at any stage, or picking nothing of one kind, ends the command as cancelled.
 */
namespace syriRix.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Mechanical;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using RenbeRia;
    using Models.Equipment;
    using SelectionFilters;
    using Services;
    using View;
    using ViewModels;

    /// <summary>
    /// Присоединить диффузоры к воздуховодам
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class DiffuserToDuctConnectCommand : IExternalCommand
    {
        /// <inheritdoc/>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Sent before the try block, so the start is reported even if the user cancels.
            Statistic.SendCommandStarting(ModPlusConnector.Instance, 1);
            try
            {
                var uiDoc = commandData.Application.ActiveUIDocument;
                var doc = uiDoc.Document;

                // Diffusers and ducts are picked together; each diffuser goes to the duct nearest to it
                var picked = uiDoc.Selection.PickObjects(ObjectType.Element, new DiffuserToDuctConnectSelectionFilter())
                    .Select(r => doc.GetElement(r))
                    .ToList();
                // Every picked family instance is treated as an air terminal; this one wrapper
                // list is passed on to both the settings context and the service.
                var diffusers = picked.OfType<FamilyInstance>().Select(f => new AirTerminalWrapper(f)).ToList();
                // Only the ids of the picked ducts go on to the service.
                IList<ElementId> ductIds = picked.OfType<Duct>().Select(d => d.Id).ToList();
                // Both groups must be non-empty; for example, three terminals and no duct end here
                // as cancelled, and no window is shown.
                if (diffusers.Count == 0 || ductIds.Count == 0)
                    return Result.Cancelled;

                var collector = new CollectorService();
                // The type lists are built with ToList before the window opens, so the window
                // works on fixed lists.
                var context = new DiffuserToDuctConnectSettingsContext(
                    collector.GetDuctTypes().ToList(), collector.GetFlexDuctTypes().ToList(), diffusers);
                var window = new DiffuserToDuctConnectSettingsWindow { DataContext = context };
                // ShowModal returns a nullable bool; both false and null end the command without
                // connecting anything.
                if (ModPlus.ShowModal(window) != true)
                    return Result.Cancelled;

                var service = new DiffuserToDuctConnectService(ductIds, diffusers);
                // The confirmed context carries the user's choices into the connection.
                service.Connect(context);
                service.ResultService.Show(ModPlus.GetRevitWindowHandle());

                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // Escape during the multi-pick ends here, before any window is shown.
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
