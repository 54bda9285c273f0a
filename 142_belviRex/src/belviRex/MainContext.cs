/*
 * Backs the plug-in's main window. It loads configurations from an organization-level settings
 * file, restores each strategy's and rule's checked state from user settings, and keeps the group
 * filter list and the group-editing lists in step with the configurations' group names. It also
 * handles drag-and-drop reordering of rules and strategies, and runs the current configuration in
 * fill or check mode inside a Revit transaction group before showing a report window. Shared state
 * is Configurations, CurrentConfiguration, SelectedGroupFilter and three re-entrancy flags that
 * stop the property setters from reacting while lists are rebuilt. LoadAll runs when the window
 * loads and after a file switch; SaveAll runs before a file switch and from OnClosedCommand.
 */
extern alias DragDrop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Autodesk.Revit.DB;
using RenbeRia;
using belviRex.Enums;
using belviRex.Formula;
using belviRex.Models;
using belviRex.Models.CheckState;
using belviRex.Models.Collections;
using belviRex.Models.Report;
using belviRex.Models.Wrappers;
using belviRex.Services;
using belviRex.View;
using belviRex.View.Windows;
using Microsoft.Win32;
using DragDrop::ModPlus.GongSolutions.Wpf.DragDrop;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Exceptions;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using Language = ModPlusAPI.Language;
using Lang = ModPlusAPI.Language;
using SafeExecute = ModPlusAPI.SafeExecute;

namespace belviRex
{
    /// <summary>
    /// Acts as the window's data context and as the drop handler for the rule and strategy lists.
    /// Every ICommand property is expression-bodied, so each read creates a new RelayCommand
    /// instance.
    /// </summary>
    internal class MainContext : ObservableObject, IDropTarget
    {
        /// <summary>
        /// Used only in LoadAll, where it stores the selected configuration file name under the key
        /// "PaletteSourceFile".
        /// </summary>
        private readonly UserConfigFileUtils _userConfigFileUtils;
        /// <summary>
        /// User-level settings under the name "belviRex_CheckStates". The constructor reads the
        /// storage once, and SaveAll writes it back with Set.
        /// </summary>
        private readonly UserSettingsService _checkStatesSaver;
        /// <summary>
        /// In-memory checked states keyed by configuration Id. LoadAll copies them onto strategies
        /// and rules. SaveConfigurations replaces or adds one entry per configuration before
        /// SaveAll persists the whole storage.
        /// </summary>
        private readonly CheckStatesStorage _checkStatesStorage;
        /// <summary>
        /// Assigned by OnLoadedCommand. It is used to close the window after a failed load and as
        /// the owner of the formula instruction window.
        /// </summary>
        private MainWindow _mainWindow;
        /// <summary>
        /// While true, the SelectedGroupFilter setter only stores the value and raises
        /// PropertyChanged. It skips the view refresh and the reselection of the current
        /// configuration, which the caller then does itself.
        /// </summary>
        private bool _isRefreshingGroups;
        /// <summary>
        /// While true, the CurrentConfigurationGroup setter ignores every write. Clearing or
        /// reordering Groups and GroupNames therefore cannot change the current configuration's
        /// group.
        /// </summary>
        private bool _isRebuildingGroups;
        /// <summary>
        /// Set only while CurrentConfigurationGroup writes Configuration.Group. It stops
        /// CurrentConfigurationOnPropertyChanged from raising CurrentConfigurationGroup again for
        /// that same change.
        /// </summary>
        private bool _isSettingConfigurationGroup;
        /// <summary>
        /// Cleared when LoadAll fails. SaveAll then writes nothing, so a partly loaded set cannot
        /// overwrite the stored file or check states.
        /// </summary>
        private bool _canSave = true;

        public MainContext()
        {
            // The same reset is repeated at the start of every processing run in Process.
            FileAvailabilityService.Reset();
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
            _checkStatesSaver = new UserSettingsService("belviRex_CheckStates");
            // Check states are read once per window instance and kept in memory until SaveAll.
            _checkStatesStorage = _checkStatesSaver.Get<CheckStatesStorage>();
            Configurations = new ObservableCollection<Configuration>();
            GroupFilters = new ObservableCollection<ConfigurationGroupFilter>();
            Groups = new ObservableCollection<ConfigurationGroup>();
            GroupNames = new ObservableCollection<string>();
            // GetDefaultView returns the shared view of the collection. The Filter set next
            // therefore applies to every binding that uses the default view of Configurations, and
            // Refresh re-evaluates it.
            ConfigurationsView = CollectionViewSource.GetDefaultView(Configurations);
            // Плоский список: видимость конфигурации определяется только выбранным фильтром по группе
            ConfigurationsView.Filter = o => o is Configuration c && MatchesGroupFilter(c);
            StorageFile = new OrgSettingsService(ModPlusConnector.Instance);
            // These handlers bracket a switch of configuration file. Changing saves everything to
            // the outgoing file, but only when a file was already selected. Changed then reloads
            // from the new file.
            StorageFile.SelectedConfigFileChanging += (_, _) => { if (StorageFile.SelectedConfigFile != null) SaveAll(); };
            StorageFile.SelectedConfigFileChanged += (_, _) => { LoadAll(); };
            // This instance is kept for the window's lifetime. LoadAll copies loaded values into
            // it with SetFrom instead of replacing it.
            Interop.CommonSettings = new CommonSettings();
        }

        public OrgSettingsService StorageFile { get; }

        private bool _isProgressRingVisible;

