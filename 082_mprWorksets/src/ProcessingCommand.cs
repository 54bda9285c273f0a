/*
 * Command that keeps at most one modeless worksets window in the static Win. A repeated launch
 * brings the open window forward instead of creating another. For a new window, the context reads
 * the worksets before the window is created and shown modeless. The Closed handler resets Win to
 * null, so the next run builds a fresh window. Exceptions are shown in an error box and return
 * Failed.
 */
namespace mprWorksets
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using View;

    /// <summary>
    /// Рабочие наборы: окно списка рабочих наборов (одно на сеанс)
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class ProcessingCommand : IExternalCommand
    {
        /// <summary>
        /// Открытое окно (null - окно закрыто)
        /// </summary>
        public static MainWindow Win { get; private set; }

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance);
                if (Win != null)
                {
                    // The existing window is reused as it is, and the worksets are not read again.
                    Win.ActivateAndExpandContent();
                    return Result.Succeeded;
                }

                var context = new ProcessingContext();
                context.ReadWorksets();
                Win = new MainWindow { DataContext = context };
                // The handler is attached before the window is shown, so closing it always clears
                // the reference.
                Win.Closed += (_, _) => Win = null;
                RenbeRia.ModPlus.ShowModeless(Win);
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
