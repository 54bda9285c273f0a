/*
 * Opens the Excel-to-schedule window for the schedule the user has open in Revit. When the active
 * graphical view is not a `ViewSchedule`, it shows a localized alert and returns `Cancelled`
 * without opening anything. Otherwise it builds an `ExcelToScheduleContext` around that schedule
 * and shows the window through `ModPlus.ShowModal`. Any exception thrown along the way is shown in
 * an exception box and ends the command as `Failed`. The availability class below enables the
 * button only when the same schedule check passes.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using RenbeRia;
using RenbeRia.App;
using ModPlusAPI;
using ModPlusAPI.Windows;
using fenlaLor.View.ExcelToSchedule;
using fenlaLor.ViewModel.ExcelToSchedule;

namespace fenlaLor.Commands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    internal class ExcelToScheduleCommand : IExternalCommand
    {
        public Result Execute(
            ExternalCommandData commandData,
            ref string message,
            ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance, 1);
                
                // The `is not ... activeSchedule` pattern both tests the view type and binds the
                // typed schedule, which the context needs in the next step.
                if (ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView is not ViewSchedule activeSchedule)
                {
                    MessageBox.Show(Language.GetItem("m18"), MessageBoxIcon.Alert);
                    return Result.Cancelled;
                }

                // The context receives the schedule and becomes the window's data context, so the
                // window works on this view only.
                var context = new ExcelToScheduleContext(activeSchedule);
                var win = new ExcelToScheduleWindow { DataContext = context };
                ModPlus.ShowModal(win);

                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }
    }

    public class ExcelToScheduleCommandAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(
            UIApplication applicationData, 
            CategorySet selectedCategories)
        {
            // Both conditions must hold, so the button is disabled on any view that is not a
            // schedule, the same test `Execute` repeats.
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, false, true) &&
                   applicationData.ActiveUIDocument.ActiveGraphicalView is ViewSchedule;
        }
    }
}
