using System;
using System.Windows.Input;
using ModPlusAPI.Mvvm;

namespace mprSheetCopy.Utils
{
    /// <summary>
    /// ViewModel for SearchAndReplaceControl
    /// </summary>
    public class SearchAndReplaceViewModel : ObservableObject
    {
        private bool _onlyCheckedSheets;
        private string _toFind = string.Empty;
        private string _replaceBy = string.Empty;
        /// <summary>
        /// Search is case-sensitive until the user changes it.
        /// </summary>
        private bool _caseSensitive = true;

        /// <summary>
        /// Public parameterless ctor
        /// </summary>
        public SearchAndReplaceViewModel()
        {
            
        }
        
        /// <summary>
        /// Ctor for WPD view model
        /// </summary>
        /// <param name="closeHandler">Close handler</param>
        public SearchAndReplaceViewModel(Action<SearchAndReplaceViewModel> closeHandler)
        {
            // IsCanceled is set before closeHandler runs so the handler can read the outcome from
            // the passed instance.
            AcceptCommand = new RelayCommand(
                () =>
                {
                    IsCanceled = false;
                    closeHandler.Invoke(this);
                });
            CancelCommand = new RelayCommand(
                () =>
                {
                    IsCanceled = true;
                    closeHandler.Invoke(this);
                });
        }

        /// <summary>
        /// Property indicating the cancellation of the operation
        /// </summary>
        public bool IsCanceled { get; private set; }

        /// <summary>
        /// OK
        /// </summary>
        public ICommand AcceptCommand { get; }

        /// <summary>
        /// Cancel
        /// </summary>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// What we need to find on sheets
        /// </summary>
        public string ToFind
        {
            get => _toFind;
            set
            {
                // Equals skips the notification when the value is unchanged, avoiding redundant
                // PropertyChanged events.
                if (Equals(value, _toFind)) return;
                _toFind = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Value which will replace initial string on sheet
        /// </summary>
        public string ReplaceBy
        {
            get => _replaceBy;
            set
            {
                if (Equals(value, _replaceBy)) return;
                _replaceBy = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Case-sensitive search
        /// </summary>
        public bool CaseSensitive
        {
            get => _caseSensitive;
            set
            {
                if (Equals(value, _caseSensitive)) return;
                _caseSensitive = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Only on checked sheets
        /// </summary>
        public bool OnlyCheckedSheets
        {
            get => _onlyCheckedSheets;
            set
            {
                if (Equals(value, _onlyCheckedSheets)) return;
                _onlyCheckedSheets = value;
                OnPropertyChanged();
            }
        }
    }
}
