/*
 * Revit external command that opens the built-in mode settings window as a modal dialog and
 * returns Succeeded. Any exception is shown in an exception box and reported to Revit as Failed.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Windows;
namespace mprCommands
{
using mprCommands.UI;
using mprCommands.Contexts;
using ModPlusStyle.Controls;
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class BuiltInModeCommand : IExternalCommand
    {
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // Each run builds a new settings context, so the command keeps no settings state
                // between runs.
                BuiltInModeSettingsWindow contextWindow = new BuiltInModeSettingsWindow { DataContext = new BuiltInModeSettingsContext() };
                
                ModPlus.ShowModal(contextWindow);
                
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
