namespace ralriTro.Utils
{
    using System;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Search and replace view model
    /// </summary>
    public class SearchAndReplaceViewModel : ObservableObject
    {
        /// <summary>
        /// The parameterless constructor leaves AcceptCommand and CancelCommand null; only the
        /// closeHandler constructor wires them.
        /// </summary>
        private bool _onlyCheckedSheets;
        private string _toFind = string.Empty;
        private string _replaceBy = string.Empty;
        /// <summary>
        /// Matching is case sensitive unless the user turns it off.
        /// </summary>
        private bool _caseSensitive = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchAndReplaceViewModel"/> class.
        /// </summary>
        public SearchAndReplaceViewModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchAndReplaceViewModel"/> class.
        /// </summary>
        /// <param name="closeHandler">Close handler - accept or cancel</param>
        public SearchAndReplaceViewModel(Action<SearchAndReplaceViewModel> closeHandler)
        {
            // Both commands set IsCanceled before calling the handler, so the handler can read the
            // outcome from the passed model.
            AcceptCommand = new RelayCommand(
                () =>
                {
                    IsCanceled = false;
                    closeHandler(this);
                });
            CancelCommand = new RelayCommand(
                () =>
                {
                    IsCanceled = true;
                    closeHandler(this);
                });
        }

        /// <summary>
        /// Is canceled
        /// </summary>
        public bool IsCanceled { get; private set; }

        /// <summary>
        /// Accept command
        /// </summary>
        public System.Windows.Input.ICommand AcceptCommand { get; }

        /// <summary>
        /// Cancel command
        /// </summary>
        public System.Windows.Input.ICommand CancelCommand { get; }

        /// <summary>
        /// To find
        /// </summary>
        public string ToFind
        {
            get => _toFind;
            set
            {
                // Equals skips the change notification when the value is unchanged, avoiding
                // redundant binding updates.
                if (Equals(value, _toFind))
                    return;
                _toFind = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replace by
        /// </summary>
        public string ReplaceBy
        {
            get => _replaceBy;
            set
            {
                if (Equals(value, _replaceBy))
                    return;
                _replaceBy = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Case sensitive
        /// </summary>
        public bool CaseSensitive
        {
            get => _caseSensitive;
            set
            {
                if (Equals(value, _caseSensitive))
                    return;
                _caseSensitive = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only for checked sheets
        /// </summary>
        public bool OnlyCheckedSheets
        {
            get => _onlyCheckedSheets;
            set
            {
                if (Equals(value, _onlyCheckedSheets))
                    return;
                _onlyCheckedSheets = value;
                OnPropertyChanged();
            }
        }
    }
}
