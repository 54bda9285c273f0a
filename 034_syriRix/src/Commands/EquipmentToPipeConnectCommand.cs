/*
 * Lets the user pick several elements, splits them into equipment and pipes, and hands both lists
 * to a connection service that performs the work. Family instances become equipment wrappers and
 * pipes become pipe wrappers; any other picked element is ignored. The service's collected results
 * are shown once it finishes.
 */
namespace syriRix.Commands
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Plumbing;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using RenbeRia;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using Models.Equipment;
    using Models.MepCurves;
    using SelectionFilters;
    using Services;

    /// <summary>
    /// Соединение оборудования с трубой
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    internal class EquipmentToPipeConnectCommand : IExternalCommand
    {
        /// <inheritdoc/>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);
            try
            {
                var doc = commandData.Application.ActiveUIDocument.Document;

                // Finishing or cancelling the multi-pick ends selection; cancelling throws Revit's
                // OperationCanceledException, caught below.
                var pickResult = commandData.Application.ActiveUIDocument.Selection.PickObjects(
                    ObjectType.Element,
                    new EquipmentToPipeSelectionFilter());

                var equipments = new List<EquipmentWrapper>();
                var pipes = new List<PipeWrapper>();
                foreach (var reference in pickResult)
                {
                    var element = doc.GetElement(reference);
                    // Family instances are checked first, so a picked element is placed in at most
                    // one list.
                    if (element is FamilyInstance familyInstance)
                        equipments.Add(new EquipmentWrapper(familyInstance));
                    else
                    {
                        if (element is Pipe pipe)
                            pipes.Add(new PipeWrapper(pipe));
                    }
                }

                var service = new EquipmentToPipeConnectService(equipments, pipes);
                // The command does no transaction of its own; any document changes happen inside
                // the service.
                service.Connect(null);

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
