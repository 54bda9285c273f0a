/*
 * Holds the state for picking one element from a list: the selection, the search text, and accept
 * and cancel commands that call back to the owner. Searching sets each element's visibility flag
 * instead of filtering, so Elements stays the same list the caller passed in.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ModPlusAPI.Mvvm;
using belviRex.Models.Wrappers;

namespace belviRex.View.Controls
{
    internal class SelectElementFromListContext : ObservableObject
    {
        private ElementWrapperLight _selectedElement;
        private string _searchString;

        public SelectElementFromListContext(
            Action<SelectElementFromListContext> acceptAction,
            Action cancelAction,
            List<ElementWrapperLight> elements)
        {
            // Accept stays disabled until something is selected, and it passes this context to the
            // callback so the caller can read SelectedElement.
            AcceptCommand = new RelayCommand(() => acceptAction.Invoke(this), _ => SelectedElement != null);
            CancelCommand = new RelayCommand(cancelAction.Invoke);
            Elements = elements;
        }

        public ICommand AcceptCommand { get; }
        public ICommand CancelCommand { get; }

        public List<ElementWrapperLight> Elements { get; }

        public ElementWrapperLight SelectedElement
        {
            get => _selectedElement;
            set
            {
                if (Equals(_selectedElement, value))
                    return;
                _selectedElement = value;
                OnPropertyChanged();
            }
        }

        public string SearchString
        {
            get => _searchString;
            set
            {
                if (_searchString == value)
                    return;
                _searchString = value;
                OnPropertyChanged();
                Search();
            }
        }

        private void Search()
        {
            // A null or empty search shows every element. Otherwise an element stays visible only
            // when its CategoryAndName contains the text, ignoring case, so "ab" matches "xABy".
            if (string.IsNullOrEmpty(SearchString))
            {
                foreach (var elementWrapperLight in Elements)
                {
                    elementWrapperLight.IsVisibleInUserInterface = true;
                }
            }
            else
            {
                foreach (var elementWrapperLight in Elements)
                {
                    elementWrapperLight.IsVisibleInUserInterface = elementWrapperLight.CategoryAndName.IndexOf(
                        SearchString, StringComparison.InvariantCultureIgnoreCase) > -1;
                }
            }
        }
    }
}
