/*
 * Holds one named set of view settings: the visible columns, the selected category keys, whether
 * uncategorized types are included and a usage filter. The two usage flags are kept mutually
 * exclusive: setting either one to true clears the other. Clone returns a copy whose lists are
 * new, so it can be edited without changing the original.
 */
using System.Collections.Generic;
using System.Linq;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace mprTypeManager.Models
{
    public class ConfigurationItem : ObservableObject, ICloneable<ConfigurationItem>
    {
        private string _name;
        private bool _isOnlyUsedTypeItems;
        private bool _isOnlyNotUsedTypeItems;
        private bool _isUncategorizedSelected;
        
        public string Name
        {
            get => _name;
            set
            {
                if (value == _name) return;
                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Setting this to true forces IsOnlyNotUsedTypeItems to false, and that property's
        /// notification is raised before this one; both flags may be false at once.
        /// </summary>
        public bool IsOnlyUsedTypeItems
        {
            get => _isOnlyUsedTypeItems;
            set
            {
                if (value == _isOnlyUsedTypeItems) return;
                _isOnlyUsedTypeItems = value;
                // Only a true value clears the other flag, so the two setters call each other at
                // most once. For example, with NotUsed true, setting Used to true sets NotUsed to
                // false, and that false does not reach back to Used.
                if (value)
                {
                    IsOnlyNotUsedTypeItems = false;
                }
                OnPropertyChanged();
            }
        }

        public bool IsOnlyNotUsedTypeItems
        {
            get => _isOnlyNotUsedTypeItems;
            set
            {
                if (value == _isOnlyNotUsedTypeItems) return;
                _isOnlyNotUsedTypeItems = value;
                if (value)
                {
                    IsOnlyUsedTypeItems = false;
                }

                OnPropertyChanged();
            }
        }

        public bool IsUncategorizedSelected
        {
            get => _isUncategorizedSelected;
            set
            {
                if (_isUncategorizedSelected == value) return;
                _isUncategorizedSelected = value;
                OnPropertyChanged();
            }
        }
        
        public List<string> Columns { get; set; } = new List<string>();

        public List<int> SelectedCategories { get; set; } = new List<int>();
        
        /// <summary>
        /// Builds new lists for Columns and SelectedCategories and replaces a null list with an
        /// empty one, so the copy never shares a list with the original.
        /// </summary>
        public ConfigurationItem Clone()
        {
            return new ConfigurationItem
            {
                Name = Name,
                Columns = Columns != null
                    ? Columns.Select(c => c).ToList()
                    : new List<string>(),
                IsOnlyUsedTypeItems = IsOnlyUsedTypeItems,
                IsOnlyNotUsedTypeItems = IsOnlyNotUsedTypeItems,
                IsUncategorizedSelected = IsUncategorizedSelected,
                SelectedCategories = SelectedCategories != null
                    ? SelectedCategories.Select(c => c).ToList()
                    : new List<int>()
            };
        }
    }
}
