/*
 * View model for picking one element from a list. Typing in SearchString filters the list in
 * place, choosing a SelectedElement enables Accept, and both commands hand control back through
 * the callbacks passed to the constructor.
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
            System.Action cancelAction,
            List<ElementWrapperLight> elements)
        {
            // Accept passes this context itself, so the caller reads SelectedElement from it; the
            // command can execute only while an element is selected.
            AcceptCommand = new RelayCommand(() => acceptAction.Invoke(this), _ => SelectedElement != null);
            CancelCommand = new RelayCommand(cancelAction);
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
                if (Equals(_selectedElement, value)) return;
                _selectedElement = value;
                OnPropertyChanged();
            }
        }

        public string SearchString
        {
            get => _searchString;
            set
            {
                if (_searchString == value) return;
                _searchString = value;
                OnPropertyChanged();
                // Filtering runs after the change notification, once for every new value.
                Search();
            }
        }

        /// <summary>
        /// Filtering only toggles IsVisibleInUserInterface on each element and leaves the list
        /// itself unchanged. A null or empty search shows every element; otherwise an element stays
        /// visible when CategoryAndName contains the text, ignoring case, so "wall" matches "Walls:
        /// Basic". A search made only of spaces is not empty and filters on those spaces.
        /// </summary>
        private void Search()
        {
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
                    elementWrapperLight.IsVisibleInUserInterface =
                        elementWrapperLight.CategoryAndName.IndexOf(SearchString, StringComparison.InvariantCultureIgnoreCase) > -1;
                }
            }
        }
    }
}
