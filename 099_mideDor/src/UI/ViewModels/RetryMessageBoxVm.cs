/*
 * View model for a prompt about files that already exist. It exposes the file names and three
 * commands. Each command stores its ExistFileResult in ReturnValue, then raises OnSuccess, then
 * OnClose. Each command is built on first access and reused after that.
 */
using ModPlusAPI.Mvvm;
using mideDor.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace mideDor.UI.ViewModels
{
    internal class RetryMessageBoxVm : ObservableObject
    {
        private List<string> _files;
        private ICommand _abort;
        private ICommand _rewrite;
        private ICommand _add;

        /// <summary>
        /// Defaults to Abort, so a dialog closed without any command reports Abort.
        /// </summary>
        public ExistFileResult ReturnValue { get; private set; } = ExistFileResult.Abort;

        internal RetryMessageBoxVm(IEnumerable<string> fileNames)
        {
            // A null input leaves Files null. Otherwise, ToList enumerates the input once into a
            // new list.
            Files = fileNames is null ? null : fileNames.ToList();
        }

        public List<string> Files
        {
            get => _files;
            set
            {
                // List equality is by reference, so only the same instance skips the notification.
                // A different list with equal contents still raises PropertyChanged.
                if (Equals(value, _files))
                    return;

                _files = value;
                OnPropertyChanged(nameof(Files));
            }
        }

        internal event Action OnClose;
        internal event Action OnSuccess;

        public ICommand Abort =>
            _abort ?? (_abort = new RelayCommand(() =>
            {
                ReturnValue = ExistFileResult.Abort;
                // ReturnValue is already set when either event fires. OnSuccess handlers run
                // before OnClose handlers.
                OnSuccess?.Invoke();
                OnClose?.Invoke();
            }));

        public ICommand Rewrite =>
            _rewrite ?? (_rewrite = new RelayCommand(() =>
            {
                ReturnValue = ExistFileResult.Rewrite;
                OnSuccess?.Invoke();
                OnClose?.Invoke();
            }));

        public ICommand Add =>
            _add ?? (_add = new RelayCommand(() =>
            {
                ReturnValue = ExistFileResult.Add;
                OnSuccess?.Invoke();
                OnClose?.Invoke();
            }));
    }
}
