/*
 * Drives the palette view model: it reads the source data off the UI thread, fills the
 * configuration list, and shows the strategies, checked rules and filter summary of the selected
 * strategy, with commands that run a strategy or a single rule. Reload is the entry point, called
 * at construction, on every timer tick, when the main window closes and when a view is activated
 * while the palette shows an unsupported document. Apply clears all content, then SetConfiguration
 * and SetStrategyItem cascade: choosing a configuration rebuilds the strategy list and picks a
 * strategy, which refreshes the problem text, rules and summary. Only user choices are persisted
 * through CurrentConfigurationStore.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using RenbeRia.Enums;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using belviRex.Enums;
using belviRex.Models;
using belviRex.Services;

namespace belviRex.View;

internal class PaletteContext : ObservableObject
{
    /// <summary>
    /// The palette re-reads the source at this interval until StopAutoReload stops the timer.
    /// </summary>
    private static readonly TimeSpan ReloadInterval = TimeSpan.FromMinutes(5);

    private readonly UserConfigFileUtils _userConfigFileUtils;

    private readonly DispatcherTimer _timer;

    private Configuration _configuration;

    private StrategyListItem _selectedStrategyItem;

    private bool _isReloading;

    // Конфигурации, которые уже подготовлены.
    private readonly HashSet<Configuration> _preparedConfigurations = new HashSet<Configuration>();

    public PaletteContext()
    {
        _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
        Configurations = new ObservableCollection<Configuration>();
        Strategies = new ObservableCollection<StrategyListItem>();
        Rules = new ObservableCollection<Rule>();
        StrategySummaryItems = new ObservableCollection<StrategySummaryItem>();

        _timer = new DispatcherTimer { Interval = ReloadInterval };
        // The DispatcherTimer raises Tick on the dispatcher that created it, so Reload runs on the
        // UI thread just as it does for the other callers.
        _timer.Tick += (_, _) => Reload();
        _timer.Start();

        // The first load happens immediately instead of waiting for the first interval.
        Reload();
    }

    /// <summary>Режим запуска выбранный в палитре</summary>
    public ProcessingMode RunMode
    {
        // Read from the user config on every access, so a missing stored value falls back to Fill
        // each time.
        get => _userConfigFileUtils.GetValue(ProcessingMode.Fill);
        set
        {
            _userConfigFileUtils.SetValue(value);
            OnPropertyChanged();
        }
    }

    /// <summary>Выбираемые вручную объекты выбранные в палитре</summary>
    public SelectionMode ProcessSelectionMode
    {
        get => _userConfigFileUtils.GetValue(SelectionMode.View);
        set
        {
            _userConfigFileUtils.SetValue(value);
            OnPropertyChanged();
        }
    }

    public ObservableCollection<StrategyListItem> Strategies { get; }

    public ObservableCollection<Rule> Rules { get; }

    public StrategyListItem SelectedStrategyItem
    {
        get => _selectedStrategyItem;
        // A selection coming from the binding counts as a user choice and is therefore saved.
        set => SetStrategyItem(value, isUserChoice: true);
    }

    public Strategy SelectedStrategy => SelectedStrategyItem?.Strategy;

    private string _selectedStrategyProblem;

    /// <summary>Причина, по которой выбранную стратегию нельзя запустить</summary>
    public string SelectedStrategyProblem
    {
        get => _selectedStrategyProblem;
        private set
        {
            // Equal values return early, which avoids raising notifications for this property and
            // its derived flag.
            if (_selectedStrategyProblem == value)
                return;

            _selectedStrategyProblem = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasSelectedStrategyProblem));
        }
    }

    public bool HasSelectedStrategyProblem => !string.IsNullOrEmpty(SelectedStrategyProblem);

    private string _strategySummary;

    /// <summary>Краткое описание исходного файла и фильтров стратегии</summary>
    public string StrategySummary
    {
        get => _strategySummary;
        private set
        {
            if (_strategySummary == value)
                return;

            _strategySummary = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasStrategySummary));
        }
    }

    public ObservableCollection<StrategySummaryItem> StrategySummaryItems { get; }

    public bool HasStrategySummary => !string.IsNullOrEmpty(StrategySummary);

    public ObservableCollection<Configuration> Configurations { get; }

    public bool HasConfigurations => Configurations.Any();

    public Configuration SelectedConfiguration
    {
        get => _configuration;
        // A configuration picked in the view is a user choice, so the strategy selected with it
        // gets saved.
        set => SetConfiguration(value, isUserChoice: true);
    }

    private PaletteState _state;

    /// <summary>Состояние палитры</summary>
    public PaletteState State
    {
        get => _state;
        internal set
        {
            // The three derived properties depend only on State, so they are raised here together
            // with it.
            if (_state == value)
                return;

            _state = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsContentVisible));
            OnPropertyChanged(nameof(IsMainWindowOpened));
            OnPropertyChanged(nameof(StateMessage));
        }
    }

    /// <summary>Содержимое палитры доступно</summary>
    public bool IsContentVisible => State == PaletteState.Ready;

    /// <summary>Открыто основное окно плагина</summary>
    public bool IsMainWindowOpened => State == PaletteState.MainWindowOpened;

    /// <summary>Сообщение для состояния палитры</summary>
    public string StateMessage
    {
        get
        {
            // States without a message, such as Ready, map to an empty string.
            return State switch
            {
                PaletteState.MainWindowOpened => Language.GetItem("t211"),
                PaletteState.SourceNotSelected => Language.GetItem("t212"),
                PaletteState.SourceChanged => Language.GetItem("t213"),
                PaletteState.SourceUnavailable => Language.GetItem("t214"),
                PaletteState.NoConfiguration => Language.GetItem("t215"),
                PaletteState.NoStrategies => Language.GetItem("t216"),
                PaletteState.FamilyDocument => Language.GetItem("t228"),
                PaletteState.NoDocument => Language.GetItem("t229"),
                _ => string.Empty
            };
        }
    }

    /// <summary>Команда открытия основного окна</summary>
    public ICommand ShowMainWindowCommand => new RelayCommand(() => { SafeExecute.Execute(() => RenbeRia.RenbeRiaEvent.Run(Command.ShowMainWindow)); });

    /// <summary>Команда запуска выбранной стратегии</summary>
    public ICommand RunStrategyCommand => new RelayCommand<Strategy>(
        strategy => Run(strategy),
        _ => State == PaletteState.Ready && !HasSelectedStrategyProblem && SelectedStrategy != null && SelectedStrategy.Rules.Any());

    /// <summary>Команда запуска варианта сопоставления</summary>
    public ICommand RunRuleCommand => new RelayCommand<Rule>(
        rule => Run(SelectedStrategy, rule),
        _ => State == PaletteState.Ready && !HasSelectedStrategyProblem && SelectedStrategy != null);

    /// <summary>
    /// Only the periodic reload stops; direct calls to Reload still work.
    /// </summary>
    public void StopAutoReload() => _timer.Stop();

    public void OnMainWindowOpened()
    {
        // Palette content is dropped while the main window is open; OnMainWindowClosed reloads it.
        ClearContent();
        State = PaletteState.MainWindowOpened;
    }

    public void OnMainWindowClosed() => Reload();

    public void OnViewActivated()
    {
        // While the main window is open, the palette keeps its MainWindowOpened state.
        if (Command.MainWindow != null)
            return;

        var unsupportedState = GetUnsupportedDocumentState();
        if (unsupportedState.HasValue)
        {
            // If this unsupported state is already shown, there is nothing to clear again.
            if (State == unsupportedState.Value)
                return;

            ClearContent();
            State = unsupportedState.Value;
            return;
        }

        // The palette leaves an unsupported state only through a full reload, so a Ready palette
        // is not re-read on every view activation.
        if (State is PaletteState.NoDocument or PaletteState.FamilyDocument)
            Reload();
    }

    internal void Reload()
    {
        if (Command.MainWindow != null)
        {
            App.Logger.LogInfo("Reload: открыто окно плагина, чтение не выполняется", nameof(Reload));
            State = PaletteState.MainWindowOpened;
            return;
        }

        var unsupportedState = GetUnsupportedDocumentState();
        if (unsupportedState.HasValue)
        {
            var documentState = unsupportedState.Value;
            App.Logger.LogInfo($"Reload: документ не подходит - {documentState}", nameof(Reload));
            ClearContent();
            State = documentState;
            return;
        }

        // Only one background read runs at a time. The flag is set before Task.Run and cleared in
        // the finally block on the dispatcher, so an exception in Apply still releases it.
        if (_isReloading)
        {
            App.Logger.LogInfo("Reload: предыдущее чтение еще не завершено", nameof(Reload));
            return;
        }

        _isReloading = true;
        // Captured on the calling UI thread, because the continuation runs on a pool thread and
        // must marshal back to this dispatcher.
        var dispatcher = Dispatcher.CurrentDispatcher;
        // Only the file name is read on the UI thread; constructing the reader and calling Load
        // happen in the background.
        var sourceFileName = PaletteSourceReader.ReadSourceFileName();

        // Чтение Excel не должно блокировать UI Revit.
        Task.Run(() =>
            {
                var source = new PaletteSourceReader(sourceFileName);
                var data = source.Load();
                // The reader state travels with the data so Apply can tell why the data may be
                // null.
                return (source.State, data);
            })
            .ContinueWith(task =>
            {
                dispatcher.Invoke(() =>
                {
                    try
                    {
                        // A faulted task is handled first, because reading task.Result would
                        // rethrow its exception.
                        if (task.IsFaulted)
                        {
                            if (task.Exception != null)
                                App.Logger.Log(task.Exception);
                            else
                                App.Logger.LogError("Reload: чтение источника не удалось", nameof(Reload));

                            ClearContent();
                            State = PaletteState.SourceUnavailable;
                            return;
                        }

                        Apply(task.Result.State, task.Result.data);
                    }
                    finally
                    {
                        _isReloading = false;
                    }
                });
            });
    }

    private void Apply(PaletteSourceState sourceState, PaletteSourceReader.PaletteSourceData data)
    {
        // The main window may have opened during the background read, so the loaded result is
        // discarded.
        if (Command.MainWindow != null)
        {
            App.Logger.LogInfo("Apply: окно плагина открылось, пока читались данные", nameof(Apply));
            State = PaletteState.MainWindowOpened;
            return;
        }

        // Every apply starts from empty lists, so data from an earlier read never mixes with the
        // new data.
        ClearContent();

        if (data == null)
        {
            // Only NotSelected and Changed get their own palette states; any other reader state is
            // shown as SourceUnavailable.
            State = sourceState switch
            {
                PaletteSourceState.NotSelected => PaletteState.SourceNotSelected,
                PaletteSourceState.Changed => PaletteState.SourceChanged,
                _ => PaletteState.SourceUnavailable
            };
            App.Logger.LogWarning($"Apply: данные не прочитаны. Состояние источника {sourceState}, состояние палитры {State}", nameof(Apply));
            return;
        }

        // Configurations are sorted by display name with an ordinal comparer; a null list counts
        // as empty and leads to NoConfiguration.
        var configurations = data.Configurations?.OrderBy(c => c.DisplayName, new OrdinalStringComparer()) ??
                             System.Linq.Enumerable.Empty<Configuration>();
        foreach (var configuration in configurations)
        {
            Configurations.Add(configuration);
        }

        OnPropertyChanged(nameof(HasConfigurations));

        if (!Configurations.Any())
        {
            State = PaletteState.NoConfiguration;
            return;
        }

        // The shared settings object is created once and later updated in place through SetFrom,
        // not replaced.
        if (Interop.CommonSettings == null)
            Interop.CommonSettings = new CommonSettings();
        Interop.CommonSettings.SetFrom(data.CommonSettings);
        Interop.FunctionNameMapEntries = data.FunctionNameMapEntries;

        // If no saved configuration is found, the first one is chosen and the saved strategy is
        // not looked up, so the first strategy is selected.
        var savedConfiguration = CurrentConfigurationStore.Find(Configurations);
        SetConfiguration(savedConfiguration ?? Configurations.First(), isUserChoice: false, restoreStrategy: savedConfiguration != null);
    }

    private void SetConfiguration(Configuration configuration, bool isUserChoice, bool restoreStrategy = false)
    {
        // A null or already selected instance is ignored. Because ClearContent nulls the field,
        // the call from Apply always goes ahead.
        if (configuration == null || ReferenceEquals(configuration, _configuration))
            return;

        // The strategy is cleared first so its rules, problem text and summary reset before the
        // lists are emptied.
        SetStrategyItem(null, isUserChoice: false);
        Strategies.Clear();
        Rules.Clear();

        // Подготовка выполняется один раз для конфигурации и не повторяется даже при возврате к ней.
        if (_preparedConfigurations.Add(configuration))
            ConfigurationPrepareService.Prepare(configuration, null);

        // Set before the strategy list is filled, so later steps that read _configuration see the
        // new one.
        _configuration = configuration;
        OnPropertyChanged(nameof(SelectedConfiguration));

        // Items are numbered from 1 in configuration order; the third strategy gets number 3.
        for (var i = 0; i < configuration.Strategies.Count; i++)
        {
            Strategies.Add(new StrategyListItem(configuration.Strategies[i], i + 1));
        }

        State = Strategies.Any() ? PaletteState.Ready : PaletteState.NoStrategies;
        App.Logger.LogInfo($"SetConfiguration: конфигурация '{configuration.DisplayName}' " +
                           $"{(isUserChoice ? "выбрана пользователем" : "восстановлена")}, " +
                           $"стратегий {Strategies.Count}, состояние {State}", nameof(SetConfiguration));

        // The saved strategy is matched by reference. If it is not found, or restoring is off, the
        // first item is selected, or null when the list is empty.
        var savedStrategy = restoreStrategy ? CurrentConfigurationStore.FindStrategy(configuration) : null;
        SetStrategyItem(
            Strategies.FirstOrDefault(item => ReferenceEquals(item.Strategy, savedStrategy)) ?? Strategies.FirstOrDefault(),
            isUserChoice: false);

        // SelectedStrategy here is the strategy just chosen automatically, so the configuration
        // and its strategy are saved as a pair.
        if (isUserChoice)
            CurrentConfigurationStore.Save(configuration, SelectedStrategy);
    }

    private void SetStrategyItem(StrategyListItem item, bool isUserChoice)
    {
        if (ReferenceEquals(_selectedStrategyItem, item))
            return;

        _selectedStrategyItem = item;
        OnPropertyChanged(nameof(SelectedStrategyItem));
        OnPropertyChanged(nameof(SelectedStrategy));
        // These three steps all read SelectedStrategy, which already returns the new item because
        // the field was updated above.
        RefreshSelectedStrategyProblem();
        RebuildRules();
        RebuildStrategySummary();

        // Only user choices are saved, and only while a configuration exists, since the store
        // saves a configuration together with a strategy.
        if (isUserChoice && item != null && _configuration != null)
            CurrentConfigurationStore.Save(_configuration, item.Strategy);
    }

    /// <summary>
    /// Null means the active document is supported; any exception while reaching it is treated as
    /// having no document.
    /// </summary>
    private static PaletteState? GetUnsupportedDocumentState()
    {
        try
        {
            var document = RenbeRia.ModPlus.UiApplication?.ActiveUIDocument?.Document;
            if (document == null)
                return PaletteState.NoDocument;

            return document.IsFamilyDocument ? PaletteState.FamilyDocument : null;
        }
        catch (Exception)
        {
            return PaletteState.NoDocument;
        }
    }

    private void ClearContent()
    {
        SetStrategyItem(null, isUserChoice: false);
        Strategies.Clear();
        Rules.Clear();
        // The field is reset directly because SetConfiguration ignores null.
        _configuration = null;
        OnPropertyChanged(nameof(SelectedConfiguration));
        Configurations.Clear();
        _preparedConfigurations.Clear();
        OnPropertyChanged(nameof(HasConfigurations));
    }

    private void RefreshSelectedStrategyProblem()
    {
        var strategy = SelectedStrategyItem?.Strategy;
        if (strategy == null)
        {
            SelectedStrategyProblem = null;
            return;
        }

        // The problem is recomputed on every selection, so a file that changed since the last
        // selection is checked again.
        strategy.RefreshDataSourceFileProblem();
        SelectedStrategyProblem = strategy.DataSourceFileProblem;
    }

    /// <summary>
    /// Walks every listed strategy and every shown rule, calling RefreshBackground on each.
    /// </summary>
    public void RefreshBackgrounds()
    {
        foreach (var item in Strategies)
            item.Strategy.RefreshBackground();

        foreach (var rule in Rules)
            rule.RefreshBackground();
    }

    private void RebuildRules()
    {
        // Only checked rules of the selected strategy are listed, which is also the set the rule
        // run command offers.
        Rules.Clear();
        if (SelectedStrategy == null)
            return;

        foreach (var rule in SelectedStrategy.Rules.Where(rule => rule.IsChecked))
        {
            Rules.Add(rule);
        }
    }

    private void RebuildStrategySummary()
    {
        StrategySummaryItems.Clear();
        if (SelectedStrategy == null)
        {
            StrategySummary = null;
            return;
        }

        var strategy = SelectedStrategy;
        var definition = strategy.Definition;
        var shortParts = new List<string>();

        // The source row appears only when a file name is set. The chosen sheet is appended after
        // " - ", giving for example "book.xlsx - Sheet1".
        if (strategy.DataSourceFile != null && !string.IsNullOrWhiteSpace(strategy.DataSourceFile.FileName))
        {
            shortParts.Add(Language.GetItem("t223"));
            StrategySummaryItems.Add(new StrategySummaryItem(
                Language.GetItem("t97"),
                string.IsNullOrWhiteSpace(strategy.SelectedDataSourceSheet)
                    ? strategy.DataSourceFile.FileName
                    : $"{strategy.DataSourceFile.FileName} - {strategy.SelectedDataSourceSheet}"));
        }

        var preFiltersHeader = Language.GetItem("t144");
        var filtersHeader = Language.GetItem("t98");

        // Source filters are summarized only when the definition shows the source filter column;
        // target filters are always considered.
        if (definition.IsVisibleSourceElementFilterColumn)
        {
            AddFilter(
                strategy.SourceElementPreFilter,
                definition.SourceElementApplyFilterControlScope,
                "t224",
                $"{preFiltersHeader}: {definition.SourceElementFilterHeader}",
                shortParts);
        }

        AddFilter(
            strategy.TargetElementPreFilter,
            definition.TargetElementApplyFilterControlScope,
            "t225",
            $"{preFiltersHeader}: {definition.TargetElementFilterHeader}",
            shortParts);

        if (definition.IsVisibleSourceElementFilterColumn)
        {
            AddFilter(
                strategy.SourceElementFilter,
                definition.SourceElementApplyFilterControlScope,
                "t226",
                $"{filtersHeader}: {definition.SourceElementFilterHeader}",
                shortParts);
        }

        AddFilter(
            strategy.TargetElementFilter,
            definition.TargetElementApplyFilterControlScope,
            "t227",
            $"{filtersHeader}: {definition.TargetElementFilterHeader}",
            shortParts);

        // Short names are joined with ", ", so two entries give "A, B". No entries give null,
        // which makes HasStrategySummary false.
        StrategySummary = shortParts.Any() ? string.Join(", ", shortParts) : null;
    }

    private void AddFilter(
        ElementApplyFilter filter,
        ElementApplyFilterControlScope scope,
        string shortNameKey,
        string header,
        List<string> shortParts)
    {
        if (filter == null)
            return;

        // The is-pattern binds tighter than &&, so categories are shown only when the scope allows
        // them and the filter has at least one category.
        var showCategories = scope is ElementApplyFilterControlScope.Both or ElementApplyFilterControlScope.Category &&
                             filter.Categories.Count > 0;
        var showParameters =
            scope is ElementApplyFilterControlScope.Both or ElementApplyFilterControlScope.Parameter &&
            filter.EqualityParameters.Count > 0;
        // A filter with nothing to show adds neither a short name nor a detail row.
        if (!showCategories && !showParameters)
            return;

        shortParts.Add(Language.GetItem(shortNameKey));
        var rows = new List<string>();
        if (showCategories)
            rows.Add($"{Language.GetCommonItem("categories")}: {filter.CategoriesString}");
        // The AND/OR connector row appears only between a categories row and a parameters row.
        if (showCategories && showParameters)
            rows.Add(filter.AndOr.GetDisplayString().ToUpper());
        if (showParameters)
            rows.Add($"{Language.GetCommonItem("parameters")}: {filter.EqualityParametersString}");

        StrategySummaryItems.Add(new StrategySummaryItem(header, string.Join(Environment.NewLine, rows)));
    }

    private void Run(Strategy strategy, Rule rule = null)
    {
        // Runs are skipped when no configuration is selected, because the run service needs one.
        if (_configuration == null || strategy == null)
            return;

        SafeExecute.Execute(() =>
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);
            // The run works on a clone so changing IsChecked does not alter the palette's own
            // strategy; the loop assumes the clone keeps the same rule order and count.
            var cloned = strategy.Clone();
            for (var i = 0; i < cloned.Rules.Count; i++)
            {
                // With no rule given, the checks are copied as they are; with a rule, only that
                // rule is checked. For rules A, B, C and rule B, the checks become false, true,
                // false.
                cloned.Rules[i].IsChecked = rule == null ? strategy.Rules[i].IsChecked : ReferenceEquals(strategy.Rules[i], rule);
            }

            var strategies = new List<Strategy> { cloned };
            // Choosing the Check run mode passes true as the third argument; the selection mode is
            // read at the moment of the run.
            RenbeRia.RenbeRiaEvent.Run(() => new PaletteRunService(
                _configuration,
                ProcessSelectionMode,
                RunMode == ProcessingMode.Check).Run(strategies));
        });
    }
}
