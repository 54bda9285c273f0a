/*
 * Entry point of the Revit command: it reports the start to ModPlus statistics, then builds the
 * main window and its context from the active document and shows the window modally. An exception
 * from building or showing the window is shown in an exception box and the result becomes Failed.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using ModPlusAPI.Windows;
using obmeRio.ViewModels;
using obmeRio.Views;
using RenbeRia;

namespace obmeRio;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class Command : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        Statistic.SendCommandStarting(ModPlusConnector.Instance);

        try
        {
            var uiApplication = commandData.Application;
            var document = uiApplication.ActiveUIDocument.Document;
            var mainWindow = new MainWindow();
            var mainWindowContext = new MainWindowContext(document, mainWindow);
            // MainWindow sets its workset column visibility when DataContext is assigned, so the
            // context must be built before this line.
            mainWindow.DataContext = mainWindowContext;
            ModPlus.ShowModal(mainWindow);
            return Result.Succeeded;
        }
        catch (Exception exception)
        {
            ExceptionBox.ShowInExceptionBox(exception);
            return Result.Failed;
        }
    }
}
