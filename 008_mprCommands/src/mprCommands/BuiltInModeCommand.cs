/*
 * Opens the built-in mode settings window modally with a fresh settings context. Any exception is
 * shown in an exception box and reported to Revit as a failure.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using mprCommands.Contexts;
using mprCommands.UI;
using ModPlusAPI;
using ModPlusAPI.Windows;

namespace mprCommands
{
    /// <inheritdoc />
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class BuiltInModeCommand : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            try
            {
                var vm = new BuiltInModeSettingsWindow { DataContext = new BuiltInModeSettingsContext() };
                RenbeRia.ModPlus.ShowModal(vm);
                // Succeeded is returned once the modal window closes, whatever the user did in it.
                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }
    }
}
