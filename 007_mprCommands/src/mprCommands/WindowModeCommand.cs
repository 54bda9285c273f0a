/*
 * Revit external command that keeps at most one command window open. The first run creates a
 * WindowModeWindow bound to a new PanelModeContext and shows it modelessly; later runs only
 * activate the open window. A static field holds the window between runs.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using mprCommands.UI;
using RenbeRia;
using ModPlusAPI.Windows;
namespace mprCommands
{
using System.Windows;
using mprCommands.Contexts;
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class WindowModeCommand : IExternalCommand
    {
        private static WindowModeWindow _windowModeWindow;
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                if (_windowModeWindow == null)
                {
                    var context = new PanelModeContext();
                    _windowModeWindow = new WindowModeWindow { DataContext = context };
                    // Clearing the field when the window closes makes the next run create a new
                    // window, where it would otherwise activate a closed one.
                    _windowModeWindow.Closed += (_, _) =>
                    {
                        _windowModeWindow = null;
                    };
                    ModPlus.ShowModeless(_windowModeWindow);
                }
                else
                {
                    _windowModeWindow.Activate();
                }
                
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
