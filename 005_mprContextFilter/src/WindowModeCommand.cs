/*
 * Opens the filter as a modeless panel and keeps at most one instance in the static Win property.
 * The first Start initializes RevitInterop and builds a WindowModeViewModel on the current
 * dispatcher. It then loads the presets and shows the window. Later calls only activate and expand
 * that window. Win is cleared on close, and while it is set, BackgroundWindow refuses to open its
 * popup.
 */
namespace mprContextFilter
{
    using System;
    using System.Windows.Threading;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using Utils;
    using View;
    using ViewModels;

    /// <inheritdoc />
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class WindowModeCommand : IExternalCommand
    {
        /// <summary>
        /// Окно отображения фильтра в режиме панели (не окна)
        /// </summary>
        public static WindowMode Win { get; private set; } = null;

        /// <inheritdoc/>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return Start(commandData.Application);
        }

        /// <summary>
        /// Execute only forwards the UIApplication here. A failure is shown in ExceptionBox and
        /// returned to Revit as Failed.
        /// </summary>
        public static Result Start(UIApplication uiApplication)
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance, 1);

            try
            {
                if (Win == null)
                {
                    RevitInterop.Init(uiApplication);
                    var vm = new WindowModeViewModel
                    {
                        CurrentDispatcher = Dispatcher.CurrentDispatcher
                    };
                    vm.LoadPresets();
                    Win = new WindowMode
                    {
                        DataContext = vm
                    };
                    // Clearing Win on close lets the next Start build a fresh window instead of
                    // activating a closed one.
                    Win.Closed += (_, _) => Win = null;
                    ModPlus.ShowModeless(Win);
                }
                else
                {
                    Win.ActivateAndExpandContent();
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
