/*
 * View model for the settings window, built on the ModPlus configurations context that loads,
 * selects and saves Configuration objects. Three search strings narrow the visible layer, entity
 * type and colour filter lists. Commands bound to the window remove one filter, or enable, disable
 * or invert a whole passed set of filter items. Filter names matched here are the same names
 * EntityUtils compares when choosing entities.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using solnoriaDimByLine.Configurations;
using solnoriaDimByLine.models;
using ModPlusAPI;
using ModPlusAPI.Contexts;
using ModPlusAPI.Mvvm;

namespace solnoriaDimByLine.UI
{
    public partial class MainContext : ConfigurationsContextWithoutOrgSettings<Configuration>
    {
        /// <summary>
        /// Backing fields for the three search properties; each setter applies its text only to its
        /// own filter list.
        /// </summary>
        private string _layerSearchString;
        private string _entityTypeSearchString;
        private string _colorSearchString;

        public bool IsVisibleTrialVersionMessage { get; }
        
        public bool IsVisibleNoLicenseMessage { get; }

        public int TrialPeriodDaysLeft { get; }

        public string LayerSearchString
        {
            get => _layerSearchString;
            set
            {
                _layerSearchString = value;
                OnPropertyChanged(nameof(LayerSearchString));
                // A null value, or no loaded configuration, leaves every item's visibility as it
                // was; an empty or blank string instead shows all items.
                if (value != null && Configuration != null)
                    SetVisibilityForWindowData(Configuration.LayerFilters, value);
            }
        }

        public string EntityTypeSearchString
        {
            get => _entityTypeSearchString;
            set
            {
                _entityTypeSearchString = value;
                OnPropertyChanged(nameof(EntityTypeSearchString));
                if (value != null && Configuration != null)
                    SetVisibilityForWindowData(Configuration.EntityTypeFilters, value);
            }
        }

        public string ColorSearchString
        {
            get => _colorSearchString;
            set
            {
                _colorSearchString = value;
                OnPropertyChanged(nameof(ColorSearchString));
                if (value != null && Configuration != null)
                    SetVisibilityForWindowData(Configuration.ColorFilters, value);
            }
        }

        /// <summary>
        /// Each read builds a new RelayCommand; SafeExecute wraps the action so an exception inside
        /// it is handled there.
        /// </summary>
        public ICommand RemoveFilterCommand
        {
            get => new RelayCommand<FilterItem>(item => SafeExecute.Execute(() =>
            {
                RemoveFilter(item);
            }));
        }

        public ICommand SelectAllCommand
        {
            get => new RelayCommand<IEnumerable<FilterItem>>(items => SafeExecute.Execute(() =>
            {
                SelectAll(items);
            }));
        }

        public ICommand UnselectAllCommand
        {
            get => new RelayCommand<IEnumerable<FilterItem>>(items => SafeExecute.Execute(() =>
            {
                UnselectAll(items);
            }));
        }

        public ICommand ReverseSelectionCommand
        {
            get => new RelayCommand<IEnumerable<FilterItem>>(items => SafeExecute.Execute(() =>
            {
                ReverseSelection(items);
            }));
        }

        public override void OnLoaded()
        {
        }

        public override void OnClosed()
        {
        }

        public override void PrepareConfiguration(Configuration configuration)
        {
        }

        /// <summary>
        /// Raising the change for Configuration after loading makes the bindings reread the loaded
        /// configuration's lists.
        /// </summary>
        public override void OnConfigurationsLoaded() => SafeExecute.Execute(() =>
        {
            if (Configuration == null)
                return;

            OnPropertyChanged(nameof(Configuration));
        });

        public override void OnConfigurationsSaving()
        {
        }

        /// <summary>
        /// Reacts only to a change of Configuration, reloading that configuration's data from the
        /// active document.
        /// </summary>
        private void OnSettingsContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Configuration))
                return;
            LoadSelectedConfigurationFromDocument();
        }

        private void LoadSelectedConfigurationFromDocument()
        {
            if (Configuration == null)
                return;
            
            Configuration.LoadFromDocument();
        }

        /// <summary>
        /// The first list that contains the item loses it, in the order dimension styles, layers,
        /// colours, so at most one list changes; a null item or missing configuration does nothing.
        /// </summary>
        private void RemoveFilter(FilterItem filter)
        {
            if (filter == null || Configuration == null)
                return;
            if (Configuration.DimStyles.Contains(filter))
            {
                Configuration.DimStyles.Remove(filter);
            }
            else if (Configuration.LayerFilters.Contains(filter))
            {
                Configuration.LayerFilters.Remove(filter);
            }
            else if (Configuration.ColorFilters.Contains((ColorFilterItem)filter))
            {
                Configuration.ColorFilters.Remove((ColorFilterItem)filter);
            }
        }

        /// <summary>
        /// Matching is a case-insensitive substring test, so "wall" shows "Walls_Ext" and hides
        /// "Doors"; a blank string shows every item.
        /// </summary>
        private void SetVisibilityForWindowData(IEnumerable<IWindowData> filters, string stringForFilter)
        {
            foreach (IWindowData filter in filters)
            {
                if (string.IsNullOrWhiteSpace(stringForFilter) ||
                    filter.Name.IndexOf(stringForFilter, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    filter.IsVisible = true;
                else
                    filter.IsVisible = false;
            }
        }

        private void SelectAll(IEnumerable<FilterItem> filters)
        {
            foreach (FilterItem filter in filters)
                filter.IsEnabled = true;
        }

        private void UnselectAll(IEnumerable<FilterItem> filters)
        {
            foreach (FilterItem filter in filters)
                filter.IsEnabled = false;
        }

        /// <summary>
        /// Flips each item on its own, so enabled states true, false, true become false, true,
        /// false.
        /// </summary>
        private void ReverseSelection(IEnumerable<FilterItem> filters)
        {
            foreach (FilterItem filter in filters)
                filter.IsEnabled = !filter.IsEnabled;
        }

        /// <summary>
        /// Goes through the setters, so each change is announced, but a null value leaves the
        /// current visibility of the filter items unchanged.
        /// </summary>
        private void WipeSearchStrings(object sender, EventArgs e)
        {
            LayerSearchString = null;
            EntityTypeSearchString = null;
            ColorSearchString = null;
        }
    }
}
