/*
 * Backs the Revit failure-processing window. The constructor sorts the incoming message view
 * models once and subscribes to each message's PropertyChanged. Four commands then switch each
 * message's IsContinueProcessing or IsElementsExpanded flag in bulk. Four enable flags for those
 * commands are recomputed by RaiseStateChanged. That happens at construction, after each command,
 * and whenever a message reports a change to one of those two flags.
 */
namespace miveNix.Services.Failures.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using ModPlusAPI.Mvvm;
    using Services.Failures.Models;

    /// <summary>
    /// Модель представления окна обработки ошибок Revit
    /// </summary>
    public class FailureProcessingViewModel : ObservableObject
    {
        private bool _isSelectAllEnabled;
        private bool _isClearSelectionEnabled;
        private bool _isExpandAllEnabled;
        private bool _isCollapseAllEnabled;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="FailureProcessingViewModel"/>
        /// </summary>
        /// <param name="messages">Список ошибок Revit</param>
        public FailureProcessingViewModel(IReadOnlyCollection<FailureUserMessageViewModel> messages)
        {
            if (messages == null)
                throw new ArgumentNullException(nameof(messages));

            // Messages with resolutions come first, because descending order puts true before
            // false. Ties are broken by FailureLevel enum order, then by short description. For
            // example, a resolvable Warning appears before an unresolvable Error.
            var sortedMessages = messages
                .OrderByDescending(message => message.HasResolutions)
                .ThenBy(message => message.Level)
                .ThenBy(message => message.ShortDescription)
                .ToList();

            FailureMessages = new ObservableCollection<FailureUserMessageViewModel>(sortedMessages);

            // Needed so that toggling one message's checkbox or expander directly still refreshes
            // the window's enable flags. Without it, the flags would only update after a bulk
            // command.
            foreach (var failureMessage in FailureMessages)
                failureMessage.PropertyChanged += OnMessagePropertyChanged;

            SelectAllCommand = new RelayCommand(SelectAll);
            ClearSelectionCommand = new RelayCommand(ClearSelection);
            ExpandAllCommand = new RelayCommand(ExpandAll);
            CollapseAllCommand = new RelayCommand(CollapseAll);

            // Initial computation. Without it, all four flags would stay false until the first
            // change, even when some messages could be selected or expanded.
            RaiseStateChanged();
        }

        /// <summary>
        /// Список сообщений
        /// </summary>
        public ObservableCollection<FailureUserMessageViewModel> FailureMessages { get; }

        /// <summary>
        /// Количество сообщений
        /// </summary>
        public int MessageCount => FailureMessages.Count;

        /// <summary>
        /// Команда выделить все
        /// </summary>
        public ICommand SelectAllCommand { get; }

        /// <summary>
        /// Команда очистить выделение
        /// </summary>
        public ICommand ClearSelectionCommand { get; }

        /// <summary>
        /// Команда развернуть все
        /// </summary>
        public ICommand ExpandAllCommand { get; }

        /// <summary>
        /// Команда свернуть все
        /// </summary>
        public ICommand CollapseAllCommand { get; }

        /// <summary>
        /// Возвращает или задает признак того, что есть что выделить
        /// </summary>
        public bool IsSelectAllEnabled
        {
            get => _isSelectAllEnabled;
            // The equality guard raises PropertyChanged only on a real change, so repeated
            // RaiseStateChanged calls do not re-notify bindings. The other three flags follow the
            // same pattern.
            private set
            {
                if (_isSelectAllEnabled == value)
                    return;
                _isSelectAllEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Возвращает или задает признак того, что есть что сбросить выделением
        /// </summary>
        public bool IsClearSelectionEnabled
        {
            get => _isClearSelectionEnabled;
            private set
            {
                if (_isClearSelectionEnabled == value)
                    return;
                _isClearSelectionEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Возвращает или задает признак того, что есть свернутые панели
        /// </summary>
        public bool IsExpandAllEnabled
        {
            get => _isExpandAllEnabled;
            private set
            {
                if (_isExpandAllEnabled == value)
                    return;
                _isExpandAllEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Возвращает или задает признак того, что есть развернутые панели
        /// </summary>
        public bool IsCollapseAllEnabled
        {
            get => _isCollapseAllEnabled;
            private set
            {
                if (_isCollapseAllEnabled == value)
                    return;
                _isCollapseAllEnabled = value;
                OnPropertyChanged();
            }
        }

        private void SelectAll()
        {
            // Only messages with resolutions are checked; the others keep their current state.
            // This matches IsSelectAllEnabled, which ignores them too.
            foreach (var message in FailureMessages.Where(message => message.HasResolutions))
                message.IsContinueProcessing = true;

            // Each flag that actually changes above also triggers RaiseStateChanged through
            // OnMessagePropertyChanged. Selecting 3 unchecked messages therefore recomputes the
            // flags up to 4 times.
            RaiseStateChanged();
        }

        private void ClearSelection()
        {
            // All messages are unchecked, including ones without resolutions, matching
            // IsClearSelectionEnabled, which looks at every message.
            foreach (var message in FailureMessages)
                message.IsContinueProcessing = false;

            RaiseStateChanged();
        }

        private void ExpandAll()
        {
            // Messages without elements are skipped, just as the expand and collapse flags
            // consider only messages with elements.
            foreach (var message in FailureMessages.Where(message => message.HasFailingElements))
                message.IsElementsExpanded = true;

            RaiseStateChanged();
        }

        private void CollapseAll()
        {
            foreach (var message in FailureMessages.Where(message => message.HasFailingElements))
                message.IsElementsExpanded = false;

            RaiseStateChanged();
        }

        private void RaiseStateChanged()
        {
            // Example with three messages: A is resolvable and checked, B is resolvable and
            // unchecked, C has no resolutions. Here SelectAll is enabled because of B, and
            // ClearSelection because of A. After SelectAll, only ClearSelection stays enabled.
            IsSelectAllEnabled = FailureMessages.Any(message => message.HasResolutions && !message.IsContinueProcessing);
            IsClearSelectionEnabled = FailureMessages.Any(message => message.IsContinueProcessing);
            IsExpandAllEnabled = FailureMessages.Any(message => message.HasFailingElements && !message.IsElementsExpanded);
            IsCollapseAllEnabled = FailureMessages.Any(message => message.HasFailingElements && message.IsElementsExpanded);
        }

        /// <summary>
        /// Созданный обработчик события <see cref="System.ComponentModel.INotifyPropertyChanged.PropertyChanged"/>
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="e">Аргументы события</param>
        private void OnMessagePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other notifications are ignored, such as ProcessingDecision, which the
            // IsContinueProcessing setter also raises. So one checkbox toggle recomputes the flags
            // once, not twice.
            if (e.PropertyName == nameof(FailureUserMessageViewModel.IsContinueProcessing)
                || e.PropertyName == nameof(FailureUserMessageViewModel.IsElementsExpanded))
            {
                RaiseStateChanged();
            }
        }
    }
}
