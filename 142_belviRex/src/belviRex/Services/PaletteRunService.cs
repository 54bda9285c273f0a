/*
 * Runs the chosen strategies from the palette over one scope and shows the result in a modeless
 * report window. Run checks pick-mode preselection, offers synchronization, selects views, then
 * runs a ProcessingRunner inside a progress window and passes its report to ShowReport; the scope
 * and report-only flag fixed at construction apply to every step.
 */
namespace belviRex.Services
{
    using System;
    using System.Collections.Generic;
    using ModPlusAPI;
    using ModPlusAPI.Exceptions;
    using ModPlusAPI.Windows;
    using belviRex.Enums;
    using belviRex.Models;
    using belviRex.View.Windows;

    internal class PaletteRunService
    {
        private readonly Configuration _configuration;
        private readonly SelectionMode _selectionMode;
        private readonly bool _checkState;

        /// <summary>
        /// Processing started from the palette
        /// </summary>
        /// <param name="configuration">Configuration</param>
        /// <param name="selectionMode">Processing scope: selection / document / view</param>
        /// <param name="checkState">Report only — without writing to the model</param>
        public PaletteRunService(Configuration configuration, SelectionMode selectionMode, bool checkState)
        {
            _configuration = configuration;
            _selectionMode = selectionMode;
            _checkState = checkState;
        }

        /// <summary>
        /// Runs processing of the given strategies and shows the report
        /// </summary>
        /// <param name="strategies">Strategies</param>
        public void Run(List<Strategy> strategies)
        {
            try
            {
                // Pick mode needs elements already selected; without them a warning is shown and
                // nothing runs.
                if (_selectionMode == SelectionMode.Pick && !SelectionService.HasPreSelectedElements())
                {
                    MessageBox.Show(Language.GetItem("msg137"), MessageBoxIcon.Warning);
                    return;
                }

                SynchronizationService.AskAndSynchronize();
                var viewSwitcher = new ViewSwitcher(_selectionMode);
                viewSwitcher.SelectViews();
                Models.Report.Report report;
                // The progress window is disposed before the report opens.
                using (var processingWindow = new WindowProcessingProgress())
                {
                    var runner = new ProcessingRunner(_configuration, _selectionMode, _checkState);
                    report = runner.Run(strategies, viewSwitcher, null, processingWindow);
                }

                ShowReport(report);
            }
            catch (UserException uex)
            {
                // A user exception whose message is "OperationCanceled" ends silently, while any
                // other is shown to the user.
                if (uex.Message != "OperationCanceled")
                    MessageBox.Show(uex.Message, MessageBoxIcon.Alert);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is logged as information rather than treated as a failure.
                ProcessLog.Info(Language.GetItem("msg138"));
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged and then rethrown to the caller.
                ProcessLog.Error(Language.GetItem("msg109"), ex);
                throw;
            }
        }

        private void ShowReport(Models.Report.Report report)
        {
            // The window is held in a static property until it closes, when the handler clears it.
            Command.ReportWindow = new ReportWindow(_checkState)
            {
                DataContext = report
            };
            Command.ReportWindow.Closed +=
                (_, _) => Command.ReportWindow = null;
            // The report is shown modeless, so Run returns while the report stays open.
            RenbeRia.ModPlus.ShowModeless(Command.ReportWindow);
        }
    }
}
