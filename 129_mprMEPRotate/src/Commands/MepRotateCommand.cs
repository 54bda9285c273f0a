using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using ModPlusAPI.Windows;
using mprMEPRotate.DataContexts;
using mprMEPRotate.Services;
using mprMEPRotate.Views;
using System;

namespace mprMEPRotate.Commands
{
    /// <summary>
    /// Rotation of a fitting (with the connected elements) about its connection, by turns of a set angle
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class MepRotateCommand : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance, 1);

                var context = new MepRotateContext(new RotateService());
                var win = new MepRotateWindow { DataContext = context };

                // The turns made in the window are one undo entry, kept whether the window is accepted or not.
                using (var transGroup = new TransactionGroup(commandData.Application.ActiveUIDocument.Document, Language.GetItem("tr1")))
                {
                    transGroup.Start();
                    var result = RenbeRia.ModPlus.ShowModal(win) == true ? Result.Succeeded : Result.Cancelled;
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
