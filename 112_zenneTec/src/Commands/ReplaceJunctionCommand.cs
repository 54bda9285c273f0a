/*
 * Runs the junction-replacement command. It reports the command start to ModPlus statistics,
 * passes the active document to JunctionReplaceRunner and turns the outcome into a Revit result.
 * Button availability is left to the shared default rule.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using ModPlusAPI.Windows;
using zenneTec.Services;

namespace zenneTec.Commands
{
    /// <summary>
    /// Внешняя команда для "Замены тройника/отвода на врезку/присоединение"
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ReplaceJunctionCommand : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                ModPlusAPI.Statistic.SendCommandStarting(ModPlusConnector.Instance);
                var runner = new JunctionReplaceRunner();
                runner.Run(commandData.Application.ActiveUIDocument);

                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // Revit throws this when the user cancels, for example by pressing Esc during a
                // pick, so it counts as a cancel and not a failure.
                return Result.Cancelled;
            }
            catch (System.Exception exception)
            {
                // Any other error is shown to the user and reported to Revit as a failure.
                ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }
    }

    /// <summary>
    /// Доступность команды
    /// </summary>
    public class ReplaceJunctionCommandAvailability : IExternalCommandAvailability
    {
        /// <inheritdoc />
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return RenbeRia.App.DefaultButtonAvailability.IsCommandAvailable(applicationData);
        }
    }
}
