/*
 * Polls the Revit ribbon once a second on the dispatcher of the thread that created the monitor.
 * It sets IsInEditMode when the ribbon is disabled or shows a panel whose source id starts with
 * one of the listed prefixes. A stopwatch measures the gap between ticks, and a tick that arrives
 * more than five seconds after the previous one means the UI thread was blocked, so a warning is
 * logged. Polling begins only after Start is called. Stop pauses it and clears IsInEditMode.
 * Dispose detaches the handler, and after that Start does nothing.
 */
using System;
using System.Diagnostics;
using System.Windows.Threading;
using Autodesk.Windows;

namespace mprContextFilter.Services
{
    /// <summary>
    /// Monitoring edit mode 
    /// </summary>
    public class EditModeMonitor : IDisposable
    {
        private static readonly TimeSpan CheckPeriod = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Пауза между проверками, после которой в журнал пишется предупреждение
        /// </summary>
        private static readonly TimeSpan StallThreshold = TimeSpan.FromSeconds(5);

        private readonly DispatcherTimer _timer;
        private readonly Stopwatch _sinceLastCheck = new Stopwatch();

        // Guard against re-entrancy of the Tick handler
        private bool _isChecking;
        private bool _isDisposed;

        private readonly string[] _editModePanelIds = {
            "sketch_finish_cancel_shr",     // Autodesk.Windows.ComponentManager.Ribbon.Tabs[1].Panels[0].Source.Id
            "SRC_stairseditmode_shr", // Autodesk.Windows.ComponentManager.Ribbon.Tabs[2].Panels[0].Source.Id - Завершить редактирование эскиза лестницы (продолжить редактирование)
            "Dialog_Revit_TextRtfUi_Text" // Autodesk.Windows.ComponentManager.Ribbon.Tabs[3].Panels[0].Source.Id - Завершить текст аннотации TextEditModeSketch
        };

        /// <summary>
        /// Monitoring edit mode 
        /// </summary>
        public EditModeMonitor()
        {
            // Ticks run on the creating thread's dispatcher, which is also where the ribbon is
            // read.
            _timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher.CurrentDispatcher)
            {
                Interval = CheckPeriod
            };
            _timer.Tick += TimerOnTick;
        }

        /// <summary>
        /// Is in edit mode now
        /// </summary>
        public bool IsInEditMode { get; set; }

        /// <summary>
        /// Start monitor
        /// </summary>
        public void Start()
        {
            if (_isDisposed) return;
            // Restarted here so that the first tick's stall check measures from this start and not
            // from an earlier run.
            _sinceLastCheck.Restart();
            _timer.Start();
        }

        /// <summary>
        /// Stop monitor
        /// </summary>
        public void Stop()
        {
            _timer.Stop();
            // Reset also stops the stopwatch, so IsRunning is false until the next Start or tick.
            _sinceLastCheck.Reset();
            IsInEditMode = false;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
            _timer.Tick -= TimerOnTick;
            _timer.Stop();
            _sinceLastCheck.Reset();
        }

        private void TimerOnTick(object sender, EventArgs e)
        {
            if (_isChecking)
                return;
            _isChecking = true;
            try
            {
                var stallElapsed = _sinceLastCheck.Elapsed;
                // Example: with the 1-second interval, a tick arriving 7.3 s after the previous
                // check logs a warning that reports 7.3 s. A gap of 4 s logs nothing.
                if (_sinceLastCheck.IsRunning && stallElapsed > StallThreshold)
                {
                    // С момента прошлой проверки прошло больше порога - записываем предупреждение
                    App.Logger?.LogWarning(
                        $"UI-поток Revit не обрабатывал сообщения {stallElapsed.TotalSeconds:F1} с. " +
                        $"Длительная операция с документом: {App.IsDocumentBusy}",
                        nameof(TimerOnTick));
                }
                CheckMode();
            }
            finally
            {
                _isChecking = false;
                // Restarting in finally measures the next gap from the end of this check, so time
                // spent in CheckMode itself does not count as a stall.
                _sinceLastCheck.Restart();
            }
        }

        private void CheckMode()
        {
            try
            {
                // Во время длительной операции с документом лента не проверяется
                if (App.IsDocumentBusy)
                    return;

                RibbonControl ribbon = ComponentManager.Ribbon;
                // With no ribbon, as also during a busy document above, IsInEditMode keeps its
                // previous value.
                if (ribbon is null)
                {
                    return;
                }

                // A disabled ribbon is treated as edit mode without scanning the panels.
                if (!ribbon.IsEnabled)
                {
                    IsInEditMode = true;
                    return;
                }

                var panelExists = false;
                // Both the tab loop and the panel loop check panelExists, because the break on a
                // match leaves only the innermost loop.
                foreach (RibbonTab ribbonTab in ribbon.Tabs)
                {
                    if (panelExists)
                    {
                        break;
                    }

                    foreach (RibbonPanel ribbonPanel in ribbonTab.Panels)
                    {
                        if (panelExists)
                        {
                            break;
                        }

                        var panelId = ribbonPanel.Source?.Id;
                        if (string.IsNullOrEmpty(panelId))
                        {
                            continue;
                        }

                        foreach (var editId in _editModePanelIds)
                        {
                            // This is a prefix match, so panel ids that extend these base ids also
                            // count as edit mode.
                            if (panelId.StartsWith(editId))
                            {
                                // panel exists
                                panelExists = true;
                                break;
                            }
                        }
                    }
                }

                IsInEditMode = panelExists;
            }
            catch (Exception)
            {
                // Any failure while reading the ribbon reports that Revit is not in edit mode.
                IsInEditMode = false;
            }
        }
    }
}
