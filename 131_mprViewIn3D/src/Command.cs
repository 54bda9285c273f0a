/*
 * Opens the section box window and first builds a section box around any elements already
 * selected. Both the IExternalCommand entry and the ribbon button reach the static Execute. A
 * static field keeps at most one window open; it is cleared when the window closes.
 */
using System;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Windows;
using mprViewIn3D.Model;
using mprViewIn3D.Services;
using mprViewIn3D.View;
using mprViewIn3D.ViewModel;

namespace mprViewIn3D
{
    /// <inheritdoc />
    [Transaction(TransactionMode.ReadOnly)]
    [Regeneration(RegenerationOption.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Holds the open window, or null when none is open. It is shared across all calls.
        /// </summary>
        private static SectionBoxView _mainWindow;

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Execute(commandData.Application);
                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                // The exception is shown to the user, and Revit is told the command failed.
                ExceptionBox.Show(exception);

                return Result.Failed;
            }
        }

        /// <summary>Execute command</summary>
        /// <param name="uiApplication">Revit UIApplication</param>
        public static void Execute(UIApplication uiApplication)
        {
            Statistic.SendCommandStarting(new ModPlusConnector());

            var sectionBox = new SectionBox();
            var selectionService = new ElementSelectionService();

            if (!ElementSelectionService.IsUiSelectionEmpty())
            {
                // The arguments select model elements (not linked ones) with no manual
                // orientation, the same flags the view model passes from SectionBox.IsModelElement
                // and IsManualMode.
                selectionService.GetElements(true, false);

                if (!selectionService.IsSelectionEmpty())
                {
                    sectionBox.CreateSectionBox(selectionService.SelectedElements, selectionService.OrientElement);
                }
            }

            // On a second run the existing window is only brought forward; the sectionBox built
            // above is not given to it.
            if (_mainWindow == null)
            {
                _mainWindow = new SectionBoxView();
                _mainWindow.DataContext = new SectionBoxViewModel(_mainWindow, sectionBox, uiApplication);
                // On close, the view model is disposed so it unsubscribes from Revit and service
                // events. The field is then cleared, so the next run builds a fresh window.
                _mainWindow.Closed += (_, _) =>
                {
                    if (_mainWindow.DataContext is IDisposable disposable)
                        disposable.Dispose();
                    _mainWindow = null;
                };
                ModPlus.ShowModeless(_mainWindow);
            }
            else
            {
                _mainWindow.ActivateAndExpandContent();
            }
        }
    }
}