        public bool IsProgressRingVisible
        {
            get => _isProgressRingVisible;
            set
            {
                if (_isProgressRingVisible == value)
                    return;
                _isProgressRingVisible = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<Configuration> Configurations { get; }

        public ICollectionView ConfigurationsView { get; }

        public ObservableCollection<ConfigurationGroupFilter> GroupFilters { get; }

        public ObservableCollection<ConfigurationGroup> Groups { get; }

        public ObservableCollection<string> GroupNames { get; }

        /// <summary>
        /// Reads and writes the current configuration's group. Writes are dropped when nothing is
        /// selected, when the value is unchanged, or while group lists are being rebuilt.
        /// </summary>
        public string CurrentConfigurationGroup
        {
            get => CurrentConfiguration?.Group;
            set
            {
                if (_isRebuildingGroups || CurrentConfiguration == null || CurrentConfiguration.Group == value)
                    return;
                // While this flag is set, the PropertyChanged raised by the Group assignment is
                // not echoed back as a CurrentConfigurationGroup notification.
                _isSettingConfigurationGroup = true;
                try
                {
                    CurrentConfiguration.Group = value;
                }
                finally
                {
                    _isSettingConfigurationGroup = false;
                }

                // Only the Groups items are rebuilt here, to update names and counts;
                // RebuildGroups reconciles GroupNames. The rebuild is skipped while any group is
                // being renamed, because Groups.Clear would discard the ConfigurationGroup that
                // holds the edited name.
                if (Groups.All(g => !g.IsEditing))
                    RebuildGroupItems();
            }
        }

        private ConfigurationGroupFilter _selectedGroupFilter;

        /// <summary>
        /// Setting a filter normally refreshes the view and keeps a visible selection. Under
        /// _isRefreshingGroups the setter stops after the notification and leaves both steps to the
        /// caller.
        /// </summary>
        public ConfigurationGroupFilter SelectedGroupFilter
        {
            get => _selectedGroupFilter;
            set
            {
                if (_selectedGroupFilter == value)
                    return;
                _selectedGroupFilter = value;
                OnPropertyChanged();
                if (_isRefreshingGroups)
                    return;
                // Refresh re-runs the view's Filter predicate, which reads this property through
                // MatchesGroupFilter.
                ConfigurationsView.Refresh();
                // Если текущая конфигурация не попала в отфильтрованный список — выделяем первую подходящую
                if (CurrentConfiguration == null || !MatchesGroupFilter(CurrentConfiguration))
                    CurrentConfiguration = Configurations.FirstOrDefault(MatchesGroupFilter);
            }
        }

        // Панель с фильтром появляется, только когда есть хотя бы одна группа
        public bool HasGroups => GroupFilters.Count > 1;

        // Окно упрощённого редактирования групп не нужно, пока в полном списке нет групп
        public bool HasGroupsToEdit => Groups.Count > 0;

        private bool _isOpenConfigurationEditPopup;

        /// <summary>
        /// Признак открытого окна упрощённого редактирования конфигурации
        /// </summary>
        public bool IsOpenConfigurationEditPopup
        {
            get => _isOpenConfigurationEditPopup;
            set
            {
                if (_isOpenConfigurationEditPopup == value)
                    return;
                _isOpenConfigurationEditPopup = value;
                OnPropertyChanged();
                if (_isOpenConfigurationEditPopup)
                {
                    // Группы могут измениться снаружи (полный редактор, переключение
                    // конфигурации) — пока окно закрыто списки не обновляются, поэтому
                    // список вариантов пересобирается в момент открытия окна
                    RebuildGroups();
                }
                else
                {
                    // При закрытии окна имена групп нормализуются и фильтры пересобираются
                    NormalizeGroupNames();
                    RefreshGroupFilters();
                }
            }
        }

        private Configuration _currentConfiguration;

        /// <summary>
        /// On every change, handlers move from the old configuration to the new one.
        /// IsVisibleWarningAboutProcessingInDocument therefore reacts only to the selected
        /// configuration's strategies and their IsChecked changes.
        /// </summary>
        public Configuration CurrentConfiguration
        {
            get => _currentConfiguration;
            set
            {
                if (_currentConfiguration == value)
                    return;
                if (_currentConfiguration != null)
                {
                    foreach (var strategy in _currentConfiguration.Strategies)
                        strategy.PropertyChanged -= StrategyOnPropertyChanged;
                    _currentConfiguration.Strategies.CollectionChanged -= StrategiesOnCollectionChanged;
                    _currentConfiguration.PropertyChanged -= CurrentConfigurationOnPropertyChanged;
                }

                _currentConfiguration = value;

                // Mirrored into Interop, and InvokeInTransaction reads CommitAfter from there
                // during processing.
                Interop.CurrentConfiguration = value;

                if (_currentConfiguration != null)
                {
                    foreach (var strategy in _currentConfiguration.Strategies)
                    {
                        strategy.PropertyChanged += StrategyOnPropertyChanged;
                        // Fill dropdowns with worksheet names and validate
                        strategy.ReadDataSourceSheets(false);
                        // Each strategy of the newly selected configuration is validated here, on
                        // selection.
                        strategy.Validate();
                    }

                    _currentConfiguration.Strategies.CollectionChanged += StrategiesOnCollectionChanged;
                    _currentConfiguration.PropertyChanged += CurrentConfigurationOnPropertyChanged;
                }

                // Every property derived from the current configuration is raised, so bindings to
                // the selector, the link options, the warning and the group box update together.
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsConfigurationSelected));
                OnPropertyChanged(nameof(IsEnabledCollectFromLinkedFiles));
                OnPropertyChanged(nameof(IsVisibleWarningAboutProcessingInDocument));
                OnPropertyChanged(nameof(CurrentConfigurationGroup));
            }
        }

