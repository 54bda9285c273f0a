/*
 * Backs a dialog for choosing link types. It holds the wrapper list, hides rows whose name does
 * not contain the search text, and offers bulk check and uncheck over the visible rows. It also
 * recomputes the checked count and the accept-button state whenever any wrapper raises a property
 * change. Hidden rows keep their check state but are left out of the count.
 */
namespace belviRex.View
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Input;
    using Models.Wrappers;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;

    public class SelectLinkTypesContext : ObservableObject
    {
        private string _searchValue;

        public SelectLinkTypesContext(List<RevitLinkTypeWrapper> linkTypes)
        {
            LinkTypes = linkTypes;

            foreach (var linkTypeWrapper in linkTypes)
            {
                // Subscribing to every wrapper lets a change to IsChecked or IsVisible refresh
                // CheckedCount and IsEnabledAcceptButton, which have no setters of their own to
                // raise notifications.
                linkTypeWrapper.PropertyChanged += LinkTypeWrapperOnPropertyChanged;
            }
        }

        public List<RevitLinkTypeWrapper> LinkTypes { get; }

        /// <summary>
        /// Counts only rows that are both checked and visible; three checked rows, one of them
        /// hidden by the search, give 2.
        /// </summary>
        public int CheckedCount => LinkTypes.Count(t => t.IsChecked && t.IsVisible);

        public bool IsEnabledAcceptButton => CheckedCount > 0;

        public string SearchValue
        {
            get => _searchValue;
            set
            {
                if (_searchValue == value)
                    return;
                _searchValue = value;
                OnPropertyChanged();
                Search();
            }
        }

        public ICommand CheckAllCommand
        {
            // A new command is built on each get, and it touches only rows visible under the
            // current search.
            get => new RelayCommand(() => SafeExecute.Execute(() =>
            {
                foreach (var linkType in LinkTypes.Where(t => t.IsVisible))
                {
                    linkType.IsChecked = true;
                }
            }));
        }

        public ICommand UncheckAllCommand
        {
            get => new RelayCommand(() => SafeExecute.Execute(() =>
            {
                foreach (var linkType in LinkTypes.Where(t => t.IsVisible))
                {
                    linkType.IsChecked = false;
                }
            }));
        }

        private void LinkTypeWrapperOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(CheckedCount));
            OnPropertyChanged(nameof(IsEnabledAcceptButton));
        }

        private void Search() => SafeExecute.Execute(() =>
        {
            // A null or empty search shows every row again without changing its check state.
            if (string.IsNullOrEmpty(SearchValue))
            {
                foreach (var linkTypeWrapper in LinkTypes)
                {
                    linkTypeWrapper.IsVisible = true;
                }
            }
            else
            {
                foreach (var linkTypeWrapper in LinkTypes)
                {
                    // Case-insensitive ordinal substring match on Name, so the search "arc" keeps
                    // a row named "Main ARC".
                    linkTypeWrapper.IsVisible = linkTypeWrapper.Name.IndexOf(SearchValue, StringComparison.OrdinalIgnoreCase) > -1;
                }
            }
        });
    }
}
