/*
 * Drives a Revit filter window that lists categories, their parameters and the parameter values,
 * drawn from one source the user picks: the selection, the active view, the whole model, the
 * results of an element filter, or a view filter. SelectedFilterOption picks which cached category
 * list fills DisplayCategories. Checked parameters gather into CheckedDisplayCategories, and the
 * commands turn that list into element ids to select, deselect or isolate. Presets save the
 * checked structure and apply it again later. Revit view-activation and selection events clear the
 * caches and rebuild them. Work that touches the UI goes through CurrentDispatcher, so it must be
 * set before the window is shown; Dispose unhooks the static events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;
using RenbeRia;
using RenbeRia.Models;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using mprContextFilter.Enums;
using mprContextFilter.Models;
using mprContextFilter.Services;
using mprContextFilter.Utils;
using ElementApplyFilter = RenbeRia.Utils.ElementApplyFilter;

namespace mprContextFilter.ViewModels
{
    /// <summary>
    /// Base ViewModel. Reusable for multi-instance usage (pinned window).
    /// </summary>
    public abstract class FilterViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Static, so every instance reads and writes the same saved category and parameter search
        /// strings. A value saved by one pinned window is what the others show in their restore
        /// buttons.
        /// </summary>
        private static readonly UserConfigFileUtils UserConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);

        /// <summary>
        /// The one lock registered with BindingOperations for DisplayCategories,
        /// CheckedDisplayCategories and ViewFilters. WPF takes it when it reads these collections
        /// for binding, and the code takes it around its own adds and clears.
        /// </summary>
        private readonly object _collectionsLock = new object();

        /// <summary>
        /// Stores the two element apply filters under the keys "OnViewElementApplyFilter" and
        /// "InModelElementApplyFilter". They are read in the constructor and in ClearCollections,
        /// and written when IsShowed becomes false.
        /// </summary>
        private readonly UserSettingsService _userSettingsService;

        /// <summary>
        /// Cached category lists, one for each source. Each Fill method returns at once when its
        /// list is not empty. A list is rebuilt only after a view change, a document change, a
        /// selection change or ClearCollections has emptied it.
        /// </summary>
        private readonly List<RevitCategory> _allCategories;
        private readonly List<RevitCategory> _currentViewCategories;
        private readonly List<RevitCategory> _selectedElementsCategories;
        private readonly List<RevitCategory> _selectedElementCategoriesForSelectInAllModel;
        private readonly List<RevitCategory> _foundOnViewCategories;
        private readonly List<RevitCategory> _foundInModelCategories;
        private readonly List<RevitCategory> _byViewFilterCategories;

        /// <summary>
        /// One storage for each FilterOption value, indexed by (int)FilterOption. This indexing
        /// relies on the enum values running from zero with no gaps, matching the order in which
        /// the constructor creates the storages.
        /// </summary>
        private readonly List<SameParametersStorage> _sameParametersStorages;

        private FilterOption? _selectedFilterOption;

        private PreSet _appliedPreSet;

        private bool _isOpenAddOrUpdatePreSetControl;

        private FilterType _filterType;

        private string _categorySearchValue = string.Empty;
        private string _parameterFilterValue = string.Empty;
        private Visibility _preSetsVisibility = Visibility.Collapsed;
        private string _preSetsSearchValue = string.Empty;

        /// <summary>
        /// Starts as true unless the config holds an explicit false. The command that removes the
        /// message sets it to false and persists that choice.
        /// </summary>
        private bool _showMessageAboutFilterOptionAllModelElementsBySelectedElements;
        /// <summary>
        /// The document hash and view id that the caches were built for. OnActiveViewChanged
        /// compares incoming values against them to decide whether to clear only the view-scoped
        /// caches or the model-wide ones as well.
        /// </summary>
        private int _currentDocumentHash;
        private ElementId _currentViewId;
        private ElementApplyFilter _currentElementApplyFilter;
        private Visibility _deSelectCheckedCommandVisibility = Visibility.Collapsed;
        private Visibility _messageAboutFilterOptionAllModelElementsBySelectedElementsVisibility = Visibility.Collapsed;

        /// <summary>
        /// The element filters for FoundOnView and FoundInModel. When one of those options is
        /// selected, CurrentElementApplyFilter is assigned from the matching field. These fields
        /// are the values that hiding the window writes back to settings.
        /// </summary>
        private ElementApplyFilter _onViewElementApplyFilter;
        private ElementApplyFilter _inModElementApplyFilter;

        private Visibility _elementsFilterVisibility = Visibility.Collapsed;

        private FilterElement _selectedViewFilter;
        private Visibility _viewFiltersVisibility = Visibility.Collapsed;

        private bool _isEnabledDynamicSelection = true;

        /// <summary>
        /// Gates almost all work: CanUseRevitApi and both Revit event handlers return at once while
        /// this is false.
        /// </summary>
        private bool _isShowed;

        private bool _isDisposed;

        /// <summary>
        /// Set on every OnVisibilityChanged call. FillFilterOptions offers FoundOnView and
        /// FoundInModel only while it is true.
        /// </summary>
        private bool _canUseFoundFilterOption;

        /// <summary>
        /// The option the user last chose. While FillFilterOptions sets the selection from code,
        /// _isRestoringFilterOption stays true so that the SelectedFilterOption setter does not
        /// overwrite this preference. This lets a later view change restore the user's own choice
        /// when it is still available.
        /// </summary>
        private FilterOption? _preferredFilterOption;
        private bool _isRestoringFilterOption;

        /// <summary>
        /// Builds the collections and loads the saved filters and settings, then subscribes to two
        /// static Revit events. Those subscriptions keep the instance reachable until Dispose
        /// removes them.
        /// </summary>
        protected FilterViewModel()
        {
            _userSettingsService = new UserSettingsService(ModPlusConnector.Instance.Name);

            FilterOptions = new ObservableCollection<FilterOption>();

            _sameParametersStorages = new List<SameParametersStorage>();
            // The loop variable is not used; the loop only counts the enum values, so there is one
            // storage for each FilterOption.
            foreach (var unused in Enum.GetValues(typeof(FilterOption)))
            {
                _sameParametersStorages.Add(new SameParametersStorage());
            }

            _allCategories = new List<RevitCategory>();

            _currentViewCategories = new List<RevitCategory>();
            _selectedElementsCategories = new List<RevitCategory>();
            _selectedElementCategoriesForSelectInAllModel = new List<RevitCategory>();
            _foundOnViewCategories = new List<RevitCategory>();
            _foundInModelCategories = new List<RevitCategory>();
            _byViewFilterCategories = new List<RevitCategory>();

            _onViewElementApplyFilter = _userSettingsService.Get<ElementApplyFilter>("OnViewElementApplyFilter");
            _inModElementApplyFilter = _userSettingsService.Get<ElementApplyFilter>("InModelElementApplyFilter");

            DisplayCategories = new ObservableCollection<RevitCategory>();
            // Registering the lock lets bound views read DisplayCategories safely while the code
            // changes it under _collectionsLock from a thread other than the UI thread.
            BindingOperations.EnableCollectionSynchronization(DisplayCategories, _collectionsLock);

            // Keeps the PropertyChanged subscriptions and SameParametersStorage in step with the
            // items being added and removed. Clear raises Reset, which carries no OldItems, so
            // this branch never sees cleared items; ClearDisplayCategories therefore unhooks them
            // itself.
            DisplayCategories.CollectionChanged += (_, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (var item in e.NewItems.OfType<RevitCategory>())
                    {
                        item.PropertyChanged += RevitCategoryOnPropertyChanged;

                        // If IsChecked is set during AddRange
                        if (item.IsChecked.GetValueOrDefault())
                            SameParametersStorage.Add(item);
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (var item in e.OldItems.OfType<RevitCategory>())
                    {
                        item.PropertyChanged -= RevitCategoryOnPropertyChanged;
                        // Removes the item from whichever storage is current at the moment of
                        // removal, not necessarily the storage it was added to.
                        SameParametersStorage.Remove(item);
                    }
                }
            };

            CheckedDisplayCategories = new ObservableCollection<ShortRevitCategory>();
            BindingOperations.EnableCollectionSynchronization(CheckedDisplayCategories, _collectionsLock);

            // Any change to the checked list re-evaluates whether the save button is enabled and
            // closes the add or update preset panel. When the list becomes empty, the applied
            // preset is also dropped.
            CheckedDisplayCategories.CollectionChanged += (_, _) =>
            {
                OnPropertyChanged(nameof(IsEnableSavePreSet));

                IsOpenAddOrUpdatePreSetControl = false;

                if (!CheckedDisplayCategories.Any())
                    AppliedPreSet = null;
            };

            ViewFilters = new ObservableCollection<FilterElement>();
            BindingOperations.EnableCollectionSynchronization(ViewFilters, _collectionsLock);

            AddOrUpdatePreSetViewModel = new AddOrUpdatePreSetViewModel();

            // A missing or unparsable config value falls back to FilterType.And. Assigning through
            // the property writes the value back through the setter whenever it differs from the
            // field.
            FilterType = Enum.TryParse(UserConfigFile.GetValue(ModPlusConnector.Instance.Name, "FilterType"), out FilterType f) ? f : FilterType.And;
            // A missing or unparsable value makes TryParse fail, so the message is shown. Only a
            // stored value that parses as false hides it.
            _showMessageAboutFilterOptionAllModelElementsBySelectedElements =
                !bool.TryParse(UserConfigFile.GetValue(ModPlusConnector.Instance.Name, "MessageAboutFilterOptionAllModelElementsBySelectedElementsVisibility"), out var b) || b;

            // These static events are removed only in Dispose. Until then, every Revit view change
            // and selection change reaches this instance, and the handlers filter calls out by
            // IsShowed.
            RenbeRia.ModPlus.UiApplication.ViewActivated += UiApplicationOnViewActivated;
            RenbeRia.ModPlus.SelectionMonitor.OnSelectionChanged += SelectionMonitorOnSelectionChanged;
        }

        public bool CloseFilterAfterAction { get; set; }

        public Dispatcher CurrentDispatcher { get; set; }

        /// <summary>
        /// Hiding the window persists both apply filters and any non-blank search strings. Showing
        /// it only re-raises the saved-value notifications, because the shared config may have been
        /// written by another instance while this one was hidden.
        /// </summary>
        public bool IsShowed
        {
            get => _isShowed;
            set
            {
                if (_isShowed == value) return;

                _isShowed = value;
                OnPropertyChanged(nameof(IsShowed));

                if (!value)
                {
                    _userSettingsService.Set(_onViewElementApplyFilter, "OnViewElementApplyFilter");
                    _userSettingsService.Set(_inModElementApplyFilter, "InModelElementApplyFilter");

                    SaveSearchValues();
                }
                else
                {
                    OnSavedSearchValuesChanged();
                }
            }
        }

        public ObservableCollection<FilterOption> FilterOptions { get; }

        public ObservableCollection<RevitCategory> DisplayCategories { get; }

        /// <summary>
        /// Always one of the _sameParametersStorages entries, swapped in by
        /// OnSelectedFilterOptionChanged. Switching options swaps the storage rather than clearing
        /// it, so each option keeps its own checked parameters.
        /// </summary>
        public SameParametersStorage SameParametersStorage
        {
            get => _sameParametersStorage;
            private set
            {
                if (Equals(value, _sameParametersStorage)) return;
                _sameParametersStorage = value;
                OnPropertyChanged(nameof(SameParametersStorage));
            }
        }

        public ObservableCollection<ShortRevitCategory> CheckedDisplayCategories { get; }

        /// <summary>
        /// The setter has no equality check, so assigning the same value again still reloads the
        /// categories through OnSelectedFilterOptionChanged.
        /// </summary>
        public FilterOption? SelectedFilterOption
        {
            get => _selectedFilterOption;
            set
            {
                _selectedFilterOption = value;

                // Only selections made outside FillFilterOptions, and only non-null ones, become
                // the preferred option.
                if (!_isRestoringFilterOption && value.HasValue)
                    _preferredFilterOption = value.Value;

                OnPropertyChanged(nameof(SelectedFilterOption));
                OnSelectedFilterOptionChanged();
            }
        }

        /// <summary>
        /// Each change immediately re-runs the visibility filter over every item in
        /// DisplayCategories.
        /// </summary>
        public string CategorySearchValue
        {
            get => _categorySearchValue;
            set
            {
                if (_categorySearchValue == value) return;

                _categorySearchValue = value;
                OnPropertyChanged(nameof(CategorySearchValue));

                OnPropertyChanged(nameof(RestoreCategorySearchValueVisibility));
                SearchByCategories();
            }
        }

        /// <summary>
        /// Each change immediately re-runs the visibility filter over the parameters of every
        /// displayed category.
        /// </summary>
        public string ParameterFilterValue
        {
            get => _parameterFilterValue;
            set
            {
                if (_parameterFilterValue == value) return;

                _parameterFilterValue = value;
                OnPropertyChanged(nameof(ParameterFilterValue));

                OnPropertyChanged(nameof(RestoreParameterFilterValueVisibility));
                FilterParameters();
            }
        }

        /// <summary>
        /// Read from the config on every get. The setter compares the new value against that stored
        /// value, so writing the same string does nothing.
        /// </summary>
        public string SavedCategorySearchValue
        {
            get => UserConfigFileUtils.GetValue("SavedCategorySearchValue");
            private set
            {
                if (SavedCategorySearchValue == value) return;

                UserConfigFileUtils.SetValue(value, "SavedCategorySearchValue");

                OnPropertyChanged(nameof(SavedCategorySearchValue));
                OnPropertyChanged(nameof(RestoreCategorySearchValueVisibility));
            }
        }

        public string SavedParameterFilterValue
        {
            get => UserConfigFileUtils.GetValue("SavedParameterFilterValue");
            private set
            {
                if (SavedParameterFilterValue == value) return;

                UserConfigFileUtils.SetValue(value, "SavedParameterFilterValue");

                OnPropertyChanged(nameof(SavedParameterFilterValue));
                OnPropertyChanged(nameof(RestoreParameterFilterValueVisibility));
            }
        }

        /// <summary>
        /// Visible only when a saved value exists and differs from the current search. For example,
        /// saved "WALL" with current "DOOR" gives Visible, while current "WALL" gives Collapsed.
        /// </summary>
        public Visibility RestoreCategorySearchValueVisibility =>
            string.IsNullOrEmpty(SavedCategorySearchValue) || SavedCategorySearchValue == CategorySearchValue ? Visibility.Collapsed : Visibility.Visible;

        public Visibility RestoreParameterFilterValueVisibility => string.IsNullOrEmpty(SavedParameterFilterValue) || SavedParameterFilterValue == ParameterFilterValue
            ? Visibility.Collapsed
            : Visibility.Visible;

        /// <summary>
        /// Each get creates a new command. Assigning through CategorySearchValue re-runs the search
        /// and hides this button again.
        /// </summary>
        public ICommand RestoreCategorySearchValueCommand => new RelayCommand(() =>
        {
            if (!string.IsNullOrEmpty(SavedCategorySearchValue))
                CategorySearchValue = SavedCategorySearchValue;
        });

        public ICommand RestoreParameterFilterValueCommand => new RelayCommand(() =>
        {
            if (!string.IsNullOrEmpty(SavedParameterFilterValue))
                ParameterFilterValue = SavedParameterFilterValue;
        });

        /// <summary>
        /// Stays null until LoadPresets runs, so the preset commands and the add or update handler
        /// expect LoadPresets to have been called first.
        /// </summary>
        public ObservableCollection<PreSet> PreSets { get; private set; }

        public PreSet AppliedPreSet
        {
            get => _appliedPreSet;
            set
            {
                // The comparison is by reference, so a different preset object that holds the same
                // data still counts as a change.
                if (ReferenceEquals(_appliedPreSet, value)) return;

                _appliedPreSet = value;

                OnPropertyChanged(nameof(AppliedPreSet));
            }
        }

        public Visibility PreSetsVisibility
        {
            get => _preSetsVisibility;
            set
            {
                if (_preSetsVisibility == value) return;

                _preSetsVisibility = value;
                OnPropertyChanged(nameof(PreSetsVisibility));
            }
        }

        public string PreSetsSearchValue
        {
            get => _preSetsSearchValue;
            set
            {
                if (_preSetsSearchValue == value) return;

                _preSetsSearchValue = value;
                OnPropertyChanged(nameof(PreSetsSearchValue));

                // The search string is trimmed and upper-cased once here. SearchByPreSets then
                // compares it with each upper-cased preset name.
                SearchByPreSets(value.Trim().ToUpper());
            }
        }

        /// <summary>
        /// True only while at least one category is checked and the add or update panel is closed.
        /// The CollectionChanged handler and the IsOpenAddOrUpdatePreSetControl setter both
        /// re-raise it.
        /// </summary>
        public bool IsEnableSavePreSet => CheckedDisplayCategories.Any() && !IsOpenAddOrUpdatePreSetControl;

        public bool IsOpenAddOrUpdatePreSetControl
        {
            get => _isOpenAddOrUpdatePreSetControl;
            set
            {
                if (_isOpenAddOrUpdatePreSetControl == value) return;

                _isOpenAddOrUpdatePreSetControl = value;

                OnPropertyChanged(nameof(IsOpenAddOrUpdatePreSetControl));
                OnPropertyChanged(nameof(CheckedParametersListBorderThickness));
                OnPropertyChanged(nameof(IsEnableSavePreSet));
            }
        }

        /// <summary>
        /// A full border while the preset panel is open; otherwise the left edge is dropped.
        /// </summary>
        public Thickness CheckedParametersListBorderThickness => IsOpenAddOrUpdatePreSetControl ? new Thickness(1) : new Thickness(0, 1, 1, 1);

        public AddOrUpdatePreSetViewModel AddOrUpdatePreSetViewModel { get; }

        public FilterType FilterType
        {
            get => _filterType;
            set
            {
                if (_filterType == value) return;

                _filterType = value;
                OnPropertyChanged(nameof(FilterType));

                // Every change is persisted to the user config straight away. The constructor
                // reads the value back on the next start.
                UserConfigFile.SetValue(ModPlusConnector.Instance.Name, "FilterType", value.ToString(), true);
            }
        }

        public Visibility DeSelectCheckedCommandVisibility
        {
            get => _deSelectCheckedCommandVisibility;
            set
            {
                if (_deSelectCheckedCommandVisibility == value) return;

                _deSelectCheckedCommandVisibility = value;

                OnPropertyChanged(nameof(DeSelectCheckedCommandVisibility));
            }
        }

        public Visibility MessageAboutFilterOptionAllModelElementsBySelectedElementsVisibility
        {
            get => _messageAboutFilterOptionAllModelElementsBySelectedElementsVisibility;
            set
            {
                if (_messageAboutFilterOptionAllModelElementsBySelectedElementsVisibility == value) return;

                _messageAboutFilterOptionAllModelElementsBySelectedElementsVisibility = value;

                OnPropertyChanged(nameof(MessageAboutFilterOptionAllModelElementsBySelectedElementsVisibility));
            }
        }

        public Visibility ElementsFilterVisibility
        {
            get => _elementsFilterVisibility;
            set
            {
                if (_elementsFilterVisibility == value) return;

                _elementsFilterVisibility = value;

                OnPropertyChanged(nameof(ElementsFilterVisibility));
            }
        }

        public ElementApplyFilter CurrentElementApplyFilter
        {
            get => _currentElementApplyFilter;
            set
            {
                if (ReferenceEquals(_currentElementApplyFilter, value)) return;

                _currentElementApplyFilter = value;

                OnPropertyChanged(nameof(CurrentElementApplyFilter));
            }
        }

        public ObservableCollection<FilterElement> ViewFilters { get; }

        /// <summary>
        /// Changing the filter drops the cached view-filter categories and empties the display
        /// synchronously on the UI thread, then rebuilds them for the new filter. Null leaves the
        /// list empty. The Invoke call needs CurrentDispatcher to be set.
        /// </summary>
        public FilterElement SelectedViewFilter
        {
            get => _selectedViewFilter;
            set
            {
                if (ReferenceEquals(_selectedViewFilter, value)) return;

                _selectedViewFilter = value;

                OnPropertyChanged(nameof(SelectedViewFilter));

                _byViewFilterCategories.Clear();

                CurrentDispatcher.Invoke(ClearDisplayCategories);

                if (value is null)
                    return;

                // Rebuilds on the calling thread. It clears the ByViewFilter storage again and
                // fills DisplayCategories from the elements that pass the selected filter in the
                // active view.
                FillCategoriesByViewFilter();
            }
        }

        public Visibility ViewFiltersVisibility
        {
            get => _viewFiltersVisibility;
            set
            {
                if (_viewFiltersVisibility == value) return;

                _viewFiltersVisibility = value;

                OnPropertyChanged(nameof(ViewFiltersVisibility));
            }
        }

        public bool IsEnabledDynamicSelection
        {
            get => _isEnabledDynamicSelection;
            set
            {
                if (_isEnabledDynamicSelection == value) return;

                _isEnabledDynamicSelection = value;
                OnPropertyChanged(nameof(IsEnabledDynamicSelection));
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread. The checked list is emptied first; then, under the
        /// lock, every displayed parameter and every storage value is unchecked; finally the
        /// applied preset is dropped.
        /// </summary>
        public ICommand ClearCheckedCategoriesCommand => new RelayCommand(() => CurrentDispatcher.Invoke(() => SafeExecute.Execute(() =>
        {
            ClearCheckedDisplayCategories();

            // deselect all parameters
            lock (_collectionsLock)
            {
                foreach (var revitCategory in DisplayCategories)
                {
                    foreach (var revitParameter in revitCategory.Parameters)
                    {
                        revitParameter.IsChecked = false;
                    }
                }

                foreach (var sameParameter in SameParametersStorage.Parameters)
                {
                    foreach (var sameParameterValue in sameParameter.ParameterValues)
                    {
                        sameParameterValue.IsChecked = false;
                    }
                }
            }

            AppliedPreSet = null;
        })));

        /// <summary>
        /// Удаление пресета
        /// </summary>
        public ICommand DeletePreSetCommand => new RelayCommand<PreSet>(set =>
        {
            // If the preset being removed is the applied one, it is unapplied first. The whole
            // remaining list is then saved, so deleting is persisted at once.
            try
            {
                if (ReferenceEquals(AppliedPreSet, set))
                    AppliedPreSet = null;

                PreSets.Remove(set);

                PreSetService.Save(PreSets.ToList());
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        });

        /// <summary>
        /// The pool thread only hops back to the UI thread through Invoke, where the whole preset
        /// is applied. Only preset categories found in DisplayCategories are used; the rest are
        /// skipped without notice. Handlers are attached before IsSelected is set, so they are in
        /// place if selecting the category fills its parameters.
        /// </summary>
        public ICommand ApplyPreSetCommand => new AsyncCommand<PreSet>(set => Task.Run(
                () => CurrentDispatcher.Invoke(() => SafeExecuteOnUiThread(() =>
                {
                    AppliedPreSet = set;
                    foreach (var preSetCategory in set.Categories)
                    {
                        // A category matches when RevitCategory.Match accepts it and the
                        // SystemTypeName agrees, or the preset has none. The first match wins.
                        var category = DisplayCategories.FirstOrDefault(c => IsPreSetMatchCategory(preSetCategory, c));
                        if (category is null)
                            continue;

                        // These handlers are never detached, so applying a preset again to the
                        // same category adds another handler; earlier ones still run but do
                        // nothing once their preset is no longer the applied one.
                        category.OnParametersFilled += (_, _) =>
                        {
                            if (!ReferenceEquals(AppliedPreSet, set))
                                return;

                            foreach (var preSetRevitParameter in preSetCategory.Parameters)
                            {
                                // FindParameterForPreSet chooses among parameters that share a
                                // Guid or a name. When it finds none, that preset parameter is
                                // skipped.
                                var revitParameter = FindParameterForPreSet(category, preSetRevitParameter);
                                if (revitParameter is null)
                                    continue;

                                revitParameter.OnParameterValuesFilled += (_, _) =>
                                {
                                    // Does nothing if another preset was applied, or none is
                                    // applied, by the time the values are filled.
                                    if (!ReferenceEquals(AppliedPreSet, set))
                                        return;

                                    // A preset saved without values checks every value that
                                    // RevitParameter.IsAffectedByParameterCheck accepts. Otherwise
                                    // only the values matching the stored ones are checked, and
                                    // stored values that no longer exist are ignored.
                                    if (set.IsWithoutValues)
                                    {
                                        foreach (var revitParameterValue in revitParameter.ParameterValues.Where(RevitParameter.IsAffectedByParameterCheck))
                                        {
                                            revitParameterValue.IsChecked = true;
                                        }
                                    }
                                    else
                                    {
                                        foreach (var preSetRevitParameterValue in preSetRevitParameter.ParameterValues)
                                        {
                                            var value = revitParameter.ParameterValues.FirstOrDefault(v => IsPreSetValueMatch(preSetRevitParameterValue, v));
                                            if (value is not null)
                                                value.IsChecked = true;
                                        }
                                    }
                                };

                                // ReSharper disable once AccessToModifiedClosure
                                revitParameter.IsSelected = true;
                            }
                        };

                        // Setting IsSelected comes after the handler is attached. Parameter
                        // matching therefore happens only when the category raises
                        // OnParametersFilled.
                        category.IsSelected = true;
                    }
                }
            ))));

        /// <summary>
        /// Opens the panel in edit mode for the applied preset, or in create mode when there is
        /// none. OnClosed is subscribed on each open and removed in the handler's finally block, so
        /// each open leaves exactly one subscription.
        /// </summary>
        public ICommand AddOrUpdatePreSetCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            IsOpenAddOrUpdatePreSetControl = true;

            if (AppliedPreSet is null)
                AddOrUpdatePreSetViewModel.SetData(PreSets);
            else
                AddOrUpdatePreSetViewModel.SetData(AppliedPreSet, PreSets);

            AddOrUpdatePreSetViewModel.OnClosed += AddOrUpdatePreSetViewModelOnOnClosed;
        }));

        /// <summary>
        /// Replaces the Revit selection with the ids from the checked categories. An empty result
        /// leaves the selection untouched. CloseFilterAfterAction hides the window even when
        /// nothing was selected.
        /// </summary>
        public ICommand SelectCheckedCommand => new RelayCommand(() =>
        {
            try
            {
                if (CheckedDisplayCategories.Any())
                {
                    var elementIds = GetElementIdsFromCheckedCategories();

                    if (elementIds.Any())
                    {
                        RevitInterop.UiDocument.Selection.SetElementIds(elementIds);
                    }
                }

                if (CloseFilterAfterAction)
                    IsShowed = false;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        });

        /// <summary>
        /// Keeps the current selection minus the checked ids. For example, selected {1,2,3} with
        /// checked {2,5} becomes {1,3}.
        /// </summary>
        public ICommand DeSelectCheckedCommand => new RelayCommand(() =>
        {
            try
            {
                if (CheckedDisplayCategories.Any())
                {
                    var idsOnView = GetElementIdsFromCheckedCategories();

                    if (idsOnView.Any())
                    {
                        RevitInterop.UiDocument.Selection.SetElementIds(RevitInterop.UiDocument.Selection.GetElementIds().Except(idsOnView).ToList());
                    }
                }

                if (CloseFilterAfterAction)
                    IsShowed = false;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        });

        /// <summary>
        /// The ids are collected here, before RevitEvent.Run, from the checked state at the moment
        /// of the click. The transaction takes the localised plugin name, or a fixed fallback when
        /// that is empty.
        /// </summary>
        public ICommand IsolateCheckedElements => new RelayCommand(() =>
        {
            try
            {
                var transactionName = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);
                if (string.IsNullOrEmpty(transactionName))
                    transactionName = "IsolateCheckedElements";

                var elementIds = GetElementIdsFromCheckedCategories();

                RevitInterop.RevitEvent.Run(() =>
                {
                    using (var t = new Transaction(RevitInterop.Document, transactionName))
                    {
                        t.Start();
                        RenbeRia.Utils.WarningSwallower.Set(t);

                        // Returning before Commit disposes a started transaction that was never
                        // committed, which the Revit API rolls back, so an empty check list
                        // changes nothing.
                        if (!elementIds.Any())
                            return;

                        RevitInterop.ActiveGraphicalView.IsolateElementsTemporary(elementIds);

                        t.Commit();
                    }
                });

                if (CloseFilterAfterAction)
                    IsShowed = false;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        });

        /// <summary>
        /// Same flow as the isolate command, but it isolates the complement of the checked elements
        /// within the active view.
        /// </summary>
        public ICommand IsolateExceptCheckedElements => new RelayCommand(() =>
        {
            try
            {
                var transactionName = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);
                if (string.IsNullOrEmpty(transactionName))
                    transactionName = "IsolateCheckedElements";

                var elementIds = GetElementIdsFromCheckedCategories();

                RevitInterop.RevitEvent.Run(() =>
                {
                    using (var t = new Transaction(RevitInterop.Document, transactionName))
                    {
                        t.Start();
                        RenbeRia.Utils.WarningSwallower.Set(t);

                        if (!elementIds.Any())
                            return;

                        // Every element id in the active view minus the checked ids. For example,
                        // a view with {1,2,3,4} and checked {2,4} isolates {1,3}.
                        var allElementsIdsOnView = CollectorUtils.GetAllElementsIds(RevitInterop.ActiveGraphicalView.Id);
                        RevitInterop.ActiveGraphicalView.IsolateElementsTemporary(allElementsIdsOnView.Except(elementIds).ToList());

                        t.Commit();
                    }
                });

                if (CloseFilterAfterAction)
                    IsShowed = false;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        });

        /// <summary>
        /// Collapses every displayed category, including those the category search currently hides.
        /// </summary>
        public ICommand CollapseAllCategories => new RelayCommand(() =>
        {
            try
            {
                foreach (var item in DisplayCategories)
                {
                    item.IsExpanded = false;
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        });

        /// <summary>
        /// Both commands act only on categories currently visible after the search, through
        /// SetIsCheckedForDisplayCategories.
        /// </summary>
        public ICommand CheckAllCategories => new RelayCommand(() => { SetIsCheckedForDisplayCategories(true); });

        public ICommand UnCheckAllCategories => new RelayCommand(() => { SetIsCheckedForDisplayCategories(false); });

        /// <summary>
        /// Hides the message for good: the field, the visibility and the stored config value
        /// "False" are all updated. The constructor reads that value on the next start.
        /// </summary>
        public ICommand RemoveMessageAboutFilterOptionAllModelElementsBySelectedElements => new RelayCommand(() =>
        {
            try
            {
                _showMessageAboutFilterOptionAllModelElementsBySelectedElements = false;
                MessageAboutFilterOptionAllModelElementsBySelectedElementsVisibility = Visibility.Collapsed;
                UserConfigFile.SetValue(ModPlusConnector.Instance.Name, "MessageAboutFilterOptionAllModelElementsBySelectedElementsVisibility", "False", true);
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        });

        /// <summary>
        /// FoundOnView runs the filter against the active view. Every other selected option runs it
        /// against the whole model.
        /// </summary>
        public ICommand SearchByElementApplyFilterCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            if (SelectedFilterOption == FilterOption.FoundOnView)
                FillCategoriesByApplyElementFilterOnView();
            else
                FillCategoriesByApplyElementFilterInModel();
        }));

        /// <summary>
        /// Entry point when the window is shown or hidden. When it is hidden, or Revit has no
        /// document or graphical view, everything is cleared, filter options included. Otherwise
        /// the document hash and view id are recorded and the options are rebuilt, selecting the
        /// first available one.
        /// </summary>
        public void OnVisibilityChanged(bool canUseFoundFilterOption)
        {
            try
            {
                _canUseFoundFilterOption = canUseFoundFilterOption;

                if (!IsShowed)
                {
                    ClearCollections(true);
                    // Set on the field directly, so no change notification or reload runs for a
                    // window that is being cleared.
                    _selectedFilterOption = default;
                    return;
                }

                var uiDoc = RevitInterop.UiDocument;
                var doc = RevitInterop.Document;
                var view = RevitInterop.ActiveGraphicalView;

                if (uiDoc is null || doc is null || view is null)
                {
                    ClearCollections(true);
                    _selectedFilterOption = default;
                    return;
                }

                _currentDocumentHash = doc.GetHashCode();
                _currentViewId = view.Id;
                FillFilterOptions(keepSelectedOption: false);
            }
            catch (Exception exception)
            {
                App.Logger?.Log(exception, ResultItemType.Error, nameof(OnVisibilityChanged));
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Добавление доступных пунктов списка "Категории из:"
        /// </summary>
        private bool FillFilterOptions(bool keepSelectedOption)
        {
            // Returns false without touching the options when the Revit API cannot be used.
            // OnActiveViewChanged then marks the view as unknown so that the next activation is
            // not skipped.
            if (!CanUseRevitApi() || RevitInterop.UiDocument is not { } uiDoc)
                return false;

            // Builds the ordered list of options available for the current selection, view and
            // flags.
            var availableOptions = new List<FilterOption>();

            if (uiDoc.Selection.GetElementIds().Any())
            {
                availableOptions.Add(FilterOption.SelectedElements);
                availableOptions.Add(FilterOption.AllModelElementsBySelectedElements);
                DeSelectCheckedCommandVisibility = Visibility.Visible;
            }
            else
            {
                DeSelectCheckedCommandVisibility = Visibility.Collapsed;
            }

            // The current-view option is offered only when CollectorUtils reports that the view is
            // not empty.
            if (!CollectorUtils.IsEmptyView())
                availableOptions.Add(FilterOption.AllElementsOnCurrentView);

            // AllElements and ByViewFilter are always added once execution gets this far, so
            // availableOptions[0] below always exists.
            availableOptions.Add(FilterOption.AllElements);

            if (_canUseFoundFilterOption)
            {
                availableOptions.Add(FilterOption.FoundOnView);
                availableOptions.Add(FilterOption.FoundInModel);
            }

            availableOptions.Add(FilterOption.ByViewFilter);

            // Inserts each missing option at its position in the ordered list. For example,
            // FilterOptions [AllElements, ByViewFilter] with SelectedElements and
            // AllModelElementsBySelectedElements available first becomes [SelectedElements,
            // AllModelElementsBySelectedElements, AllElements, ByViewFilter].
            for (var i = 0; i < availableOptions.Count; i++)
            {
                if (!FilterOptions.Contains(availableOptions[i]))
                    FilterOptions.Insert(Math.Min(i, FilterOptions.Count), availableOptions[i]);
            }

            // The preferred option is kept only when keepSelectedOption is true and the option is
            // still available; otherwise the first available option wins.
            var desiredOption = keepSelectedOption && _preferredFilterOption.HasValue && availableOptions.Contains(_preferredFilterOption.Value)
                ? _preferredFilterOption.Value
                : availableOptions[0];

            _isRestoringFilterOption = true;
            try
            {
                // When the value is unchanged, the notification and the reload are raised by hand.
                // Otherwise the setter runs and, since _isRestoringFilterOption is true, does not
                // change _preferredFilterOption.
                if (SelectedFilterOption == desiredOption)
                {
                    OnPropertyChanged(nameof(SelectedFilterOption));
                    OnSelectedFilterOptionChanged();
                }
                else
                {
                    SelectedFilterOption = desiredOption;
                }
            }
            finally
            {
                _isRestoringFilterOption = false;
            }

            // On a fresh open, the option chosen here becomes the preference for later view
            // changes.
            if (!keepSelectedOption)
                _preferredFilterOption = desiredOption;

            // удаление недоступных
            foreach (var item in FilterOptions.Where(o => !availableOptions.Contains(o)).ToList())
            {
                FilterOptions.Remove(item);
            }

            return true;
        }

        /// <summary>
        /// Load pre-sets from config file
        /// </summary>
        public void LoadPresets()
        {
            // Replaces PreSets with the stored list. From then on, PreSetsVisibility follows
            // whether the collection is empty through CollectionChanged.
            PreSets = new ObservableCollection<PreSet>(PreSetService.LoadPreSets());
            PreSets.CollectionChanged += (_, _) => { PreSetsVisibility = !PreSets.Any() ? Visibility.Collapsed : Visibility.Visible; };
            if (PreSets.Any())
                PreSetsVisibility = Visibility.Visible;
        }

        public void Dispose()
        {
            // A second call returns at once. Each static event is unhooked in its own try, so a
            // failure on the first still lets the second be removed. Collections are not cleared
            // here.
            if (_isDisposed) return;
            _isDisposed = true;

            try
            {
                RenbeRia.ModPlus.UiApplication.ViewActivated -= UiApplicationOnViewActivated;
            }
            catch (Exception e)
            {
                App.Logger?.Log(e, ResultItemType.Error, nameof(Dispose));
            }

            try
            {
                RenbeRia.ModPlus.SelectionMonitor.OnSelectionChanged -= SelectionMonitorOnSelectionChanged;
            }
            catch (Exception e)
            {
                App.Logger?.Log(e, ResultItemType.Error, nameof(Dispose));
            }
        }

        /// <summary>
        /// Общий обработчик закрытия документа для всех окон фильтра.
        /// </summary>
        public void OnDocumentClosed() => RunOnUiThread(() =>
        {
            // Queued to the UI thread. With no graphical view or document, everything is cleared.
            // Otherwise the current view goes through OnActiveViewChanged, whose hash comparison
            // tells whether the document changed.
            if (_isDisposed || !IsShowed)
                return;

            var view = RevitInterop.ActiveGraphicalView;
            if (view is null || !RevitInterop.IsDocumentAvailable)
            {
                ClearCollections(true);
                return;
            }

            OnActiveViewChanged(view.Id, view.Document);
        });

        /// <summary>
        /// Безопасная проверка доступности Revit API для текущего View.
        /// </summary>
        protected bool CanUseRevitApi(bool requireGraphicalView = false)
        {
            // False while the instance is disposed or hidden, or while the document is busy or
            // closing. After that, it checks either graphical-view availability or document
            // availability.
            if (_isDisposed || !IsShowed)
                return false;

            if (App.IsDocumentBusy || App.IsDocumentClosing)
                return false;

            return requireGraphicalView ? RevitInterop.IsGraphicalViewAvailable : RevitInterop.IsDocumentAvailable;
        }

        private void RunOnUiThread(Action action)
        {
            // Queues the action asynchronously and drops it when there is no dispatcher or it is
            // shutting down. Exceptions are logged and shown, never rethrown to the caller.
            var dispatcher = CurrentDispatcher;
            if (dispatcher is null || dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
                return;

            dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => SafeExecuteOnUiThread(action)));
        }

        private void SafeExecuteOnUiThread(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                App.Logger?.Log(exception, ResultItemType.Error, nameof(SafeExecuteOnUiThread));
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        private void OnSelectedFilterOptionChanged() => RunOnUiThread(() =>
        {
            // The selection may change between queueing and running, so the API check is repeated
            // here.
            if (!CanUseRevitApi())
                return;

            // очистка
            ClearDisplayCategories();
            foreach (var storage in _sameParametersStorages)
            {
                // Every storage gets the current dispatcher before any of them is used or cleared.
                storage.Dispatcher = CurrentDispatcher;
            }

            MessageAboutFilterOptionAllModelElementsBySelectedElementsVisibility = Visibility.Collapsed;

            if (SelectedFilterOption.HasValue)
            {
                // The storage is swapped before DisplayCategories is refilled, so the Add handler
                // puts categories that are already checked into the storage of the new option.
                SameParametersStorage = _sameParametersStorages[(int)SelectedFilterOption.Value];
            }

            // Both option-specific panels start hidden, and only the matching case shows its own.
            ElementsFilterVisibility = Visibility.Collapsed;
            ViewFiltersVisibility = Visibility.Collapsed;

            switch (SelectedFilterOption)
            {
                case FilterOption.AllElements:
                    FillAllCategories();
                    FillDisplayCategories(_allCategories);
                    IsEnabledDynamicSelection = true;
                    break;
                case FilterOption.AllElementsOnCurrentView:
                    FillCurrentViewCategories();
                    FillDisplayCategories(_currentViewCategories);
                    IsEnabledDynamicSelection = true;
                    break;
                case FilterOption.SelectedElements:
                    FillSelectedElementsCategories();
                    FillDisplayCategories(_selectedElementsCategories);
                    IsEnabledDynamicSelection = false;
                    break;
                case FilterOption.AllModelElementsBySelectedElements:
                    FillSelectedElementCategoriesForSelectInModel();
                    FillDisplayCategories(_selectedElementCategoriesForSelectInAllModel);
                    if (_showMessageAboutFilterOptionAllModelElementsBySelectedElements)
                        MessageAboutFilterOptionAllModelElementsBySelectedElementsVisibility = Visibility.Visible;
                    IsEnabledDynamicSelection = true;
                    break;
                // The found options only show their cached results. The lists themselves are
                // filled by SearchByElementApplyFilterCommand.
                case FilterOption.FoundOnView:
                    CurrentElementApplyFilter = _onViewElementApplyFilter;
                    ElementsFilterVisibility = Visibility.Visible;
                    FillDisplayCategories(_foundOnViewCategories);
                    IsEnabledDynamicSelection = true;
                    break;
                case FilterOption.FoundInModel:
                    CurrentElementApplyFilter = _inModElementApplyFilter;
                    ElementsFilterVisibility = Visibility.Visible;
                    FillDisplayCategories(_foundInModelCategories);
                    IsEnabledDynamicSelection = true;
                    break;
                case FilterOption.ByViewFilter:
                    // View filters load on first use. A selected filter with an empty cache is
                    // rebuilt; otherwise the cached categories are shown.
                    if (ViewFilters.Count == 0)
                        FillViewFilters();

                    ViewFiltersVisibility = Visibility.Visible;

                    if (SelectedViewFilter is not null && !_byViewFilterCategories.Any())
                        FillCategoriesByViewFilter();
                    else
                        FillDisplayCategories(_byViewFilterCategories);

                    IsEnabledDynamicSelection = true;
                    break;

                // A null option still clears every cache but keeps the list of options.
                default:
                    ClearCollections(false);
                    break;
            }

            // Both searches are re-applied so that the newly shown items honour the current search
            // text.
            SearchByCategories();
            FilterParameters();
        });

        /// <summary>
        /// Every fill method hooks the same two handlers on each category it creates. One feeds
        /// checked parameters into CheckedDisplayCategories; the other applies the parameter search
        /// to parameters added later.
        /// </summary>
        private void FillAllCategories()
        {
            if (_allCategories.Any())
                return;

            if (!CanUseRevitApi())
                return;

            foreach (var categoryElementTypePair in CollectorUtils.GetCategories())
            {
                var revitCategory = new RevitCategory(categoryElementTypePair, FilterOption.AllElements);
                revitCategory.OnSubParameterCheckedStatusChanged += RevitCategoryOnOnSubParameterCheckedStatusChanged;
                revitCategory.Parameters.CollectionChanged += CategoryParametersOnCollectionChanged;
                _allCategories.Add(revitCategory);
            }
        }

        private void FillCurrentViewCategories()
        {
            if (_currentViewCategories.Any())
                return;

            // Runs synchronously on the UI thread, and checks the active view and API availability
            // inside that call.
            CurrentDispatcher.Invoke(() =>
            {
                var activeView = RevitInterop.ActiveGraphicalView;
                if (!CanUseRevitApi() || activeView is null)
                    return;

                foreach (var pair in CollectorUtils.GetCategories(activeView.Id))
                {
                    var revitCategory = new RevitCategory(pair, FilterOption.AllElementsOnCurrentView);
                    revitCategory.OnSubParameterCheckedStatusChanged += RevitCategoryOnOnSubParameterCheckedStatusChanged;
                    revitCategory.Parameters.CollectionChanged += CategoryParametersOnCollectionChanged;
                    _currentViewCategories.Add(revitCategory);
                }
            });
        }

        private void FillSelectedElementsCategories()
        {
            if (_selectedElementsCategories.Any())
                return;

            var uiDoc = RevitInterop.UiDocument;
            if (!CanUseRevitApi() || uiDoc is null)
                return;

            foreach (var pair in CollectorUtils.GetCategories(uiDoc.Selection.GetElementIds()))
            {
                // Categories are built with the selected elements passed in, so their parameters
                // and values cover only the selection.
                var revitCategory = new RevitCategory(pair, FilterOption.SelectedElements, CollectorUtils.GetSelectedElements());
                revitCategory.OnSubParameterCheckedStatusChanged += RevitCategoryOnOnSubParameterCheckedStatusChanged;
                revitCategory.Parameters.CollectionChanged += CategoryParametersOnCollectionChanged;
                _selectedElementsCategories.Add(revitCategory);
            }
        }

        private void FillSelectedElementCategoriesForSelectInModel()
        {
            if (_selectedElementCategoriesForSelectInAllModel.Any())
                return;

            var uiDoc = RevitInterop.UiDocument;
            if (!CanUseRevitApi() || uiDoc is null)
                return;

            foreach (var pair in CollectorUtils.GetCategories(uiDoc.Selection.GetElementIds()))
            {
                // Takes the categories of the selection but creates them as AllElements with no
                // element list, so the values cover the whole model.
                var revitCategory = new RevitCategory(pair, FilterOption.AllElements);
                revitCategory.OnSubParameterCheckedStatusChanged += RevitCategoryOnOnSubParameterCheckedStatusChanged;
                revitCategory.Parameters.CollectionChanged += CategoryParametersOnCollectionChanged;
                _selectedElementCategoriesForSelectInAllModel.Add(revitCategory);
            }
        }

        private void FillCategoriesByApplyElementFilterOnView()
        {
            // Rebuilt on every call with no cache check. The cache, the display and this option's
            // storage are cleared first, so a view that cannot be used leaves an empty list.
            _foundOnViewCategories.Clear();
            ClearDisplayCategories();
            ClearSameParametersStorage(FilterOption.FoundOnView);

            var view = RevitInterop.ActiveGraphicalView;
            if (!CanUseRevitApi() || view is null)
                return;

            var elements = CollectorUtils.GetElements(CurrentElementApplyFilter, view.Id).ToList();

            foreach (var pair in CollectorUtils.GetCategories(elements))
            {
                // The found elements are passed in, and the category is created as
                // SelectedElements, so only those elements contribute values.
                var revitCategory = new RevitCategory(pair, FilterOption.SelectedElements, elements);
                revitCategory.OnSubParameterCheckedStatusChanged += RevitCategoryOnOnSubParameterCheckedStatusChanged;
                revitCategory.Parameters.CollectionChanged += CategoryParametersOnCollectionChanged;
                _foundOnViewCategories.Add(revitCategory);
            }

            FillDisplayCategories(_foundOnViewCategories);
        }

        private void FillCategoriesByApplyElementFilterInModel()
        {
            _foundInModelCategories.Clear();
            ClearDisplayCategories();
            ClearSameParametersStorage(FilterOption.FoundInModel);
            if (!CanUseRevitApi())
                return;

            // No view id is passed, so the apply filter runs over the whole model.
            var elements = CollectorUtils.GetElements(CurrentElementApplyFilter).ToList();

            foreach (var pair in CollectorUtils.GetCategories(elements))
            {
                var revitCategory = new RevitCategory(pair, FilterOption.SelectedElements, elements);
                revitCategory.OnSubParameterCheckedStatusChanged += RevitCategoryOnOnSubParameterCheckedStatusChanged;
                revitCategory.Parameters.CollectionChanged += CategoryParametersOnCollectionChanged;
                _foundInModelCategories.Add(revitCategory);
            }

            FillDisplayCategories(_foundInModelCategories);
        }

        private void FillCategoriesByViewFilter()
        {
            _byViewFilterCategories.Clear();
            ClearDisplayCategories();
            ClearSameParametersStorage(FilterOption.ByViewFilter);

            var view = RevitInterop.ActiveGraphicalView;
            if (!CanUseRevitApi() || view is null)
                return;

            // The elements in the active view that pass the selected view filter.
            var elements = CollectorUtils.GetElements(SelectedViewFilter, view.Id).ToList();

            foreach (var categoryElementTypePair in CollectorUtils.GetCategories(elements))
            {
                var revitCategory = new RevitCategory(categoryElementTypePair, FilterOption.SelectedElements, elements);
                revitCategory.OnSubParameterCheckedStatusChanged += RevitCategoryOnOnSubParameterCheckedStatusChanged;
                revitCategory.Parameters.CollectionChanged += CategoryParametersOnCollectionChanged;
                _byViewFilterCategories.Add(revitCategory);
            }

            FillDisplayCategories(_byViewFilterCategories);
        }

        private void FillDisplayCategories(IEnumerable<RevitCategory> categories)
        {
            foreach (var revitCategory in categories)
            {
                // The lock is taken for each item. Each Add raises CollectionChanged, which hooks
                // PropertyChanged and may add the category to the current storage.
                lock (_collectionsLock)
                {
                    DisplayCategories.Add(revitCategory);
                }
            }
        }

        private void ClearDisplayCategories()
        {
            // Takes a snapshot and clears under the lock, then unhooks outside it, because Reset
            // carries no old items. Storage membership is left alone; callers clear storages where
            // they need to.
            List<RevitCategory> categories;
            lock (_collectionsLock)
            {
                categories = DisplayCategories.ToList();
                DisplayCategories.Clear();
            }

            foreach (var category in categories)
            {
                category.PropertyChanged -= RevitCategoryOnPropertyChanged;
            }
        }

        private void ClearCheckedDisplayCategories()
        {
            // Each short category is unhooked and detached before the list is cleared, all under
            // the lock.
            lock (_collectionsLock)
            {
                foreach (var category in CheckedDisplayCategories)
                {
                    category.OnAllParametersRemoved -= ShortRevitCategoryOnOnAllParametersRemoved;
                    category.Detach();
                }

                CheckedDisplayCategories.Clear();
            }
        }

        private void ClearSameParametersStorage(FilterOption filterOption)
        {
            // Sets the dispatcher only when none is set yet, then clears the storage for that
            // option.
            _sameParametersStorages[(int)filterOption].Dispatcher ??= CurrentDispatcher;
            _sameParametersStorages[(int)filterOption].Clear();
        }

        private void ClearCollections(bool clearOptions)
        {
            // Runs synchronously on the UI thread and does nothing at all when CurrentDispatcher
            // is null. All caches, storages, preset state and display lists are reset.
            CurrentDispatcher?.Invoke(() =>
            {
                if (clearOptions)
                    FilterOptions.Clear();

                _allCategories.Clear();
                _currentViewCategories.Clear();
                _selectedElementsCategories.Clear();
                _selectedElementCategoriesForSelectInAllModel.Clear();
                _foundOnViewCategories.Clear();
                _foundInModelCategories.Clear();
                _byViewFilterCategories.Clear();

                // The apply filters are reloaded from the saved settings; they are written back
                // only by IsShowed becoming false.
                _onViewElementApplyFilter = _userSettingsService.Get<ElementApplyFilter>("OnViewElementApplyFilter");
                _inModElementApplyFilter = _userSettingsService.Get<ElementApplyFilter>("InModelElementApplyFilter");

                foreach (var storage in _sameParametersStorages)
                {
                    storage.Dispatcher ??= CurrentDispatcher;
                    storage.Clear();
                }

                AppliedPreSet = null;
                AddOrUpdatePreSetViewModel.Clear();
                IsOpenAddOrUpdatePreSetControl = false;
                ClearDisplayCategories();
                ClearCheckedDisplayCategories();

                // The fields are set directly so the setters' searches do not run on a list that
                // was just emptied. Notifications are raised by hand.
                _categorySearchValue = string.Empty;
                _parameterFilterValue = string.Empty;
                _preSetsSearchValue = string.Empty;
                OnPropertyChanged(nameof(CategorySearchValue));
                OnPropertyChanged(nameof(ParameterFilterValue));
                OnPropertyChanged(nameof(PreSetsSearchValue));
                OnPropertyChanged(nameof(RestoreCategorySearchValueVisibility));
                OnPropertyChanged(nameof(RestoreParameterFilterValueVisibility));
            });
        }

        private void SaveSearchValues()
        {
            try
            {
                // Only non-blank values are saved, so clearing the search box before closing keeps
                // the earlier saved value.
                if (!string.IsNullOrWhiteSpace(CategorySearchValue))
                    SavedCategorySearchValue = CategorySearchValue;

                if (!string.IsNullOrWhiteSpace(ParameterFilterValue))
                    SavedParameterFilterValue = ParameterFilterValue;
            }
            catch (Exception e)
            {
                App.Logger?.Log(e, ResultItemType.Error, nameof(SaveSearchValues));
            }
        }

        private void OnSavedSearchValuesChanged()
        {
            OnPropertyChanged(nameof(SavedCategorySearchValue));
            OnPropertyChanged(nameof(SavedParameterFilterValue));
            OnPropertyChanged(nameof(RestoreCategorySearchValueVisibility));
            OnPropertyChanged(nameof(RestoreParameterFilterValueVisibility));
        }

        /// <summary>
        /// Search categories by <see cref="CategorySearchValue"/>
        /// </summary>
        private void SearchByCategories()
        {
            // The empty check uses the untrimmed value. For example, "   " passes it, trims to
            // nothing, and Contains with nothing matches every name, so all categories stay
            // visible. Otherwise the trimmed, upper-cased text is matched against
            // DisplayUpperName.
            if (string.IsNullOrEmpty(CategorySearchValue))
            {
                foreach (var revitCategory in DisplayCategories)
                {
                    revitCategory.Visibility = Visibility.Visible;
                }
            }
            else
            {
                var searchValue = CategorySearchValue.Trim().ToUpper();
                foreach (var revitCategory in DisplayCategories)
                {
                    revitCategory.Visibility = revitCategory.DisplayUpperName.Contains(searchValue) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        private void FilterParameters()
        {
            // Only parameter visibility changes. Categories stay visible even when none of their
            // parameters match.
            if (string.IsNullOrEmpty(ParameterFilterValue))
            {
                foreach (var revitCategory in DisplayCategories)
                {
                    foreach (var revitParameter in revitCategory.Parameters)
                    {
                        revitParameter.Visibility = Visibility.Visible;
                    }
                }
            }
            else
            {
                var filterValue = ParameterFilterValue.Trim().ToUpper();

                foreach (var revitCategory in DisplayCategories)
                {
                    foreach (var revitParameter in revitCategory.Parameters)
                    {
                        revitParameter.Visibility = revitParameter.ParameterUpperName.Contains(filterValue) ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Обработка добавленных в <see cref="RevitCategory"/> параметров,
        /// для отображения согласно условиям поиска
        /// </summary>
        private void CategoryParametersOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Parameters that arrive after a search was typed get the current filter applied. Here
            // the text is trimmed before the empty check, so whitespace-only text leaves new
            // parameters at their default visibility.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                var parameterFilterValue = ParameterFilterValue.Trim().ToUpper();

                if (!string.IsNullOrEmpty(parameterFilterValue))
                {
                    foreach (var revitParameter in e.NewItems.OfType<RevitParameter>())
                    {
                        revitParameter.Visibility = revitParameter.ParameterUpperName.Contains(parameterFilterValue) ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
        }

        private void SearchByPreSets(string searchValue)
        {
            // The caller passes text that is already trimmed and upper-cased; names are
            // upper-cased here.
            if (string.IsNullOrEmpty(searchValue))
            {
                foreach (var preset in PreSets)
                {
                    preset.Visibility = Visibility.Visible;
                }
            }
            else
            {
                foreach (var preset in PreSets)
                {
                    preset.Visibility = preset.Name.ToUpper().Contains(searchValue) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Словарь одинаковых параметров
        /// </summary>
        private SameParametersStorage _sameParametersStorage;

        private void RevitCategoryOnOnSubParameterCheckedStatusChanged(object sender, RevitParameter revitParameter)
        {
            // Raised by a RevitCategory when one of its parameters changes its checked state.
            // Unchecked notifications return without any change here.
            if (sender is not RevitCategory revitCategory)
                return;

            CurrentDispatcher.Invoke(() =>
            {
                if (revitParameter.IsChecked == false)
                    return;

                // Create short category
                var checkedCategory = CheckedDisplayCategories.FirstOrDefault(c => c.Id == revitCategory.Id && c.SystemTypeName == revitCategory.SystemTypeName);
                // A short category is identified by Id together with SystemTypeName, so the same
                // category id with another system type gets its own entry.
                if (checkedCategory is null)
                {
                    checkedCategory = new ShortRevitCategory(revitCategory);
                    checkedCategory.OnAllParametersRemoved += ShortRevitCategoryOnOnAllParametersRemoved;
                    lock (_collectionsLock)
                    {
                        CheckedDisplayCategories.Add(checkedCategory);
                    }
                }

                // A parameter is identified by name, FromType and Guid. When it already exists,
                // only the new values are merged in.
                var sameParameter = checkedCategory.Parameters.FirstOrDefault(p =>
                    p.ParameterName == revitParameter.ParameterName && p.FromType == revitParameter.FromType && p.Guid == revitParameter.Guid);

                if (sameParameter is null)
                {
                    sameParameter = new ShortRevitParameter(checkedCategory, revitParameter);
                    checkedCategory.AddParameter(sameParameter);
                }
                else
                {
                    sameParameter.AddParameterValues(revitParameter);
                }
            });
        }

        private void ShortRevitCategoryOnOnAllParametersRemoved(object sender, EventArgs e)
            => CurrentDispatcher.Invoke(() =>
            {
                // When a short category reports that it has no parameters left, it is unhooked,
                // detached and removed from the checked list under the lock.
                if (sender is ShortRevitCategory revitCategory)
                {
                    revitCategory.OnAllParametersRemoved -= ShortRevitCategoryOnOnAllParametersRemoved;
                    revitCategory.Detach();
                    lock (_collectionsLock)
                    {
                        CheckedDisplayCategories.Remove(revitCategory);
                    }
                }
            });

        private PreSet FillPreSet(PreSet preSet, bool fillValues)
        {
            // Rebuilds the preset's categories from the current checked list and returns the same
            // instance. A null category Id is stored as -1.
            preSet.Categories.Clear();

            foreach (var shortRevitCategory in CheckedDisplayCategories)
            {
                var revitCategory = new PreSetCategory
                {
                    Id = shortRevitCategory.Id is not null ? shortRevitCategory.Id.Value : -1,
                    DisplayName = shortRevitCategory.DisplayName,
                    SystemTypeName = shortRevitCategory.SystemTypeName
                };

                foreach (var shortRevitParameter in shortRevitCategory.Parameters)
                {
                    var revitParameter = new PreSetRevitParameter
                    {
                        ParameterName = shortRevitParameter.ParameterName,
                        Guid = shortRevitParameter.Guid,
                        FromType = shortRevitParameter.FromType,
                        IsForSelectAllCategory = shortRevitParameter.IsForSelectAllCategory
                    };

                    if (fillValues)
                    {
                        foreach (var shortRevitParameterValue in shortRevitParameter.ParameterValues)
                        {
                            // Text is kept only for plain values. Other kinds are stored by kind
                            // with a null DisplayValue, which is how IsPreSetValueMatch compares
                            // them.
                            revitParameter.ParameterValues.Add(new PreSetRevitParameterValue
                            {
                                DisplayValue = shortRevitParameterValue.Kind == ParameterValueKind.Value ? shortRevitParameterValue.DisplayValue : null,
                                Kind = shortRevitParameterValue.Kind
                            });
                        }
                    }

                    revitCategory.Parameters.Add(revitParameter);
                }

                preSet.Categories.Add(revitCategory);
            }

            // Re-raises IsWithoutValues after the categories have been rebuilt.
            preSet.RiseIsWithoutValuesChanged();

            return preSet;
        }

        private void AddOrUpdatePreSetViewModelOnOnClosed(object sender, EventArgs e)
            => CurrentDispatcher.Invoke(() =>
            {
                try
                {
                    // Editing without "save as new" rewrites the applied preset in place.
                    // Otherwise a new preset is added and applied, and the preset search is re-run
                    // so the new item gets the right visibility. In both cases the whole list is
                    // saved.
                    if (AddOrUpdatePreSetViewModel.IsAccepted)
                    {
                        if (AddOrUpdatePreSetViewModel.IsEditPreSet && !AddOrUpdatePreSetViewModel.SaveAsNew)
                        {
                            AppliedPreSet.Name = AddOrUpdatePreSetViewModel.PreSetName;
                            AppliedPreSet.Description = AddOrUpdatePreSetViewModel.PreSetDescription;

                            AppliedPreSet = FillPreSet(AppliedPreSet, !AddOrUpdatePreSetViewModel.WithoutParameterValues);
                        }
                        else
                        {
                            var preSet = new PreSet
                            {
                                Name = AddOrUpdatePreSetViewModel.PreSetName,
                                Description = AddOrUpdatePreSetViewModel.PreSetDescription
                            };

                            preSet = FillPreSet(preSet, !AddOrUpdatePreSetViewModel.WithoutParameterValues);

                            PreSets.Add(preSet);

                            AppliedPreSet = preSet;

                            if (!string.IsNullOrWhiteSpace(PreSetsSearchValue))
                                SearchByPreSets(PreSetsSearchValue.Trim().ToUpper());
                        }

                        PreSetService.Save(PreSets.ToList());
                    }
                }
                catch (Exception exception)
                {
                    ExceptionBox.ShowInExceptionBox(exception);
                }
                finally
                {
                    // Runs even when the panel was cancelled or saving threw. It removes the
                    // subscription that was added when the panel opened.
                    AddOrUpdatePreSetViewModel.OnClosed -= AddOrUpdatePreSetViewModelOnOnClosed;
                    AddOrUpdatePreSetViewModel.Clear();
                    IsOpenAddOrUpdatePreSetControl = false;
                }
            });

        private List<ElementId> GetElementIdsFromCheckedCategories()
        {
            var elementIds = new List<ElementId>();

            // Or takes the union of the ids from every checked category. And keeps, within each
            // category, only the elements found under every checked parameter, then unions the
            // categories. Duplicates are removed at the end.
            if (FilterType == FilterType.Or)
            {
                foreach (var category in CheckedDisplayCategories)
                {
                    elementIds.AddRange(category.GetElementsIds());
                }
            }
            else
            {
                foreach (var revitCategory in CheckedDisplayCategories)
                {
                    var elements = new List<IEnumerable<ElementId>>();
                    foreach (var revitParameter in revitCategory.Parameters)
                    {
                        // One id set per parameter, holding the elements of all its checked
                        // values. For example, A gives {1,2,3} and B gives {2,3,4}, so
                        // IntersectAll returns {2,3}.
                        elements.Add(revitParameter.ParameterValues.SelectMany(v => v.ElementIds).Distinct());
                    }

                    elementIds.AddRange(IntersectAll(elements));
                }
            }

            return elementIds.Distinct().ToList();
        }

        private static List<T> IntersectAll<T>(IEnumerable<IEnumerable<T>> lists)
        {
            // The first sequence seeds the set and each later one narrows it. No sequences yield
            // an empty list. For example, {1,2,3}, {2,3,4} and {3,5} give {3}. The output order
            // follows the HashSet.
            HashSet<T> hashSet = null;
            foreach (var list in lists)
            {
                if (hashSet == null)
                {
                    var hs = new HashSet<T>();
                    foreach (var item in list) hs.Add(item);
                    hashSet = hs;
                }
                else
                {
                    hashSet.IntersectWith(list);
                }
            }

            return hashSet == null ? new List<T>() : hashSet.ToList();
        }

        private void OnActiveViewChanged(ElementId viewId, Document document)
        {
            // Documents are told apart by GetHashCode. The same view in the same document means
            // nothing to do.
            var documentHash = document.GetHashCode();
            if (viewId == _currentViewId && _currentDocumentHash == documentHash)
                return;

            var documentChanged = documentHash != _currentDocumentHash;

            _currentViewId = viewId;
            _currentDocumentHash = documentHash;

            // A view change clears the caches and storages that depend on the view. A document
            // change also clears the model-wide caches, the checked list, the preset state and the
            // view filter, and reloads the view filters.
            _currentViewCategories.Clear();
            _selectedElementsCategories.Clear();
            _selectedElementCategoriesForSelectInAllModel.Clear();
            _foundOnViewCategories.Clear();
            _byViewFilterCategories.Clear();
            if (documentChanged)
            {
                _allCategories.Clear();
                _foundInModelCategories.Clear();

                // The field is set directly to avoid the setter's refill; the notification is
                // raised by hand.
                _selectedViewFilter = null;
                OnPropertyChanged(nameof(SelectedViewFilter));
            }

            ClearDisplayCategories();
            ClearSameParametersStorage(FilterOption.SelectedElements);
            ClearSameParametersStorage(FilterOption.AllElementsOnCurrentView);
            ClearSameParametersStorage(FilterOption.AllModelElementsBySelectedElements);
            ClearSameParametersStorage(FilterOption.FoundOnView);
            ClearSameParametersStorage(FilterOption.ByViewFilter);

            if (documentChanged)
            {
                ClearCheckedDisplayCategories();
                ClearSameParametersStorage(FilterOption.AllElements);
                ClearSameParametersStorage(FilterOption.FoundInModel);
                AppliedPreSet = null;
                AddOrUpdatePreSetViewModel.Clear();
                IsOpenAddOrUpdatePreSetControl = false;
                FillViewFilters();
            }

            // FillFilterOptions is queued with the preference kept. If it cannot run, the view id
            // is invalidated so that the next activation of the same view is not skipped as
            // unchanged.
            RunOnUiThread(() =>
            {
                if (!FillFilterOptions(keepSelectedOption: true))
                    _currentViewId = ElementId.InvalidElementId;
            });
        }

        /// <summary>
        /// When the preset carries a Guid, parameters are matched by Guid; otherwise by name. With
        /// several candidates and no Guid, non-shared parameters are preferred, then a FromType
        /// match, then an instance parameter. For example, "X" with FromType true, among
        /// shared-instance, plain-instance and plain-type parameters, picks the plain type
        /// parameter.
        /// </summary>
        private static RevitParameter FindParameterForPreSet(RevitCategory revitCategory, PreSetRevitParameter preSetRevitParameter)
        {
            // For 'select all' parameters
            if (preSetRevitParameter.IsForSelectAllCategory)
                return revitCategory.Parameters.FirstOrDefault(p => p.IsForSelectAllCategory);

            // Обычные параметры, проверяется по GUID или по имени
            var revitParameters = preSetRevitParameter.Guid != Guid.Empty
                ? revitCategory.Parameters.Where(p => p.Guid == preSetRevitParameter.Guid).ToList()
                : revitCategory.Parameters.Where(p => p.ParameterName == preSetRevitParameter.ParameterName).ToList();

            if (revitParameters.Count <= 1)
                return revitParameters.FirstOrDefault();

            if (preSetRevitParameter.Guid == Guid.Empty
                && revitParameters.Any(p => !p.IsShared))
                revitParameters = revitParameters.Where(p => !p.IsShared).ToList();

            if (preSetRevitParameter.FromType.HasValue)
            {
                return revitParameters.FirstOrDefault(p => p.FromType == preSetRevitParameter.FromType.Value) ?? revitParameters[0];
            }

            return revitParameters.FirstOrDefault(p => !p.FromType) ?? revitParameters[0];
        }

        private static bool IsPreSetValueMatch(PreSetRevitParameterValue preSetValue, RevitParameterValue value)
        {
            // Kinds other than Value match on kind alone. Plain values need the exact display
            // string, which is case-sensitive.
            if (preSetValue.Kind != ParameterValueKind.Value)
                return value.Kind == preSetValue.Kind;

            return value.DisplayValue == preSetValue.DisplayValue;
        }

        private bool IsPreSetMatchCategory(PreSetCategory preSetCategory, RevitCategory revitCategory)
        {
            // A preset with no SystemTypeName accepts any system type once Match succeeds.
            if (revitCategory.Match(preSetCategory))
            {
                return string.IsNullOrEmpty(preSetCategory.SystemTypeName) || preSetCategory.SystemTypeName == revitCategory.SystemTypeName;
            }

            return false;
        }

        private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            try
            {
                // Events arriving while the window is hidden or disposed, or events that did not
                // succeed, are ignored. A null view clears everything.
                if (_isDisposed || !IsShowed)
                    return;

                if (e.Status != RevitAPIEventStatus.Succeeded)
                    return;

                var eventView = e.CurrentActiveView;
                if (eventView is null)
                {
                    ClearCollections(true);
                    return;
                }

                var document = eventView.Document;

                // проверяем, совпадает ли событие с активным (графическим) видом Revit API
                var activeView = RevitInterop.ActiveGraphicalView;
                // An event for a view other than the active graphical view in the same document is
                // ignored. For a different document, the active graphical view's id is used, or
                // InvalidElementId when there is none.
                var viewIsActive = activeView is not null && activeView.Id == eventView.Id;

                if (!viewIsActive && document.GetHashCode() == _currentDocumentHash)
                    return;

                var resolvedViewId = viewIsActive ? eventView.Id : activeView?.Id ?? ElementId.InvalidElementId;
                OnActiveViewChanged(resolvedViewId, document);
            }
            catch (Exception ex)
            {
                App.Logger?.Log(ex, ResultItemType.Error, nameof(UiApplicationOnViewActivated));
                ExceptionBox.ShowInExceptionBox(ex);
            }
        }

        private void SelectionMonitorOnSelectionChanged(object sender, ElementSelectionChangedEventArgs e)
        {
            try
            {
                // Only runs while the window is shown and the document is neither closing nor
                // busy.
                if (_isDisposed || !IsShowed)
                    return;

                if (App.IsDocumentClosing || App.IsDocumentBusy)
                    return;

                // очищаем список отображаемых категорий для варианта "Выбранные элементы"
                _selectedElementsCategories.Clear();
                // Both selection-based caches are dropped on every selection change, so they are
                // rebuilt the next time they are shown.
                _selectedElementCategoriesForSelectInAllModel.Clear();

                var anySelectedIds = e.SelectedElementIds.Any();
                if (anySelectedIds)
                {
                    DeSelectCheckedCommandVisibility = Visibility.Visible;

                    // The two selection options are appended at the end here, while
                    // FillFilterOptions inserts them first.
                    if (!FilterOptions.Contains(FilterOption.SelectedElements))
                    {
                        FilterOptions.Add(FilterOption.SelectedElements);
                        FilterOptions.Add(FilterOption.AllModelElementsBySelectedElements);
                    }
                }
                else
                {
                    DeSelectCheckedCommandVisibility = Visibility.Collapsed;

                    // When the selection empties while a selection-based option is chosen, the
                    // selection moves to the current-view option or to all elements, and that
                    // setter reloads the list.
                    if (SelectedFilterOption is FilterOption.SelectedElements or FilterOption.AllModelElementsBySelectedElements)
                    {
                        SelectedFilterOption = FilterOptions.Contains(FilterOption.AllElementsOnCurrentView)
                            ? FilterOption.AllElementsOnCurrentView
                            : FilterOption.AllElements;
                    }

                    if (FilterOptions.Contains(FilterOption.SelectedElements))
                    {
                        FilterOptions.Remove(FilterOption.SelectedElements);
                        FilterOptions.Remove(FilterOption.AllModelElementsBySelectedElements);
                    }
                }

                // Still true only when the selection is not empty. Presets, checked categories and
                // both selection storages are reset, then the list is rebuilt from the new
                // selection.
                if (SelectedFilterOption is FilterOption.SelectedElements or FilterOption.AllModelElementsBySelectedElements)
                {
                    AppliedPreSet = null;
                    AddOrUpdatePreSetViewModel.Clear();
                    IsOpenAddOrUpdatePreSetControl = false;
                    ClearDisplayCategories();
                    ClearCheckedDisplayCategories();
                    ClearSameParametersStorage(FilterOption.SelectedElements);
                    ClearSameParametersStorage(FilterOption.AllModelElementsBySelectedElements);

                    OnSelectedFilterOptionChanged();
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        private void SetIsCheckedForDisplayCategories(bool isChecked) => CurrentDispatcher.Invoke(() => SafeExecuteOnUiThread(() =>
        {
            // Acts on visible categories only. When every one of them already has the requested
            // state, nothing runs. The wait cursor and BeginUpdate batching cover the loop, and
            // both are undone in finally.
            if (!CanUseRevitApi())
                return;

            List<RevitCategory> displayCategories;
            lock (_collectionsLock)
            {
                displayCategories = DisplayCategories.Where(c => c.Visibility == Visibility.Visible).ToList();
            }

            if (displayCategories.All(c => c.IsChecked == isChecked))
                return;

            var originalCursor = System.Windows.Input.Mouse.OverrideCursor;
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            var storage = SameParametersStorage;
            storage?.BeginUpdate();
            try
            {
                foreach (var revitCategory in displayCategories)
                {
                    revitCategory.IsChecked = isChecked;
                }
            }
            finally
            {
                storage?.EndUpdate();
                System.Windows.Input.Mouse.OverrideCursor = originalCursor;
            }
        }));

        private void RevitCategoryOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // True adds the category to the current storage, while false or null removes it. For
            // example, a partly checked category whose IsChecked is null is removed.
            if (e.PropertyName == nameof(RevitCategory.IsChecked) && sender is RevitCategory revitCategory)
            {
                if (revitCategory.IsChecked.GetValueOrDefault())
                {
                    SameParametersStorage.Add(revitCategory);
                }
                else
                {
                    SameParametersStorage.Remove(revitCategory);
                }
            }
        }

        private void FillViewFilters()
        {
            // Runs synchronously on the UI thread and, under the lock, replaces the list with
            // every filter element that CollectorUtils returns.
            CurrentDispatcher.Invoke(() =>
            {
                if (!CanUseRevitApi())
                    return;

                lock (_collectionsLock)
                {
                    ViewFilters.Clear();
                    foreach (var viewFilter in CollectorUtils.GetAllFilterElements())
                    {
                        ViewFilters.Add(viewFilter);
                    }
                }
            });
        }

        #region Commands

        /// <summary>
        /// Select elements
        /// </summary>
        public static void SelectElements(object obj)
        {
            // Static and independent of any window. It sets the Revit selection through RevitEvent
            // from the kind of object passed in: all of a category's elements, the values of a
            // parameter that pass IsAffectedByParameterCheck, or a single value's ids. Any other
            // object is ignored.
            try
            {
                switch (obj)
                {
                    case RevitCategory revitCategory:
                        RevitInterop.RevitEvent.Run(() =>
                        {
                            RevitInterop.UiDocument?.Selection.SetElementIds(revitCategory.Elements.Select(e => e.Id).ToList());
                        });
                        break;
                    case RevitParameter revitParameter:
                        RevitInterop.RevitEvent.Run(() =>
                        {
                            RevitInterop.UiDocument?.Selection.SetElementIds(revitParameter.ParameterValues.Where(RevitParameter.IsAffectedByParameterCheck)
                                .SelectMany(v => v.ElementIds).ToList());
                        });
                        break;
                    case RevitParameterValue revitParameterValue:
                        RevitInterop.RevitEvent.Run(() =>
                        {
                            RevitInterop.UiDocument?.Selection.SetElementIds(revitParameterValue.ElementIds);
                        });
                        break;
                }
            }
            catch (Exception exception)
            {
                App.Logger?.Log(exception, ResultItemType.Error, nameof(SelectElements));
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        #endregion
    }
}