        /// <summary>
        /// Forwards only two of the configuration's own changes. A SelectionMode change affects the
        /// link option and the warning; a Group change is forwarded unless this class is making it.
        /// </summary>
        private void CurrentConfigurationOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Configuration.SelectionMode))
            {
                OnPropertyChanged(nameof(IsEnabledCollectFromLinkedFiles));
                OnPropertyChanged(nameof(IsVisibleWarningAboutProcessingInDocument));
            }
            else if (e.PropertyName == nameof(Configuration.Group) && !_isSettingConfigurationGroup)
            {
                OnPropertyChanged(nameof(CurrentConfigurationGroup));
            }
        }

        public bool IsConfigurationSelected => CurrentConfiguration != null;

        /// <summary>
        /// Linked files can be collected in any selection mode other than Document.
        /// </summary>
        public bool IsEnabledCollectFromLinkedFiles => CurrentConfiguration != null
                                                       && CurrentConfiguration.SelectionMode != SelectionMode.Document;

        /// <summary>
        /// True only in Document mode when at least one checked strategy has a type that
        /// StrategyBehavior marks as recommended not to process in the whole document. IsChecked
        /// changes and additions or removals of strategies re-raise it.
        /// </summary>
        public bool IsVisibleWarningAboutProcessingInDocument
        {
            get
            {
                var cfg = CurrentConfiguration;
                return cfg != null
                       && cfg.SelectionMode == SelectionMode.Document
                       && cfg.Strategies
                           .Where(s => s.IsChecked)
                           .Any(s => StrategyBehavior.IsRecommendedNotProcessInDocument(s.StrategyType));
            }
        }

        private bool _isRulesExpanded;

        public bool IsRulesExpanded
        {
            get => _isRulesExpanded;
            set
            {
                if (_isRulesExpanded == value)
                    return;
                _isRulesExpanded = value;
                OnPropertyChanged();
            }
        }

        private bool _isOpenRemoveCurrentConfigurationPopup;

        public bool IsOpenRemoveCurrentConfigurationPopup
        {
            get => _isOpenRemoveCurrentConfigurationPopup;
            set
            {
                if (_isOpenRemoveCurrentConfigurationPopup == value)
                    return;
                _isOpenRemoveCurrentConfigurationPopup = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Toggles the expanded state of the rules area.
        /// </summary>
        public ICommand SwitchIsRuleExpandedCommand => new RelayCommand(() => IsRulesExpanded = !IsRulesExpanded);

        /// <summary>
        /// The first LoadAll runs here rather than in the constructor, because LoadAll's failure
        /// path needs _mainWindow in order to close the window.
        /// </summary>
        public ICommand OnLoadedCommand => new RelayCommand<MainWindow>(
            win =>
            {
                _mainWindow = win;
                LoadAll();
            });

        /// <inheritdoc cref="IDropTarget.DropHint"/>
        public void DropHint(IDropHintInfo dropHintInfo)
        {
        }

        /// <inheritdoc cref="IDropTarget.DragEnter"/>
        public void DragEnter(IDropInfo dropInfo)
        {
        }

        /// <inheritdoc cref="IDropTarget.DragOver"/>
        public void DragOver(IDropInfo dropInfo)
        {
            // Accepts three cases. A rule or a list of rules dropped on a rule gets an insert
            // adorner for reordering. Rules dropped on a strategy that holds none of them get a
            // highlight adorner for moving. A strategy dropped on a strategy gets an insert
            // adorner. Any other combination sets nothing here.
            var source = dropInfo.Data;
            var target = dropInfo.TargetItem;
            if (source is Rule rule)
            {
                if (target is Rule)
                {
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                    dropInfo.Effects = DragDropEffects.Move;
                }
                else if (target is Strategy strategy
                         && !strategy.Rules.Contains(rule))
                {
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                    dropInfo.Effects = DragDropEffects.Move;
                }
            }
            else if (source is List<Rule> rules)
            {
                if (target is Rule)
                {
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                    dropInfo.Effects = DragDropEffects.Move;
                }
                else if (target is Strategy strategy
                         && !rules.Any(strategy.Rules.Contains))
                {
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                    dropInfo.Effects = DragDropEffects.Move;
                }
            }
            else if (source is Strategy && target is Strategy)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        /// <inheritdoc cref="IDropTarget.DragLeave"/>
        public void DragLeave(IDropInfo dropInfo)
        {
        }

        /// <inheritdoc cref="IDropTarget.Drop"/>
        public void Drop(IDropInfo dropInfo)
        {
            // Mirrors DragOver. Reorders assume the dragged rules belong to the current strategy
            // of the current configuration, because both indexes are looked up in that collection.
            var source = dropInfo.Data;
            var target = dropInfo.TargetItem;
            if (source is Rule rule)
            {
                if (target is Rule)
                {
                    // Move to new position
                    var rulesCollection = CurrentConfiguration.CurrentStrategy.Rules;
                    // Move places the rule at the target's index. For example, with rules [A, B,
                    // C], dropping C on A gives Move(2, 0) and the result [C, A, B].
                    var oldIndex = rulesCollection.IndexOf(rule);
                    var newIndex = rulesCollection.IndexOf((Rule)target);
                    rulesCollection.Move(oldIndex, newIndex);
                }
                else if (target is Strategy strategy)
                {
                    // Calculate string representation and create new in target
                    string stringRepresent = "Rules~&~" + rule.GetStringRepresent();
                    CurrentConfiguration.CurrentStrategy.Rules.Remove(rule);
                    strategy.AddRulesFromStringRepresent(stringRepresent);
                }
            }
            else if (source is List<Rule> rules)
            {
                if (target is Rule)
                {
                    var rulesCollection = CurrentConfiguration.CurrentStrategy.Rules;
                    // The target index is read once, before the loop, and each dragged rule is
                    // moved to that same index in list order. For example, [A, B, C, D] with [C,
                    // D] dropped on A gives Move(2, 0) and [C, A, B, D], then Move(3, 0) and [D,
                    // C, A, B].
                    var newIndex = rulesCollection.IndexOf((Rule)target);
                    foreach (var r in rules)
                    {
                        var oldIndex = rulesCollection.IndexOf(r);
                        rulesCollection.Move(oldIndex, newIndex);
                    }
                }
                else if (target is Strategy strategy)
                {
                    // Calculate string representation and create new in target
                    string stringRepresent = "Rules~&~" + string.Join(
                                                 "~&~",
                                                 rules.Select(r => r.GetStringRepresent()));
                    foreach (var r in rules)
                    {
                        CurrentConfiguration.CurrentStrategy.Rules.Remove(r);
                    }

                    strategy.AddRulesFromStringRepresent(stringRepresent);
                }
            }
            else if (source is Strategy sourceStrategy && target is Strategy targetStrategy)
            {
                // Strategies are reordered inside the current configuration, with the same index
                // arithmetic as rule reordering.
                var strategiesCollection = CurrentConfiguration.Strategies;

                var oldIndex = strategiesCollection.IndexOf(sourceStrategy);
                var newIndex = strategiesCollection.IndexOf(targetStrategy);

                strategiesCollection.Move(oldIndex, newIndex);
            }
        }

        /// <summary>
        /// Rebuilds all state from the selected file. The second delegate handles a failed load and
        /// the third is empty. Configurations are prepared, their checked states are restored, the
        /// previous selection is restored, and then group names and filters are rebuilt.
        /// </summary>
        private void LoadAll() => SafeExecute.Execute(
            () =>
            {
                App.Logger.LogInfo("LoadAll: начало", nameof(LoadAll));
                // The filter is reset silently first, so MatchesGroupFilter accepts everything
                // while the list is emptied and refilled.
                SetGroupFilterSilently(null);
                ClearGroups();
                Configurations.Clear();
                // Assigning null also unsubscribes the handlers from the previous configuration's
                // strategies.
                CurrentConfiguration = null;
                var selectedFileName = StorageFile.GetFileName();
                // The palette reads the configuration file path from here
                _userConfigFileUtils.SetValue(selectedFileName, "PaletteSourceFile");
                App.Logger.LogInfo(
                    $"Путь к файлу конфигураций для палитры записан: '{selectedFileName}'. " +
                    $"Прочитано обратно: '{PaletteSourceReader.ReadSourceFileName()}'",
                    nameof(LoadAll));
                // Common settings and the function name map are read from the same file before the
                // configurations.
                var commonSettings = StorageFile.Load<CommonSettings>(nameof(CommonSettings));
                Interop.CommonSettings.SetFrom(commonSettings);
                Interop.FunctionNameMapEntries = StorageFile.Load<List<FunctionNameMapEntry>>(nameof(Interop.FunctionNameMapEntries));
                // Configurations are sorted by DisplayName with OrdinalStringComparer only at load
                // time. Configurations added later are appended at the end until the next load.
                var orderedConfigs = StorageFile.Load<List<Configuration>>(nameof(Configurations))
                    .OrderBy(c => c.DisplayName, new OrdinalStringComparer());
                // One ResultService collects messages from every Prepare call and is shown once
                // after the loop.
                var resultService = new ResultService();
                foreach (var configuration in orderedConfigs)
                {
                    ConfigurationPrepareService.Prepare(configuration, resultService);
                    // Checked states are matched by Id at three levels. A strategy or rule without
                    // a saved entry keeps the IsChecked value it was loaded with.
                    var configCheckState = _checkStatesStorage.ConfigurationCheckStates
                        .FirstOrDefault(c => c.Id == configuration.Id);
                    if (configCheckState != null)
                    {
                        foreach (var strategy in configuration.Strategies)
                        {
                            var strategyCheckState =
                                configCheckState.StrategyCheckStates.FirstOrDefault(s => s.Id == strategy.Id);
                            if (strategyCheckState == null)
                                continue;

                            strategy.IsChecked = strategyCheckState.IsChecked;
                            foreach (var rule in strategy.Rules)
                            {
                                var ruleCheckState =
                                    strategyCheckState.RuleCheckStates.FirstOrDefault(r => r.Id == rule.Id);
                                if (ruleCheckState != null)
                                    rule.IsChecked = ruleCheckState.IsChecked;
                            }
                        }
                    }

                    Configurations.Add(configuration);
                }

                resultService.Show(Command.MainWindow);
                if (Configurations.Any())
                {
                    // The previously selected configuration is looked up through
                    // CurrentConfigurationStore, with the first configuration as fallback. Its
                    // current strategy is restored only when the saved configuration was found,
                    // and only after it has been made current.
                    var saved = CurrentConfigurationStore.Find(Configurations);
                    CurrentConfiguration = saved ?? Configurations.First();
                    if (saved != null)
                        saved.CurrentStrategy = CurrentConfigurationStore.FindStrategy(saved);
                    App.Logger.LogInfo(
                        $"LoadAll: выбрана '{CurrentConfiguration?.DisplayName}' ({CurrentConfiguration?.Id}). " +
                        $"Всего конфигураций: {Configurations.Count}",
                        nameof(LoadAll));
                }

                // Names are trimmed before the filters are built, so " Walls" and "Walls" end up
                // in one group.
                NormalizeGroupNames();
                RefreshGroupFilters();
            },
            () =>
            {
                App.Logger.LogError("LoadAll: ошибка, окно будет закрыто без сохранения", nameof(LoadAll));
                // Saving is disabled so that no later SaveAll writes a partial state. The close is
                // posted at Background priority, so it runs after the current call returns rather
                // than inside it.
                _canSave = false;
                _mainWindow.Dispatcher.BeginInvoke(
                    new Action(() => _mainWindow.Close()),
                    System.Windows.Threading.DispatcherPriority.Background);
            },
            () =>
            {
            });

        /// <summary>
        /// Writes nothing unless the last load succeeded. Configurations and common settings go to
        /// the file before StorageFile is disposed. The selected configuration and strategy go to
        /// CurrentConfigurationStore, and the check states that SaveConfigurations has just
        /// refreshed go to user settings.
        /// </summary>
        private void SaveAll() => SafeExecute.Execute(
            () =>
            {
                App.Logger.LogInfo($"SaveAll: начало. _canSave = {_canSave}, " +
                                   $"текущая конфигурация '{CurrentConfiguration?.DisplayName ?? "<нет>"}' ({CurrentConfiguration?.Id})",
                    nameof(SaveAll));
                if (_canSave)
                {
                    SaveConfigurations();
                    StorageFile.Save(Interop.CommonSettings, nameof(CommonSettings));
                    StorageFile.Dispose();
                    // Current configuration lives outside the file — see CurrentConfigurationStore
                    if (CurrentConfiguration != null)
                        CurrentConfigurationStore.Save(CurrentConfiguration, CurrentConfiguration.CurrentStrategy);
                    _checkStatesSaver.Set(_checkStatesStorage);
                    App.Logger.LogInfo(
                        $"SaveAll: завершено. В хранилище легло: {CurrentConfigurationStore.DescribeSaved()}, " +
                        $"файл конфигураций '{PaletteSourceReader.ReadSourceFileName()}'",
                        nameof(SaveAll));
                }
            });

        /// <summary>
        /// Takes a fresh ConfigurationCheckState snapshot of each configuration, replacing the
        /// entry with the same Id in place or appending a new one, and then writes the
        /// configuration list to the file. Entries of configurations that are no longer in the list
        /// stay in the storage.
        /// </summary>
        private void SaveConfigurations()
        {
            foreach (var configuration in Configurations)
            {
                var config = _checkStatesStorage.ConfigurationCheckStates
                    .FirstOrDefault(c => c.Id == configuration.Id);
                if (config == null)
                {
                    _checkStatesStorage.ConfigurationCheckStates.Add(new ConfigurationCheckState(configuration));
                    continue;
                }
                
                var index = _checkStatesStorage.ConfigurationCheckStates.IndexOf(config);
                // Replacing at the same index keeps the storage's order unchanged.
                _checkStatesStorage.ConfigurationCheckStates[index] = new ConfigurationCheckState(configuration);
            }

            // A copied list is saved, not the observable collection itself.
            StorageFile.Save(Configurations.ToList(), nameof(Configurations));
        }

        // Пустой фильтр (список ещё не построен) считается «все», чтобы активной не оказалась скрытая конфигурация
        private bool MatchesGroupFilter(Configuration configuration)
            => SelectedGroupFilter == null || SelectedGroupFilter.Match(configuration);

        /// <summary>
        /// Sets the filter with its setter side effects suppressed. The finally block clears the
        /// flag even if a handler throws.
        /// </summary>
        private void SetGroupFilterSilently(ConfigurationGroupFilter filter)
        {
            _isRefreshingGroups = true;
            try
            {
                SelectedGroupFilter = filter;
            }
            finally
            {
                _isRefreshingGroups = false;
            }
        }

        /// <summary>
        /// Trims each group name and turns empty or blank names into null. For example, "  Walls "
        /// becomes "Walls" and "   " becomes null.
        /// </summary>
        private void NormalizeGroupNames()
        {
            foreach (var configuration in Configurations)
            {
                configuration.Group = string.IsNullOrWhiteSpace(configuration.Group) ? null : configuration.Group.Trim();
            }
        }

        /// <summary>
        /// Полный список групп в алфавитном порядке для фильтра и селектора конфигурации
        /// Выбранный фильтр сохраняется по имени, если группа осталась; иначе откатывается на «Все»
        /// </summary>
        private void RefreshGroupFilters()
        {
            // Distinct group names in ordinal order. The filter list then starts with the All
            // entry. If any group exists, it is followed by an entry with no group name, added
            // only when some configuration has no group, and then one entry per group. For
            // example, groups {"B", none, "A"} give All, no-name, A, B.
            var groups = Configurations
                .Where(c => c.HasGroup)
                .Select(c => c.Group)
                .Distinct()
                .OrderBy(g => g, new OrdinalStringComparer())
                .ToList();
            
            _isRefreshingGroups = true;
            try
            {
                // Имя группы запоминается до пересоздания фильтров — после Clear объект фильтра уходит
                var wasAll = SelectedGroupFilter == null || SelectedGroupFilter.IsAll;
                var wasGroup = SelectedGroupFilter?.Group;
                GroupFilters.Clear();
                GroupFilters.Add(new ConfigurationGroupFilter(true, null));
                if (groups.Count > 0)
                {
                    if (Configurations.Any(c => !c.HasGroup))
                        GroupFilters.Add(new ConfigurationGroupFilter(false, null));
                    foreach (var group in groups)
                    {
                        GroupFilters.Add(new ConfigurationGroupFilter(false, group));
                    }
                }

                ConfigurationGroupFilter selected = null;
                // A previous group filter is found again by name. If that group is gone, or All
                // was selected, the All entry is used.
                if (!wasAll)
                    selected = GroupFilters.FirstOrDefault(f => !f.IsAll && f.Group == wasGroup);
                if (selected == null)
                    selected = GroupFilters[0];
                // For example, if the filter was "A" and the current configuration is now in "B",
                // the filter switches to "B". If no group filter matches, All is used.
                if (CurrentConfiguration != null && !selected.Match(CurrentConfiguration))
                {
                    // Восстановленная фильтрация могла скрыть текущую конфигурацию — выделение не теряем
                    selected = GroupFilters.FirstOrDefault(f => !f.IsAll && f.Match(CurrentConfiguration))
                               ?? GroupFilters[0];
                }

                // Assigned under the flag, so the setter neither refreshes nor reselects; the
                // single Refresh below covers both.
                SelectedGroupFilter = selected;
            }
            finally
            {
                _isRefreshingGroups = false;
            }

            // HasGroups depends on GroupFilters.Count, which the collection change itself does not
            // raise for this class.
            OnPropertyChanged(nameof(HasGroups));
            ConfigurationsView.Refresh();
        }

        /// <summary>
        /// Only one group can be in rename mode at a time, and its edit box starts with the current
        /// name.
        /// </summary>
        private void StartRenameGroup(ConfigurationGroup group) => SafeExecute.Execute(
            () =>
            {
                foreach (var other in Groups)
                {
                    other.IsEditing = false;
                }

                group.EditName = group.Name;
                group.IsEditing = true;
            });

        /// <summary>
        /// Renaming to an empty or unchanged name just leaves edit mode. Configurations simply take
        /// the new name, so renaming "A" to an existing "B" merges them into one group "B" with the
        /// combined count.
        /// </summary>
        private void ApplyRenameGroup(ConfigurationGroup group) => SafeExecute.Execute(
            () =>
            {
                group.IsEditing = false;
                var newName = group.EditName?.Trim();
                if (string.IsNullOrEmpty(newName) || newName == group.Name)
                    return;
                foreach (var configuration in Configurations.Where(c => c.Group == group.Name).ToList())
                {
                    configuration.Group = newName;
                }

                RebuildGroups();
                RefreshGroupFilters();
            });

        /// <summary>
        /// EditName keeps its text, but StartRenameGroup overwrites it on the next rename.
        /// </summary>
        private void CancelRenameGroup(ConfigurationGroup group) => group.IsEditing = false;

        /// <summary>
        /// Configurations in the group are kept and only lose their group. Groups and filters are
        /// then rebuilt.
        /// </summary>
        private void RemoveGroup(ConfigurationGroup group) => SafeExecute.Execute(
            () =>
            {
                foreach (var configuration in Configurations.Where(c => c.Group == group.Name).ToList())
                {
                    configuration.Group = null;
                }

                RebuildGroups();
                RefreshGroupFilters();
            });

        /// <summary>
        /// Selects a configuration and keeps it visible. If the active filter hides it, the filter
        /// silently switches to the configuration's own group filter, or to All, before the view is
        /// refreshed.
        /// </summary>
        private void SetCurrentConfiguration(Configuration configuration)
        {
            if (configuration != null && !MatchesGroupFilter(configuration))
            {
                // При добавлении/выборе конфигурация обязана остаться в видимом списке
                var filter = GroupFilters.FirstOrDefault(f => !f.IsAll && f.Match(configuration))
                             ?? GroupFilters.FirstOrDefault(f => f.IsAll);
                SetGroupFilterSilently(filter);
                ConfigurationsView.Refresh();
            }

            CurrentConfiguration = configuration;
        }

        /// <summary>
        /// Empties both group lists under _isRebuildingGroups, so a bound group selector cannot
        /// write an empty value back into the current configuration.
        /// </summary>
        private void ClearGroups()
        {
            _isRebuildingGroups = true;
            try
            {
                Groups.Clear();
                GroupNames.Clear();
            }
            finally
            {
                _isRebuildingGroups = false;
            }

            OnPropertyChanged(nameof(HasGroupsToEdit));
        }

        /// <summary>
        /// Rebuilds Groups and then reconciles GroupNames in place with removals, inserts and moves
        /// instead of Clear. For example, [B, C] against names [A, B] removes C to give [B], then
        /// inserts A at 0 to give [A, B], with B already at index 1.
        /// </summary>
        private void RebuildGroups()
        {
            RebuildGroupItems();
            var names = Groups.Select(g => g.Name).ToList();
            _isRebuildingGroups = true;
            try
            {
                // Walks backwards so that RemoveAt does not shift indexes that are still to be
                // visited.
                for (var i = GroupNames.Count - 1; i >= 0; i--)
                {
                    if (!names.Contains(GroupNames[i]))
                        GroupNames.RemoveAt(i);
                }

                for (var i = 0; i < names.Count; i++)
                {
                    var existed = GroupNames.IndexOf(names[i]);
                    if (existed < 0)
                        GroupNames.Insert(i, names[i]);
                    else if (existed != i)
                        GroupNames.Move(existed, i);
                }
            }
            finally
            {
                _isRebuildingGroups = false;
            }

            // Raised after the list settles, so the selector reads the current group against the
            // reconciled names.
            OnPropertyChanged(nameof(CurrentConfigurationGroup));
        }

        /// <summary>
        /// Builds one ConfigurationGroup per group name in ordinal order with its configuration
        /// count, wiring the rename and remove callbacks of this class.
        /// </summary>
        private void RebuildGroupItems()
        {
            var grouped = Configurations
                .Where(c => c.HasGroup)
                .GroupBy(c => c.Group)
                .OrderBy(g => g.Key, new OrdinalStringComparer());
            Groups.Clear();
            foreach (var g in grouped)
            {
                Groups.Add(new ConfigurationGroup(
                    g.Key,
                    g.Count(),
                    StartRenameGroup,
                    ApplyRenameGroup,
                    CancelRenameGroup,
                    RemoveGroup));
            }

            OnPropertyChanged(nameof(HasGroupsToEdit));
        }

        /// <summary>
        /// Returns the smallest positive Index not yet used. HashSet.Add returns false for a taken
        /// value. For example, indexes {1, 2, 4} give 3, and an empty list gives 1.
        /// </summary>
        private int GetIndexForNewConfiguration()
        {
            var ids = new HashSet<int>(Configurations.Select(c => c.Index));
            var result = 1;

            while (!ids.Add(result))
            {
                result++;
            }

            return result;
        }

        /// <summary>
        /// Only Add and Remove rewire the IsChecked handlers. The warning flag is raised for every
        /// change action.
        /// </summary>
        private void StrategiesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems.OfType<Strategy>())
                {
                    item.PropertyChanged += StrategyOnPropertyChanged;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems.OfType<Strategy>())
                {
                    item.PropertyChanged -= StrategyOnPropertyChanged;
                }
            }

            OnPropertyChanged(nameof(IsVisibleWarningAboutProcessingInDocument));
        }

        private void StrategyOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Strategy.IsChecked))
                OnPropertyChanged(nameof(IsVisibleWarningAboutProcessingInDocument));
        }

        /// <summary>
        /// Saves everything and closes the formula instruction window owned by the main window.
        /// </summary>
        public ICommand OnClosedCommand => new RelayCommand(() => SafeExecute.Execute(() =>
            {
                SaveAll();
                FormulaInstructionWindow.CloseMe(_mainWindow);
            }));

        /// <summary>
        /// When Interop.IsFullVersion is false and any configuration already exists, the msg17
        /// message is shown and nothing is added.
        /// </summary>
        public ICommand AddNewConfigurationCommand => new RelayCommand<MainWindow>(
            win => SafeExecute.Execute(() =>
            {
                if (!Interop.IsFullVersion && Configurations.Any())
                {
                    _ = DialogManager.ShowMessageAsync(win, Language.GetItem("msg17"));
                    return;
                }

                var conf = new Configuration
                {
                    Id = Guid.NewGuid(),
                    Index = GetIndexForNewConfiguration(),
                    // Новая конфигурация попадает в активную группу, чтобы не пропасть из видимого списка
                    Group = SelectedGroupFilter is { IsAll: false } ? SelectedGroupFilter.Group : null
                };
                // Order matters: the configuration is added and saved, the filters are rebuilt so
                // that a new group can appear, and the new configuration is selected and kept
                // visible.
                Configurations.Add(conf);
                SaveConfigurations();
                RefreshGroupFilters();
                SetCurrentConfiguration(conf);
            }));

        /// <summary>
        /// The clone gets a fresh Index and then goes through the same add, save, refresh and
        /// select steps as a new configuration.
        /// </summary>
        public ICommand CloneConfigurationCommand => new RelayCommand(() => SafeExecute.Execute(() =>
            {
                var clone = CurrentConfiguration.Clone();
                clone.Index = GetIndexForNewConfiguration();
                Configurations.Add(clone);
                SaveConfigurations();
                RefreshGroupFilters();
                SetCurrentConfiguration(clone);
            }));

        public ICommand ExportCurrentConfigurationCommand => new RelayCommand(
            () => SafeExecute.ExecuteAsync(
                async () =>
                {
                    // The short await returns control to the dispatcher before the modal save
                    // dialog opens.
                    Command.MainWindow.ShowProgressRing();
                    await Task.Delay(10);
                    var sfd = new SaveFileDialog
                    {
                        Filter = "Xml|*.xml",
                        OverwritePrompt = true, 
                        FileName = $"{string.Concat(CurrentConfiguration.DisplayName.Split(Path.GetInvalidFileNameChars()))}.xml"
                    };
                    var dialogResult = sfd.ShowDialog();
                    if (dialogResult == true)
                    {
                        new UserSettingsService(ModPlusConnector.Instance.Name).SetToFile(sfd.FileName, CurrentConfiguration);
                        FileSystemHelper.OpenExplorerAndSelectFile(sfd.FileName);
                    }
                }, 
                () =>
                {
                }, 
                () =>
                {
                    Command.MainWindow.HideProgressRing();
                }), _ => CurrentConfiguration != null && CurrentConfiguration.Strategies.Any());

        /// <summary>
        /// Imports one configuration from an XML file, with the same version limit as adding. A
        /// file without strategies is refused with msg46. A UserException is shown as an error
        /// dialog.
        /// </summary>
        public ICommand ImportConfigurationCommand => new RelayCommand<MainWindow>(
            win => SafeExecute.ExecuteAsync(
                async () =>
                {
                    try
                    {
                        if (!Interop.IsFullVersion && Configurations.Any())
                        {
                            await DialogManager.ShowMessageAsync(win, Language.GetItem("msg17"));
                            return;
                        }

                        var ofd = new OpenFileDialog { Multiselect = false, Filter = "Xml|*.xml" };
                        var dialogResult = ofd.ShowDialog();
                        if (dialogResult == true)
                        {
                            var configuration = new UserSettingsService(ModPlusConnector.Instance.Name)
                                .GetFromFile<Configuration>(ofd.FileName, nameof(Configuration));
                            if (configuration.Strategies == null || configuration.Strategies.Count <= 0)
                            {
                                await DialogManager.ShowMessageAsync(win, Language.GetItem("msg46"));
                                return;
                            }
                            
                            // Index is always reassigned. Id is replaced when it is empty or
                            // already used, so imported Ids stay unique in the list.
                            configuration.Index = GetIndexForNewConfiguration();
                            if (configuration.Id == Guid.Empty || Configurations.Any(c => c.Id == configuration.Id))
                                configuration.Id = Guid.NewGuid();
                            // Импортированная конфигурация без группы попадает в активную группу, иначе скроется из видимого списка
                            if (!configuration.HasGroup && SelectedGroupFilter is { IsAll: false })
                                configuration.Group = SelectedGroupFilter.Group;
                            // Duplicate names get a numeric suffix. For example, with "Cfg" and
                            // "Cfg_1" present, importing "Cfg" tries "Cfg_1" and then settles on
                            // "Cfg_2". An empty or null name is left unchanged.
                            var baseName = configuration.Name;
                            if (!string.IsNullOrEmpty(baseName))
                            {
                                var i = 1;
                                while (Configurations.Any(c => c.Name == configuration.Name))
                                {
                                    configuration.Name = $"{baseName}_{i}";
                                    i++;
                                }
                            }

                            // Migrate match keys of legacy exports
                            foreach (var importedStrategy in configuration.Strategies)
                            {
                                importedStrategy.MigrateLegacyMatchKeys();
                            }

                            Configurations.Add(configuration);
                            SaveConfigurations();
                            RefreshGroupFilters();
                            SetCurrentConfiguration(configuration);
                        }
                    }
                    catch (UserException exception)
                    {
                        await DialogManager.ShowMessageAsync(win, Language.GetCommonItem("error"), exception.Message);
                    }
                }));

        public ICommand SwitchIsOpenRemoveCurrentConfigurationPopup => new RelayCommand(() =>
            IsOpenRemoveCurrentConfigurationPopup = !IsOpenRemoveCurrentConfigurationPopup);

        /// <summary>
        /// After removal the previous item is selected. currentIndex is the removed position minus
        /// one, so removing index 3 selects the item that was at index 2, and removing index 0 or 1
        /// selects the first. If that item is hidden by the filter, the first visible one is used,
        /// or else the first overall.
        /// </summary>
        public ICommand RemoveCurrentConfigurationCommand => new RelayCommand(() => SafeExecute.Execute(() =>
            {
                IsOpenRemoveCurrentConfigurationPopup = false;
                var currentIndex = Configurations.IndexOf(CurrentConfiguration) - 1;
                Configurations.Remove(CurrentConfiguration);
                RefreshGroupFilters();
                if (Configurations.Any())
                {
                    var configuration = currentIndex <= 0
                        ? Configurations.First()
                        : Configurations[currentIndex];
                    if (!MatchesGroupFilter(configuration))
                        configuration = Configurations.FirstOrDefault(MatchesGroupFilter)
                                        ?? Configurations.First();
                    SetCurrentConfiguration(configuration);
                }
                else
                {
                    CurrentConfiguration = null;
                }
            }));

        public ICommand SwitchIsOpenConfigurationEditPopupCommand =>
            new RelayCommand(() => IsOpenConfigurationEditPopup = !IsOpenConfigurationEditPopup);

        /// <summary>
        /// Moves the current configuration out of its group. The command is enabled only when it
        /// has one.
        /// </summary>
        public ICommand ClearCurrentConfigurationGroupCommand => new RelayCommand(() => SafeExecute.Execute(() =>
            {
                if (CurrentConfiguration == null)
                    return;
                CurrentConfiguration.Group = null;
                RebuildGroups();
                RefreshGroupFilters();
            }), _ => CurrentConfiguration is { HasGroup: true });

        /// <summary>
        /// Fill and check share Process and differ only in the checkState flag. Both need at least
        /// one checked strategy.
        /// </summary>
        public ICommand ProcessCurrentConfigurationCommand => new RelayCommand<MainWindow>(
            win => SafeExecute.Execute(() => Process(win, false)),
            _ => CurrentConfiguration != null && CurrentConfiguration.Strategies.Any(r => r.IsChecked));

        public ICommand CheckCurrentConfigurationCommand => new RelayCommand<MainWindow>(
            win => SafeExecute.Execute(() => Process(win, true)),
            _ => CurrentConfiguration != null && CurrentConfiguration.Strategies.Any(r => r.IsChecked));

        /// <summary>
        /// Saves the configurations, hides the window and runs the body through
        /// RenbeRia.RenbeRiaEvent.Run. Links and categories are resolved first. Then, inside one
        /// transaction group, instances, types and materials are collected for the selection mode,
        /// relations are defined, and each checked strategy is processed, before the report window
        /// opens.
        /// </summary>
        private void Process(MainWindow win, bool checkState)
        {
            SaveConfigurations();
            win.Hide();
            RenbeRia.RenbeRiaEvent.Run(
                () =>
                {
                    // Created before the try block so that the catch blocks can restore the views.
                    ViewSwitcher viewSwitcher = new ViewSwitcher(CurrentConfiguration.SelectionMode);
                    try
                    {
                        SynchronizationService.AskAndSynchronize();

                        // Сброс кэшей, оставшихся с прошлого прогона
                        LossMethodsService.ClearCache();
                        InsulationService.ClearCache();
                        FileAvailabilityService.Reset();

                        var strategies = CurrentConfiguration.Strategies
                            .Where(r => r.IsChecked)
                            .ToList();

                        // Лог записывается всегда — в режиме проверки тоже
                        ProcessLog.Info(string.Format(
                            Language.GetItem("msg100"),
                            CurrentConfiguration.DisplayName,
                            CurrentConfiguration.Id,
                            (checkState ? ProcessingMode.Check : ProcessingMode.Fill).GetDisplayName(),
                            CurrentConfiguration.SelectionMode.GetDisplayName(),
                            strategies.Count));

                        var sw = Stopwatch.StartNew();
                        // The link-type dialog is offered only when at least one category has to
                        // be collected from linked files. Otherwise the filter stays null.
                        IList<BuiltInCategory> categoriesForCollectFromLinkedFiles = GetCategoriesForCollectFromLinks(strategies);
                        var elementIdsForFilterLinkInstances = categoriesForCollectFromLinkedFiles.Any() ? GetLinkTypesForFilterLinkInstances() : null;
                        Report report = new Report(CurrentConfiguration.DisplayName);

                        using (var progress = new WindowProcessingProgress())
                        {
                            // All transactions of the run are grouped here, and Assimilate at the
                            // end merges them into a single undo step.
                            using (var tg = new Autodesk.Revit.DB.TransactionGroup(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document, ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance)))
                            {
                                tg.Start();
                                var projectData = SelectionService.GetRevitProjectData();
                                var strategyTypes = strategies.Select(s => s.StrategyType).ToList();
                                // Outside Document mode, types are taken from the collected
                                // instances instead of from the whole model.
                                var needTypesForInstances = StrategyBehavior.NeedCollectTypes(strategyTypes)
                                                            && CurrentConfiguration.SelectionMode != SelectionMode.Document;
                                // Материалы собираются, только если они нужны методам
                                var materials = StrategyBehavior.NeedCollectMaterials(strategyTypes)
                                    ? SelectionService.GetMaterials()
                                    : null;
                                if (categoriesForCollectFromLinkedFiles.Count > 0)
                                    ProcessLog.Info(Language.GetItem("msg103"));
                                // Linked elements are collected once and added to the instances of
                                // every view pass.
                                var linkedElements = new InstanceCollection(SelectionService.GetElementsFromLinks(categoriesForCollectFromLinkedFiles, elementIdsForFilterLinkInstances));
                                switch (CurrentConfiguration.SelectionMode)
                                {
                                    // Instances are collected anew for each selected view, and
                                    // each view's strategies run with that view's instances.
                                    case SelectionMode.View:
                                    case SelectionMode.SelectedViews:
                                        viewSwitcher.SelectViews();
                                        progress.Begin();
                                        foreach (var view in viewSwitcher)
                                        {
                                            if (StrategyBehavior.NeedCollectInstances(strategyTypes) || needTypesForInstances)
                                            {
                                                var instances = SelectionService.GetInstances(CurrentConfiguration.SelectionMode);
                                                if (instances != null)
                                                {
                                                    instances.AddRange(linkedElements);
                                                    // In a 3D view, spatial elements are added to the
                                                    // instances as well.
                                                    if (RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView is View3D)
                                                        instances.AddRange(SelectionService.GetAllSpatialElements());
                                                    var swFind = Stopwatch.StartNew();
                                                    progress.SetPrimaryText(Language.GetItem("msg5"));
                                                    new InstanceRelationsService(strategies, CurrentConfiguration.SelectionMode, checkState).Define(instances, progress);
                                                    report.FindRelationsTime += swFind.Elapsed;
                                                }

                                                // Instances are passed to GetTypes only when
                                                // needTypesForInstances is set; otherwise null is
                                                // passed.
                                                var types = StrategyBehavior.NeedCollectTypes(strategyTypes)
                                                    ? SelectionService.GetTypes(
                                                        needTypesForInstances ? instances : null)
                                                    : null;
                                                ProcessStrategies(projectData, strategies, instances, types, materials, report, progress, checkState);
                                            }
                                        }

                                        viewSwitcher.Restore();
                                        break;
                                    // The whole document is processed in one pass, and types come
                                    // from the whole document.
                                    case SelectionMode.Document:
                                        progress.Begin();
                                        InstanceCollection instancesFromDocument = null;
                                        if (StrategyBehavior.NeedCollectInstances(strategyTypes))
                                        {
                                            instancesFromDocument = SelectionService.GetInstances(CurrentConfiguration.SelectionMode);
                                            if (instancesFromDocument != null)
                                            {
                                                instancesFromDocument.AddRange(linkedElements);
                                                var swFind = Stopwatch.StartNew();
                                                progress.SetPrimaryText(Language.GetItem("msg5"));
                                                new InstanceRelationsService(strategies, CurrentConfiguration.SelectionMode, checkState).Define(instancesFromDocument, progress);
                                                report.FindRelationsTime += swFind.Elapsed;
                                            }
                                        }

                                        var typesFromDocument = StrategyBehavior.NeedCollectTypes(strategyTypes)
                                            ? SelectionService.GetTypes()
                                            : null;
                                        ProcessStrategies(projectData, strategies, instancesFromDocument, typesFromDocument, materials, report, progress, checkState);
                                        break;
                                    // Instances are gathered before progress.Begin, so the pick
                                    // step comes before the progress display starts.
                                    case SelectionMode.Pick:
                                        if (StrategyBehavior.NeedCollectInstances(strategyTypes) || needTypesForInstances)
                                        {
                                            var instances = SelectionService.GetInstances(CurrentConfiguration.SelectionMode);
                                            progress.Begin();
                                            if (instances != null)
                                            {
                                                instances.AddRange(linkedElements);
                                                if (RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView is View3D)
                                                    instances.AddRange(SelectionService.GetAllSpatialElements());
                                                var swFind = Stopwatch.StartNew();
                                                progress.SetPrimaryText(Language.GetItem("msg5"));
                                                new InstanceRelationsService(strategies, CurrentConfiguration.SelectionMode, checkState).Define(instances, progress);
                                                report.FindRelationsTime += swFind.Elapsed;
                                            }

                                            var pickedTypes = StrategyBehavior.NeedCollectTypes(strategyTypes)
                                                ? SelectionService.GetTypes(
                                                    needTypesForInstances ? instances : null)
                                                : null;
                                            ProcessStrategies(projectData, strategies, instances, pickedTypes, materials, report, progress, checkState);
                                        }

                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException(nameof(CurrentConfiguration.SelectionMode));
                                }

                                // The msg9 step is reported only in fill mode.
                                if (!checkState)
                                {
                                    progress.SetPrimaryText(Language.GetItem("msg9"));
                                    ProcessLog.Info(Language.GetItem("msg9"));
                                }

                                tg.Assimilate();
                            }
                        }

                        report.Fixate();
                        ProcessLog.Info(string.Format(
                            Language.GetItem("msg101"),
                            CurrentConfiguration.DisplayName,
                            sw.Elapsed));
                        Command.ReportWindow = new ReportWindow(checkState)
                        {
                            DataContext = report
                        };
                        // Closing the report shows the main window again and clears the static
                        // reference.
                        Command.ReportWindow.Closed += (_, _) =>
                        {
                            RenbeRia.ModPlus.ShowModeless(win);
                            Command.ReportWindow = null;
                        };
                        RenbeRia.ModPlus.ShowModeless(Command.ReportWindow);
                    }
                    catch (UserException exception)
                    {
                        RenbeRia.ModPlus.ShowModeless(win);
                        if (exception.Message != "OperationCanceled")
                            _ = DialogManager.ShowMessageAsync(win, exception.Message);
                    }
                    catch (OperationCanceledException)
                    {
                        ProcessLog.Info(Language.GetItem("msg138"));
                        viewSwitcher.Restore();
                        RenbeRia.ModPlus.ShowModeless(win);
                    }
                    catch (Exception exception)
                    {
                        ProcessLog.Error(Language.GetItem("msg109"), exception);
                        viewSwitcher.Restore();
                        RenbeRia.ModPlus.ShowModeless(win);
                        throw;
                    }
                });
        }

        /// <summary>
        /// Runs the checked strategies in order with a new StrategyProcessingService each. It
        /// checks for cancellation before each one, runs the processing through
        /// InvokeInTransaction, flushes success results outside that transaction, and stops the
        /// strategy's report timer.
        /// </summary>
        private void ProcessStrategies(
            RevitProjectData revitProjectData,
            List<Strategy> strategies,
            InstanceCollection instances,
            TypeCollection types,
            MaterialCollection materials,
            Report report,
            IProcessingProgress progress,
            bool checkState)
        {
            // The primary progress counts strategies from 1 to the number of strategies.
            progress.SetPrimaryProgressMaximum(strategies.Count);
            var current = 1;
            foreach (var strategy in strategies)
            {
                progress.ThrowIfCancellationRequested();
                var strategyReport = report.GetStrategyReport(strategy);
                progress.SetPrimaryText(Language.GetItem("msg6") + " \"" + strategy.GetDisplayName() + "\"");
                progress.SetPrimaryProgressValue(current);
                var processingService = new StrategyProcessingService(strategy, strategyReport, revitProjectData, checkState);
                using (processingService)
                {
                    InvokeInTransaction(
                        () => processingService.Process(instances, types, materials, progress),
                        checkState);
                    processingService.FlushSuccessResults();
                }

                strategyReport.StopTimer();
                current++;
            }
        }

        /// <summary>
        /// Wraps the action in its own transaction only in fill mode when the current
        /// configuration's CommitAfter is ProcessStrategy. In check mode, or with any other
        /// CommitAfter value, it runs the action directly.
        /// </summary>
        private void InvokeInTransaction(Action action, bool checkState)
        {
            if (!checkState && Interop.CurrentConfiguration.CommitAfter == CommitAfter.ProcessStrategy)
            {
                using (var trans = new Transaction(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document, "Process Strategy"))
                {
                    trans.Start();
                    action.Invoke();
                    trans.Commit();
                }
            }
            else
            {
                action.Invoke();
            }
        }

        /// <summary>
        /// Returns an empty list in Document mode or when collecting from linked files is off.
        /// Otherwise it returns the distinct categories that SelectionService derives from each
        /// strategy's checked rules.
        /// </summary>
        private IList<BuiltInCategory> GetCategoriesForCollectFromLinks(IEnumerable<Strategy> strategies)
        {
            if (!IsEnabledCollectFromLinkedFiles || !CurrentConfiguration.CollectFromLinkedFiles)
                return new List<BuiltInCategory>();
            return strategies
                .SelectMany(s => SelectionService.GetCategoriesForCollectFromLinks(s, s.Rules.Where(r => r.IsChecked)))
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Returns null when the configuration does not restrict linked files. Otherwise it shows a
        /// modal choice pre-filled from the Ids saved in the document, writes the new choice back
        /// as comma-separated Ids, and returns it.
        /// </summary>
        private List<ElementId> GetLinkTypesForFilterLinkInstances()
        {
            try
            {
                if (IsEnabledCollectFromLinkedFiles
                    && CurrentConfiguration.CollectFromLinkedFiles
                    && CurrentConfiguration.SpecifyLinkedFiles)
                {
                    var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
                    var linkTypes = SelectionService.GetRevitLinkTypes().ToList();
                    var savedLinkTypeIds = SelectionService.LoadSavedLinkTypeIds(doc);
                    if (savedLinkTypeIds.Count > 0)
                    {
                        // Restore the previously saved selection
                        foreach (var linkType in linkTypes)
                        {
                            linkType.IsChecked = savedLinkTypeIds.Contains(linkType.Id);
                        }
                    }

                    var dc = new View.SelectLinkTypesContext(linkTypes);
                    var win = new SelectLinkTypesWindow
                    {
                        DataContext = dc
                    };
                    // Cancelling throws a UserException with the message "OperationCanceled",
                    // which the catch below rethrows to Process.
                    if (RenbeRia.ModPlus.ShowModal(win) != true)
                        throw new UserException("OperationCanceled");
                    // Only link types that are both checked and visible are kept.
                    var checkedLinkTypes = linkTypes
                        .Where(t => t.IsChecked && t.IsVisible)
                        .Select(t => t.Id)
                        .ToList();
                    new DataStorageService().Save(doc, string.Join(",", checkedLinkTypes));
                    return checkedLinkTypes;
                }

                return null;
            }
            catch (Exception e)
            {
                if (e is UserException)
                    throw;
                // Any other error is shown and null is returned, so processing continues without a
                // link filter.
                ExceptionBox.ShowInExceptionBox(e);
                return null;
            }
        }

        /// <summary>
        /// Opens the function name map dialog over an overlay. After it closes, Interop's map is
        /// reloaded from StorageFile. The third delegate removes the overlay.
        /// </summary>
        private void om(MainWindow win) => SafeExecute.Execute(
            () =>
            {
                win.ShowOverlay();
                var vm = new FunctionNamesMapContext(StorageFile);
                var dialog = new FunctionNamesMapWindow
                {
                    Owner = win,
					DataContext = vm
				};
                dialog.ShowDialog();
                Interop.FunctionNameMapEntries = StorageFile.Load<List<FunctionNameMapEntry>>(nameof(Interop.FunctionNameMapEntries));
            },
            () =>
            {
            },
            win.HideOverlay);

        public ICommand EditFunctionNamesMapCommand => new RelayCommand<MainWindow>(om);

        public ICommand EditFavoriteFields => new RelayCommand<MainWindow>(win => SafeExecute.Execute(
            () =>
            {
                win.ShowOverlay();
                var favoriteFieldsContext = new FavoriteFieldsContext();
                var dialog = new FavoriteFields { DataContext = favoriteFieldsContext, Owner = win };
                // The context gets a reference to its own window.
                favoriteFieldsContext.FavoriteFieldsWindow = dialog;
                dialog.ShowDialog();
            },
            () =>
            {
            },
            win.HideOverlay));

        /// <summary>
        /// Opens the formula instruction window for the main window; OnClosedCommand closes it.
        /// </summary>
        public ICommand ShowFormulaInstructionCommand => new RelayCommand(() =>
            SafeExecute.Execute(() => { FormulaInstructionWindow.ShowMe(_mainWindow); }));
    }
}
