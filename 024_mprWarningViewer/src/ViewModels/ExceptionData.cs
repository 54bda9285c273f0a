/*
 * Stores the exclusion switch and the list of excluded warnings as observable state. Settings
 * keeps one instance, and ExceptionContext reads and edits it.
 */
using System.Collections.ObjectModel;
using ModPlusAPI.Mvvm;

namespace mprWarningViewer.ViewModels
{
    public class ExceptionData : ObservableObject
    {
        /// <summary>
        /// Exclusion is on by default.
        /// </summary>
        private bool _isExcludeWarnings = true;

        private ObservableCollection<ExceptionItem> _failingExceptions = new ObservableCollection<ExceptionItem>();

        public bool IsExcludeWarnings
        {
            get => _isExcludeWarnings;
            set
            {
                if (_isExcludeWarnings == value)
                    return;

                _isExcludeWarnings = value;
                OnPropertyChanged(nameof(IsExcludeWarnings));
            }
        }

        public ObservableCollection<ExceptionItem> FailingExceptions
        {
            get => _failingExceptions;
            // Replacing the list notifies bindings. There is no equality check, so assigning the
            // same instance still raises the event.
            set
            {
                _failingExceptions = value;
                OnPropertyChanged(nameof(FailingExceptions));
            }
        }
    }
}
