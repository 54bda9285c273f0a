/*
 * Serves as the view model of a dialog that previews rewritten link paths. Changing the find text,
 * replace text, path-only flag or mode restarts a 400 ms DispatcherTimer. When the timer fires,
 * the strategy for the current mode recomputes PreviewPath for every item. CanConfirm is raised
 * again after each preview pass, after a row is removed, and whenever an item reports a change to
 * FileExists or IsChecking. FlushPendingUpdate runs any pending recompute at once, for callers
 * that need current previews. The constructor subscribes to each item's events, and RemoveRow
 * unsubscribes the item it removes.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ModPlusAPI.Mvvm;
using obmeRio.Models;
using obmeRio.Strategies;
using obmeRio.Enums;
using System;

namespace obmeRio.ViewModels
{
    public class RewritePathsDialogContext : ObservableObject
    {
        private static readonly TimeSpan DebounceInterval = TimeSpan.FromMilliseconds(400);
        private string _findValue;
        private string _replaceValue;
        private bool _pathOnlyMode;
        private RewriteMode _rewriteMode = RewriteMode.Normal; // по умолчанию
        private readonly DispatcherTimer _debounceTimer;

        public RewritePathsDialogContext(ObservableCollection<LinkPathPreviewItem> items, RewriteMode initialMode = RewriteMode.Normal)
        {
            Items = items;
            // The command is disabled while only one row remains, so it can never empty the list.
            // CanConfirm's Count == 0 case covers only an empty collection passed in.
            RemoveRowCommand = new RelayCommand<LinkPathPreviewItem>(RemoveRow, _ => Items.Count > 1);
            _rewriteMode = initialMode;

            // The DispatcherTimer ticks on the dispatcher of the thread that builds this object,
            // so previews are updated on that thread.
            _debounceTimer = new DispatcherTimer { Interval = DebounceInterval };
            _debounceTimer.Tick += OnDebounceTimerTick;

            foreach (var item in items)
                item.PropertyChanged += OnItemPropertyChanged;

            // initialMode is written to the field directly, bypassing the setter, so bindings are
            // notified here and no preview is scheduled. Previews stay uncomputed until an input
            // changes or FlushPendingUpdate is called.
            OnPropertyChanged(nameof(RewriteMode));
        }

        public ObservableCollection<LinkPathPreviewItem> Items { get; }
        public ICommand RemoveRowCommand { get; }

        private void RemoveRow(LinkPathPreviewItem item)
        {
            item.PropertyChanged -= OnItemPropertyChanged;
            Items.Remove(item);
            // Forces WPF to re-query the command's CanExecute, so the button becomes disabled once
            // one row is left.
            CommandManager.InvalidateRequerySuggested();
            OnPropertyChanged(nameof(CanConfirm));
        }

        public RewriteMode RewriteMode
        {
            get => _rewriteMode;
            set
            {
                if (_rewriteMode == value) return;
                _rewriteMode = value;
                OnPropertyChanged(nameof(RewriteMode));
                ScheduleUpdatePreview();
            }
        }

        /// <summary>
        /// An empty list can always be confirmed. Otherwise every file must exist and no item may
        /// still be checking.
        /// </summary>
        public bool CanConfirm => Items.Count == 0 || (Items.All(i => i.FileExists) && !Items.Any(i => i.IsChecking));

        public string FindValue
        {
            get => _findValue;
            set
            {
                // Ignoring no-op sets keeps them from restarting the timer.
                if (_findValue == value) return;
                _findValue = value;
                OnPropertyChanged(nameof(FindValue));
                ScheduleUpdatePreview();
            }
        }

        public string ReplaceValue
        {
            get => _replaceValue;
            set
            {
                if (_replaceValue == value) return;
                _replaceValue = value;
                OnPropertyChanged(nameof(ReplaceValue));
                ScheduleUpdatePreview();
            }
        }

        public bool PathOnlyMode
        {
            get => _pathOnlyMode;
            set
            {
                if (_pathOnlyMode == value) return;
                _pathOnlyMode = value;
                OnPropertyChanged(nameof(PathOnlyMode));
                ScheduleUpdatePreview();
            }
        }

        public void FlushPendingUpdate()
        {
            _debounceTimer.Stop();
            UpdatePreviewCore();
        }

        private void ScheduleUpdatePreview()
        {
            // Stop and then Start restarts the full interval, so only the last of a quick series
            // of edits recomputes. Edits at 0, 300 and 500 ms give a single update at about 900
            // ms.
            _debounceTimer.Stop();
            _debounceTimer.Start();
        }

        private void OnDebounceTimerTick(object sender, EventArgs e)
        {
            // The timer is stopped in its own tick so each scheduled update runs once.
            _debounceTimer.Stop();
            UpdatePreviewCore();
        }

        private void UpdatePreviewCore()
        {
            var strategy = PathReplacementStrategyFactory.GetStrategy(_rewriteMode);
            foreach (var item in Items)
                item.PreviewPath = strategy.GetPreviewPath(item.OriginalPath, _findValue, _replaceValue, _pathOnlyMode);

            // Raised after the loop, because the new previews can change item state that
            // CanConfirm reads.
            OnPropertyChanged(nameof(CanConfirm));
        }

        private void OnItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LinkPathPreviewItem.FileExists) ||
                e.PropertyName == nameof(LinkPathPreviewItem.IsChecking))
            {
                OnPropertyChanged(nameof(CanConfirm));
            }
        }
    }
}
