/*
 * Runs as a Revit external command that opens the plugin's main window without blocking Revit.
 * Only one window exists at a time. A later run brings the open window forward instead of creating
 * another. Any exception is shown in an exception box and the command reports failure.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using ModPlusAPI;
using ModPlusAPI.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using mprViewTemplateManager.DataContexts;
using RenbeRia;

namespace mprViewTemplateManager
{
    /// <summary>
    /// mprViewTemplateManager
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Shared across command runs: it is null while no window is open and is reset by the
        /// Closed handler.
        /// </summary>
        public static Views.MainWindow Window;
        
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // Reports the command start through a new connector object, not the shared
                // Instance.
                Statistic.SendCommandStarting(new ModPlusConnector());
                if (Window != null)
                {
                    Window.ActivateAndExpandContent();
                }
                else
                {
                    Window = new Views.MainWindow();
                    // Without this reset, a later run would try to activate a window that has
                    // already closed.
                    Window.Closed += (senderObj, args) => Window = null;
                    Window.DataContext = new MainContext();
                    // Shown modeless, so Execute returns at once while the window stays open.
                    RenbeRia.ModPlus.ShowModeless(Window);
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
