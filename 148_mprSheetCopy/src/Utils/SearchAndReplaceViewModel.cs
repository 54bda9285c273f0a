using System;
using System.Windows.Input;
using ModPlusAPI.Mvvm;

namespace mprSheetCopy.Utils
{
    /// <summary>
    /// View-model for search and replace text
    /// </summary>
    public class SearchAndReplaceViewModel : ObservableObject
    {
        private bool _onlyCheckedSheets;
        private string _toFind = string.Empty;
        private string _replaceBy = string.Empty;
        /// <summary>
        /// Searches are case-sensitive unless the user clears this.
        /// </summary>
        private bool _caseSensitive = true;

        /// <summary>
        /// Создание экземпляра
        /// </summary>
        public SearchAndReplaceViewModel()
        {
        }

        /// <summary>
        /// Создание экземпляра
        /// </summary>
        /// <param name="closeHandler">This action invokes when accept or cancel</param>
        public SearchAndReplaceViewModel(Action<SearchAndReplaceViewModel> closeHandler)
        {
            // IsCanceled is set before closeHandler runs so the handler can read the outcome from
            // the passed instance.
            AcceptCommand = new RelayCommand(() =>
            {
                IsCanceled = false;
                closeHandler.Invoke(this);
            });

            CancelCommand = new RelayCommand(() =>
            {
                IsCanceled = true;
                closeHandler.Invoke(this);
            });
        }

        /// <summary>
        /// When is canceled
        /// </summary>
        public bool IsCanceled { get; private set; }

        /// <summary>
        /// Accept command
        /// </summary>
        public ICommand AcceptCommand { get; }

        /// <summary>
        /// Cancel command
        /// </summary>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// The string to be found
        /// </summary>
        public string ToFind
        {
            get => _toFind;
            set
            {
                // Equals skips PropertyChanged when the value is unchanged, avoiding redundant
                // binding updates.
                if (Equals(value, _toFind)) 
                    return;
                _toFind = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A new string that instead will replace the string being searched for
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
        /// Применить к отмеченным листам (true) или ко всем листам (false)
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
