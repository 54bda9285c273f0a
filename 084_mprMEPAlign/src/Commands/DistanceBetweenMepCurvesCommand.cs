/*
 * Revit command that sets a distance between parallel MEP elements. A modal window edits the
 * settings held in DistanceBetweenMepCurvesContext, which are saved only when the window is
 * confirmed. SetDistance then runs pick-and-move rounds with the saved user configuration. A
 * cancellation during those rounds, which may come after earlier rounds were already applied,
 * returns Succeeded, while closing the window returns Cancelled.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Windows;
using mprMEPAlign.DataContexts;
using mprMEPAlign.Services;
using mprMEPAlign.Views;

namespace mprMEPAlign.Commands
{
    /// <summary>
    /// Команда задания расстояния между параллельными MEP элементами
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class DistanceBetweenMepCurvesCommand : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance, 2);
            try
            {
                var context = new DistanceBetweenMepCurvesContext();
                var win = new DistanceBetweenMepCurvesWindow { DataContext = context };
                // Anything but true, including a null result, ends the command before the settings
                // are saved.
                if (win.ShowModal() != true)
                    return Result.Cancelled;
                context.SaveSettings();
                return SetDistance(commandData.Application.ActiveUIDocument, context);
            }
            catch (OperationCanceledException)
            {
                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }

        /// <summary>
        /// Расставить выбранные элементы (выбранные до команды, иначе указанные) на заданном расстоянии от
        /// опорного; в цикле - снова и снова для указываемых элементов, пока пользователь не прервет выбор
        /// </summary>
        internal static Result SetDistance(UIDocument uiDocument, DistanceBetweenMepCurvesContext context)
        {
            var userConfig = context.UserConfig;
            do
            {
                var service = new DistanceBetweenMepCurvesService();
                var mepCurves = service.GetParallelMepWrappers(userConfig.IsRelativeVertical);
                // A null list ends the loop as Cancelled, even after successful earlier rounds; a
                // false from SetNewDistance stops it as Failed.
                if (mepCurves == null)
                    return Result.Cancelled;
                var supportCurve = service.GetSupportMepCurve(mepCurves);
                if (!service.SetNewDistance(mepCurves, supportCurve, userConfig))
                    return Result.Failed;

                // the next run of the cycle picks other elements
                uiDocument.Selection.SetElementIds(new List<ElementId>());
            }
            while (userConfig.IsCycle);

            // Reached after a single round when IsCycle is false; otherwise the loop leaves only
            // through a return or an exception.
            return Result.Succeeded;
        }
    }
}
