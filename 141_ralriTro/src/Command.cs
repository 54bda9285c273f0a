namespace ralriTro
{
    using System;
    using System.Linq;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using ModPlusAPI.Windows;

    /// <summary>
    /// Копирование видов
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Функция куплена или идет пробный период: доступны все возможности (иначе - ограниченный режим)
        /// </summary>
        public static bool IsFullVersion { get; private set; }

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance);
                var trialDaysLeft = 0;
                IsFullVersion = Registration.IsFunctionBought(ModPlusConnector.Instance) ||
                                Registration.TestPeriodIsOn(ModPlusConnector.Instance, ref trialDaysLeft);

                // The window is modal, so the copying runs in the command's API context; the views selected in
                // the project browser are checked in the window's tree.
                var uiApplication = commandData.Application;
                var window = new MainWindow();
                var context = new MainContext(uiApplication, window);
                window.DataContext = context;
                context.ReadData(uiApplication.ActiveUIDocument.Selection.GetElementIds().ToList());
                window.Closed += (_, _) => context.SaveSettings();
                RenbeRia.ModPlus.ShowModal(window);
                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
                return Result.Failed;
            }
        }
    }
}
