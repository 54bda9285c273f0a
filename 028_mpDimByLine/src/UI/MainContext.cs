/*
 * View model for the filter settings window. It exposes commands that remove filters or
 * bulk-toggle them, search strings that hide non-matching filter items, and the currently expanded
 * filter group. Commands route through SafeExecute into private helpers that change the filter
 * collections or item flags of the shared Configuration. Each search-string setter raises its
 * change notification and then recomputes visibility on its own collection. CollapseHiddenGroup,
 * WipeSearchStrings and OnSettingsContextPropertyChanged have event-handler signatures. They react
 * to notifications by collapsing a disabled group, clearing searches, or reloading settings from
 * the document.
 */
namespace mpDimByLine.UI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Input;
    using Configurations;
    using ModPlusAPI;
    using ModPlusAPI.Contexts;
    using ModPlusAPI.Mvvm;
    using models;
    using Utils;

    public partial class MainContext : ConfigurationsContextWithoutOrgSettings<Configuration>
    {
        private string _layerSearchString;
        private string _entityTypeSearchString;
        private string _colorSearchString;
        /// <summary>
        /// A single value, so at most one group is expanded. FilterGroup.None means all groups are
        /// collapsed.
        /// </summary>
        private FilterGroup _expandedFilterGroup;

        public ICommand RemoveFilterCommand
        {
            get
            {
                // Each read of a command property creates a new command instance wrapping the same
                // helper.
                return new RelayCommand<FilterItem>(item =>
                {
                    SafeExecute.Execute(() => { RemoveFilter(item); });
                });
            }
        }

        public ICommand SelectAllCommand
        {
            get
            {
                return new RelayCommand<IEnumerable<FilterItem>>(items =>
                {
                    SafeExecute.Execute(() => { SelectAll(items); });
                });
            }
        }

        public ICommand UnselectAllCommand
        {
            get
            {
                return new RelayCommand<IEnumerable<FilterItem>>(items =>
                {
                    SafeExecute.Execute(() => { UnselectAll(items); });
                });
            }
        }

        public ICommand ReverseSelectionCommand
        {
            get
            {
                return new RelayCommand<IEnumerable<FilterItem>>(items =>
                {
                    SafeExecute.Execute(() => { ReverseSelection(items); });
                });
            }
        }

        public ICommand ToggleFilterExpansionCommand
        {
            get
            {
                return new RelayCommand<FilterGroup>(group =>
                {
                    // Picking the already expanded group collapses it. Picking another group
                    // expands that one instead.
                    SafeExecute.Execute(() => ExpandedFilterGroup = ExpandedFilterGroup == group ? FilterGroup.None : group);
                });
            }
        }

        public bool IsVisibleTrialVersionMessage { get; }

        public bool IsVisibleNoLicenseMessage { get; }

        public int TrialPeriodDaysLeft { get; }

        public FilterGroup ExpandedFilterGroup
        {
            get => _expandedFilterGroup;
            set
            {
                // Assigning the current value raises no notification.
                if (_expandedFilterGroup == value)
                    return;
                _expandedFilterGroup = value;
                OnPropertyChanged(nameof(ExpandedFilterGroup));
            }
        }

        public string LayerSearchString
        {
            get => _layerSearchString;
            set
            {
                _layerSearchString = value;
                OnPropertyChanged(nameof(LayerSearchString));
                // A null value, as set by WipeSearchStrings, clears the text but leaves every
                // item's visibility as it was. An empty string instead makes all items visible
                // again.
                if (value is null || Configuration is null)
                    return;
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
                if (value is null || Configuration is null)
                    return;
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
                if (value is null || Configuration is null)
                    return;
                SetVisibilityForWindowData(Configuration.ColorFilters, value);
            }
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

        public override void OnConfigurationsLoaded()
        {
            SafeExecute.Execute(() =>
            {
                if (Configuration == null)
                    return;

                // Повторный вызов установки выбранной конфигурации - позволит инициализировать значение фильтров стилей размеров,
                // т.к. они помечены как ссылочные и при добавлении в коллекцию устанавливается существующий из документа стиль размера
                OnPropertyChanged(nameof(Configuration));
            });
        }

        public override void OnConfigurationsSaving()
        {
            // Действия, которые выполняются перез сохранением списка конфигураций
        }

        /// <summary>
        /// Only a change of the Configuration property triggers a reload from the document. Other
        /// property names are ignored.
        /// </summary>
        private void OnSettingsContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Configuration))
                return;

            LoadSelectedConfigurationFromDocument();
        }

        private void LoadSelectedConfigurationFromDocument()
        {
            if (Configuration is null)
                return;

            Configuration.LoadFromDocument();
        }

        private void RemoveFilter(FilterItem filter)
        {
            if (filter is null || Configuration is null)
                return;

            // The filter is removed from the first collection that holds it, checked in the order
            // dim styles, layers, colors.
            if (Configuration.DimStyles.Contains(filter))
                Configuration.DimStyles.Remove(filter);
            else if (Configuration.LayerFilters.Contains(filter))
                Configuration.LayerFilters.Remove(filter);
            else if (Configuration.ColorFilters.Contains((ColorFilterItem)filter))
                Configuration.ColorFilters.Remove((ColorFilterItem)filter);
        }

        private void SetVisibilityForWindowData(IEnumerable<IWindowData> filters, string stringForFilter)
        {
            foreach (IWindowData filterItem in filters)
            {
                // Matching is a case-insensitive substring test using the invariant culture. For
                // the search "wall", an item named "Walls-Ext" stays visible. A blank or
                // whitespace search shows every item.
                if (string.IsNullOrWhiteSpace(stringForFilter) ||
                        filterItem.Name.IndexOf(stringForFilter, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    filterItem.IsVisible = true;
                else
                    filterItem.IsVisible = false;
            }
        }

        private void SelectAll(IEnumerable<FilterItem> filters)
        {
            foreach (FilterItem filter in filters)
            {
                filter.IsEnabled = true;
            }
        }

        private void UnselectAll(IEnumerable<FilterItem> filters)
        {
            foreach (FilterItem filter in filters)
            {
                filter.IsEnabled = false;
            }
        }

        private void ReverseSelection(IEnumerable<FilterItem> filters)
        {
            foreach (FilterItem filter in filters)
            {
                // Each item's flag is flipped on its own, so enabled and disabled items swap.
                filter.IsEnabled = !filter.IsEnabled;
            }
        }

        private void CollapseHiddenGroup(object sender, PropertyChangedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                if (Configuration is null || ExpandedFilterGroup == FilterGroup.None)
                    return;
                // The expanded group stays open only while its use flag is on. Any group other
                // than the three listed maps to false and is collapsed.
                bool isEnabled = ExpandedFilterGroup switch
                {
                    FilterGroup.Layers => Configuration.UseLayerFilters,
                    FilterGroup.EntityTypes => Configuration.UseEntityTypeFilters,
                    FilterGroup.Colors => Configuration.UseColorFilters,
                    _ => false
                };
                if (!isEnabled)
                {
                    ExpandedFilterGroup = FilterGroup.None;
                }
            });
        }

        private void WipeSearchStrings(object sender, EventArgs e)
        {
            // Goes through the setters so the view is notified of each cleared search.
            LayerSearchString = null;
            EntityTypeSearchString = null;
            ColorSearchString = null;
        }
    }
}
