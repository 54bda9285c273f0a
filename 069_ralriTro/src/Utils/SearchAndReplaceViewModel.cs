/*
 * Holds the options of a search-and-replace dialog: the text to find, its replacement, case
 * sensitivity and whether only checked sheets are affected. Each setter raises a change
 * notification only when the value actually changes. The accept and cancel commands record the
 * choice in IsCanceled, then pass the model to the caller's close handler, which can read both the
 * options and the outcome from it.
 */
using System;
using System.Windows.Input;
using ModPlusAPI.Mvvm;

namespace ralriTro.Utils
{
    public class SearchAndReplaceViewModel : ObservableObject
    {
        private bool _onlyCheckedSheets;
        
        /// <summary>
        /// Defaults: both texts are empty and matching is case-sensitive.
        /// </summary>
        private string _toFind = string.Empty;
        private string _replaceBy = string.Empty;
        private bool _caseSensitive = true;

        /// <summary>
        /// Leaves both commands null; only the other constructor wires them.
        /// </summary>
        public SearchAndReplaceViewModel()
        {
        }

        public SearchAndReplaceViewModel(Action<SearchAndReplaceViewModel> closeHandler)
        {
            AcceptCommand = new RelayCommand(
                () =>
                {
                    // Set before the handler runs, so the handler already sees the final outcome.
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

        public bool IsCanceled { get; private set; }

        public ICommand AcceptCommand { get; }
        
        public ICommand CancelCommand { get; }
        
        public string ToFind
        {
            get => _toFind;
            set
            {
                if (Equals(value, _toFind)) return;
                _toFind = value;
                OnPropertyChanged();
            }
        }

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
