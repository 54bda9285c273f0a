/*
 * View model for a Revit search-and-replace window, built on a configuration context whose current
 * SearchSettings holds the search/replace pairs and the names of the selected scopes. The
 * constructor finds every concrete SearchScope by reflection. Search runs each valid pair through
 * each selected scope, plus an optional empty-value pass, and fills SearchResults. Replace applies
 * items element by element inside one transaction group, collecting Revit failures into a report.
 * Side state is kept in step with the results: counter indices follow the checked items, replace
 * previews refresh after a debounce when a pair's replacement text changes, and the results are
 * marked stale once another document becomes active.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using ModPlusAPI;
using ModPlusAPI.Contexts;
using ModPlusAPI.Enums;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusStyle.Controls;
using mibeBex.SearchResultItems;
using mibeBex.SearchScopes;
using SearchAndReplaceCore;
using SearchAndReplaceCore.Counters;
using static RenbeRia.ModPlus;
using Clipboard = System.Windows.Clipboard;
using CommandManager = System.Windows.Input.CommandManager;
using IGrouping = System.Linq.IGrouping<Autodesk.Revit.DB.ElementId, mibeBex.SearchResultItem>;
using Transaction = Autodesk.Revit.DB.Transaction;

namespace mibeBex;

public class MainContext : ConfigurationsContext<SearchSettings>
{
    private readonly UIApplication _uiApplication;
    private string _nothingFoundMessage;
    private string _searchScopesFilter;
    /// <summary>
    /// Failing element ids keyed by failure description text. It is recreated at the start of each
    /// Replace and filled only by ApplicationOnFailuresProcessing while that replace runs.
    /// </summary>
    private Dictionary<string, List<ElementId>> _applyFailedIds;
    private bool _isVisibleParameterSettings;
    private bool _isVisibleParameterSelection;
    /// <summary>
    /// True while ApplyConfigurationState copies the stored selection onto the scopes. Without it,
    /// the first IsSelected change would save a partial selection over CheckedSearchScopes, and
    /// scopes later in the loop would then be deselected because their names were no longer in the
    /// list.
    /// </summary>
    private bool _isApplyingConfigurationState;
    /// <summary>
    /// Document that was active when the current results were searched; LatchSearchResultsStale
    /// compares the active document against it.
    /// </summary>
    private Document _searchDocument;
    private bool _isSearchResultsStale;
    private readonly ModPlusWindow _window;
    private readonly DispatcherTimer _replacePreviewDebounceTimer;
    /// <summary>
    /// Suppresses the per-item counter refresh while a command checks or unchecks every result, so
    /// the counters are recalculated once instead of once per item.
    /// </summary>
    private bool _isBulkCheckingResults;
    /// <summary>
    /// Pairs that currently have OnSearchPairPropertyChanged attached, kept so the handler is
    /// attached at most once per pair and can be detached later.
    /// </summary>
    private readonly HashSet<SearchReplacePair> _subscribedReplacePairs;
    /// <summary>
    /// Pairs whose ToReplace changed since the last debounce tick; only results found by these
    /// pairs get their preview rebuilt.
    /// </summary>
    private readonly HashSet<SearchReplacePair> _pendingInvalidationPairs;
    /// <summary>
    /// Result items carrying the IsChecked handler. It is needed because a Clear raises Reset
    /// without OldItems, so the items to detach from must be remembered here.
    /// </summary>
    private readonly HashSet<SearchResultItem> _subscribedResultItems;

    /// <summary>
    /// Контекст окна поиска и замены
    /// </summary>
    /// <param name="uiApplication">Приложение Revit</param>
    /// <param name="window">Окно</param>
    public MainContext(UIApplication uiApplication, ModPlusWindow window)
        : base(new ModPlusConnector(), window)
    {
        _uiApplication = uiApplication;
        _window = window;
        _subscribedReplacePairs = new HashSet<SearchReplacePair>();
        _pendingInvalidationPairs = new HashSet<SearchReplacePair>();
        _subscribedResultItems = new HashSet<SearchResultItem>();
        // Each ToReplace edit restarts this timer, so previews are rebuilt 500 ms after the last
        // edit rather than on every keystroke.
        _replacePreviewDebounceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        _replacePreviewDebounceTimer.Tick += OnReplacePreviewDebounceTimerTick;

        SearchResults = new ObservableCollection<SearchResultItem>();
        // Attached before any items are added, so every result added later gets its IsChecked
        // handler through OnSearchResultsCollectionChanged.
        SearchResults.CollectionChanged += OnSearchResultsCollectionChanged;

        // Every search scope of the plugin, in the order of their names
        SearchScopes = new ObservableCollection<SearchScope>(typeof(SearchScope).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(SearchScope)) && !t.IsAbstract)
            .Select(t => (SearchScope)Activator.CreateInstance(t))
            .OrderBy(s => s.DisplayName, new OrdinalStringComparer()));
        // The handler enforces the current-view/project exclusions, persists the selection and
        // refreshes panel visibility.
        foreach (var searchScope in SearchScopes)
            searchScope.PropertyChanged += SearchScopeOnPropertyChanged;
        SearchScopesView = System.Windows.Data.CollectionViewSource.GetDefaultView(SearchScopes);
        // Case-insensitive substring match on the trimmed filter; a null or whitespace filter
        // shows every scope. For example "text" matches any scope whose display name contains
        // "Text".
        SearchScopesView.Filter = o => string.IsNullOrWhiteSpace(SearchScopesFilter) ||
                                       ((SearchScope)o).DisplayName.IndexOf(SearchScopesFilter.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        // Sets the initial panel visibility from whatever IsSelected the scopes were created with.
        CheckIsVisibleParameterSettings();

        // Another configuration brings its own scopes and pairs
        OnConfigurationChanged += (_, _) =>
        {
            // The scope selection and pairs are applied before SearchSettings is raised, so
            // bindings read the new configuration already prepared.
            ApplyConfigurationState();
            OnPropertyChanged(nameof(SearchSettings));
        };

        // These three events feed stale-result detection and are detached in OnClosed.
        _uiApplication.ViewActivated += UiApplicationOnViewActivated;
        _uiApplication.Application.DocumentOpened += ApplicationOnDocumentOpened;
        _uiApplication.Application.DocumentClosed += ApplicationOnDocumentClosed;
    }

    public override void OnLoaded()
    {
    }

    public override void PrepareConfiguration(SearchSettings configuration)
    {
    }

    public override void OnConfigurationsLoaded()
    {
        // Если ни одна конфигурация не загрузилась, то созндаем конфигурацию.
        // Это нужно в случае, если мы обновляем плагин, например, с 1.4 до 1.5
        if (Configurations.Count == 0)
        {
            // Any failure while reading the old settings file is swallowed, leaving no
            // configuration; ApplyConfigurationState still runs and then clears everything.
            try
            {
                var searchSettings = StorageFile.Load<SearchSettings>("SearchSettings");
                if (searchSettings != null)
                {
                    searchSettings.Name =
                        Language.GetCommonItem("configuration") + " 1";
                    Configurations.Add(searchSettings);
                    Configuration = searchSettings;
                    SaveConfigurations();
                }
            }
            catch
            {
                // ignore
            }
        }

        // Runs whether or not a configuration was migrated, so the scopes and pairs match the
        // current configuration.
        ApplyConfigurationState();
    }

    private void ApplyConfigurationState()
    {
        // Old results belong to the previous configuration's pairs, so the timer, pair
        // subscriptions and results are dropped before anything else; with a null configuration
        // the window is left in this cleared state.
        _replacePreviewDebounceTimer.Stop();
        UnsubscribeFromReplacePairs();
        SearchResults.Clear();
        ResetSearchResultsState();

        if (Configuration == null) return;

        _isApplyingConfigurationState = true;
        try
        {
            foreach (var searchScope in SearchScopes)
            {
                // A null CheckedSearchScopes leaves every scope deselected.
                searchScope.IsSelected = Configuration.CheckedSearchScopes?.Contains(searchScope.Name) ?? false;
            }
        }
        finally
        {
            _isApplyingConfigurationState = false;
        }

        if (Configuration.SearchReplacePairs == null)
        {
            Configuration.SearchReplacePairs = new ObservableCollection<SearchReplacePair>();
        }

        if (Configuration.SearchReplacePairs.Count == 0)
        {
            // Guarantees at least one pair row; RemoveSearchReplacePairCommand never removes the
            // last one because it is enabled only above one pair.
            Configuration.SearchReplacePairs.Add(new SearchReplacePair());
        }

        Configuration.UpdateCounterPlaceholders();
    }

    public override void OnConfigurationsSaving()
    {
        // Copies the live scope selection into the configuration just before it is written.
        SaveCheckedSearchScopes(Configuration);
    }

    public override void OnClosed()
    {
        // Stopping the timer first prevents a tick from touching results after the window closes;
        // the Revit events are detached through RevitEvent.Run like the other Revit-side work
        // here.
        _replacePreviewDebounceTimer.Stop();
        UnsubscribeFromReplacePairs();
        RevitEvent.Run(UnsubscribeFromRevitEvents);
    }

    private void UnsubscribeFromRevitEvents()
    {
        _uiApplication.ViewActivated -= UiApplicationOnViewActivated;
        _uiApplication.Application.DocumentOpened -= ApplicationOnDocumentOpened;
        _uiApplication.Application.DocumentClosed -= ApplicationOnDocumentClosed;
    }

    private void SaveCheckedSearchScopes(SearchSettings configuration)
    {
        // A null configuration is skipped; otherwise the stored list is replaced with the names of
        // the selected scopes.
        if (configuration != null)
        {
            configuration.CheckedSearchScopes = SearchScopes
                .Where(s => s.IsSelected)
                .Select(s => s.Name)
                .ToList();
        }
    }

    public ObservableCollection<SearchScope> SearchScopes { get; }

    public ICollectionView SearchScopesView { get; }

    public string SearchScopesFilter
    {
        get => _searchScopesFilter;
        set
        {
            if (_searchScopesFilter == value) return;
            _searchScopesFilter = value;
            OnPropertyChanged();
            // Refresh re-runs the filter predicate set in the constructor against the new text.
            SearchScopesView.Refresh();
        }
    }

    public SearchSettings SearchSettings => Configuration;

    public bool HasConfigurations => Configurations.Count > 0;

    public bool IsVisibleParameterSettings
    {
        get => _isVisibleParameterSettings;
        set
        {
            if (_isVisibleParameterSettings == value) return;
            _isVisibleParameterSettings = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(ParameterSettingsHeader));
        }
    }

    public bool IsVisibleParameterSelection
    {
        get => _isVisibleParameterSelection;
        set
        {
            if (_isVisibleParameterSelection == value) return;
            _isVisibleParameterSelection = value;
            OnPropertyChanged();
        }
    }

    public string ParameterSettingsHeader
    {
        get
        {
            var selectedSearchScopes = SearchScopes
                .Where(s => s.IsSelected)
                .ToList();
            // True whenever ElementSystemName is among the selected scopes; the count below
            // decides between its own header (it alone is selected) and the common one. Any other
            // selection, including none, gets the h11 item.
            var selectedElementSystemNameOnly = selectedSearchScopes.Any(s => s is ElementSystemName);
            if (selectedElementSystemNameOnly)
            {
                return selectedSearchScopes.Count == 1
                    ? Language.GetItem("elementSystemNameSettings")
                    : Language.GetItem("searchSettingsCommon");
            }

            return Language.GetItem("h11");
        }
    }

    public string NothingFoundMessage
    {
        get => _nothingFoundMessage;
        set
        {
            if (_nothingFoundMessage == value) return;
            _nothingFoundMessage = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<SearchResultItem> SearchResults { get; }

    public bool IsSearchResultsStale
    {
        get => _isSearchResultsStale;
        private set
        {
            if (_isSearchResultsStale == value) return;
            _isSearchResultsStale = value;
            OnPropertyChanged();
            // Re-queries CanExecute so ReplaceAllCommand and the other commands react at once when
            // results go stale or fresh.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public ICommand SearchAllCommand
    {
        // A new command object is built on every read of the property.
        get => new RelayCommand(
            () =>
            {
                SafeExecute.Execute((() =>
                {
                    _replacePreviewDebounceTimer.Stop();
                    _pendingInvalidationPairs.Clear();
                    // Detaching from pairs before Clear keeps no handler pointing at pairs of the
                    // old results.
                    UnsubscribeFromReplacePairs();
                    SearchResults.Clear();
                    // Records the active document before searching, so stale detection compares
                    // against the document the results come from.
                    PrepareSearchResultsState();
                    // Search is a lazy iterator; the scope searches actually run while the sorted
                    // sequence is enumerated in the loop below.
                    var searchResults = Search();
                    var sortedSearchResults = searchResults
                        .OrderBy(resultItem => resultItem.DisplayName, new OrdinalStringComparer());
                    foreach (var resultItem in sortedSearchResults)
                    {
                        SearchResults.Add(resultItem);
                    }

                    RefreshCounterIndices();
                    // Must follow filling SearchResults, because the pairs to watch are taken from
                    // the results themselves.
                    SubscribeToReplacePairs();

                    if (!SearchResults.Any())
                    {
                        NothingFoundMessage = Language.GetItem("notFoundMessage");
                    }
                }));
            },
            _ => SearchScopes.Any(scope => scope.IsSelected) && HasValidSearchPairs() &&
                 !(SearchSettings?.HasDuplicates ?? false) &&
                 !(SearchSettings?.HasInvalidCounterPlaceholder ?? false));
    }

    public ICommand SearchAndReplaceAllCommand
    {
        // Searches and replaces in one step without listing results; SearchResults stays empty, so
        // stale detection never applies to this run.
        get => new RelayCommand<MainWindow>(
            win =>
            {
                RevitEvent.Run((() =>
                {
                    SafeExecute.Execute((() =>
                    {
                        _replacePreviewDebounceTimer.Stop();
                        _pendingInvalidationPairs.Clear();
                        UnsubscribeFromReplacePairs();
                        SearchResults.Clear();
                        PrepareSearchResultsState();
                        var resultService = new ResultService();
                        // The whole search is materialized before Replace opens any transaction.
                        var searchResults = Search().ToList();
                        Replace(searchResults, resultService);
                        resultService.Show(win);
                    }));
                }));
            },
            _ => SearchScopes.Any(s => s.IsSelected) && HasValidSearchPairs() &&
                 !(SearchSettings?.HasDuplicates ?? false) &&
                 !(SearchSettings?.HasInvalidCounterPlaceholder ?? false));
    }

    public ICommand ReplaceAllCommand
    {
        get => new RelayCommand<MainWindow>(
            win =>
            {
                RevitEvent.Run((() =>
                {
                    SafeExecute.Execute((() =>
                    {
                        var resultService = new ResultService();
                        // Only checked results are replaced; items that Replace reports as
                        // successful are removed, while failed ones stay in the list for another
                        // attempt.
                        foreach (var toRemove in Replace(SearchResults.Where(r => r.IsChecked), resultService))
                        {
                            SearchResults.Remove(toRemove);
                        }

                        resultService.Show(win);
                    }));
                }));
            },
            _ => SearchResults.Any(r => r.IsChecked) &&
                 !(SearchSettings?.HasDuplicates ?? false) &&
                 !(SearchSettings?.HasInvalidCounterPlaceholder ?? false) &&
                 !IsSearchResultsStale);
    }

    public ICommand CheckAllResultsCommand
    {
        get => new RelayCommand(
            () =>
            {
                // The finally block clears the flag even if a setter throws, so later single
                // clicks still refresh counters.
                _isBulkCheckingResults = true;
                try
                {
                    foreach (var searchResultItem in SearchResults)
                    {
                        searchResultItem.IsChecked = true;
                    }
                }
                finally
                {
                    _isBulkCheckingResults = false;
                }

                // One recalculation after the loop replaces the per-item ones the flag suppressed.
                RefreshCounterIndices();
            },
            _ => SearchResults.Any());
    }

    public ICommand CheckAllSearchScopeCommand
    {
        get => new RelayCommand(
            () =>
            {
                // Each assignment fires SearchScopeOnPropertyChanged; for a current-view/project
                // pair, selecting the later one in the list deselects the earlier, so only the
                // later of each pair ends up selected.
                foreach (var searchScope in SearchScopes)
                {
                    searchScope.IsSelected = true;
                }
            },
            _ => SearchScopes.Any());
    }

    public ICommand UncheckAllResultsCommand
    {
        get => new RelayCommand(
            () =>
            {
                _isBulkCheckingResults = true;
                try
                {
                    foreach (var searchResultItem in SearchResults)
                    {
                        searchResultItem.IsChecked = false;
                    }
                }
                finally
                {
                    _isBulkCheckingResults = false;
                }

                RefreshCounterIndices();
            },
            _ => SearchResults.Any());
    }

    public ICommand UncheckAllSearchScopeCommand
    {
        get => new RelayCommand(
            () =>
            {
                // Each deselection also passes through SearchScopeOnPropertyChanged and is
                // persisted unless a configuration is being applied.
                foreach (var searchScope in SearchScopes)
                {
                    searchScope.IsSelected = false;
                }
            },
            _ => SearchScopes.Any());
    }

    public ICommand ClearResultsCommand
    {
        get => new RelayCommand(
            () =>
            {
                _replacePreviewDebounceTimer.Stop();
                UnsubscribeFromReplacePairs();
                SearchResults.Clear();
                // Forgets the searched document and clears the stale flag, so the empty list is
                // never treated as stale.
                ResetSearchResultsState();
            },
            _ => SearchResults.Any());
    }

    public ICommand ShowElementCommand
    {
        get => new RelayCommand<SearchResultItem>(item =>
        {
            SafeExecute.Execute(() =>
            {
                // Stale items are skipped because their element ids belong to a document that is
                // no longer active; with no active document nothing happens either.
                if (!item.CanShowElement || IsSearchResultsStale)
                    return;
                var uiDoc = _uiApplication.ActiveUIDocument;
                if (uiDoc == null)
                    return;
                uiDoc.ShowElements(item.ElementId);
            });
        });
    }

    public ICommand CopyIdToClipboardCommand
    {
        get => new RelayCommand<SearchResultItem>(item =>
        {
            SafeExecute.Execute(() =>
            {
                try
                {
                    Clipboard.SetText(item.ClipboardText);
                    _window.ShowNotification(Language.GetItem("copied"), NotificationPosition.TopLeft);
                }
                catch (ExternalException exception) when (exception.HResult == -2147221040) // Буфер обмена занят другим процессом
                {
                    // The notification stays up for 2000 ms and the exception is handled here; any
                    // other exception goes on to SafeExecute.
                    _window.ShowNotification(Language.GetItem("copyError"), 2000,
                        NotificationPosition.TopLeft);
                }
            });
        });
    }

    public ICommand AddSearchReplacePairCommand
    {
        get => new RelayCommand(
            () =>
            {
                SafeExecute.Execute(() =>
                {
                    SearchSettings.AddSearchReplacePair();
                    // The pair count changed, so CanExecute of add and remove must be re-queried.
                    CommandManager.InvalidateRequerySuggested();
                });
            },
            _ => SearchSettings?.SearchReplacePairs?.Count < 50);
    }

    public ICommand RemoveSearchReplacePairCommand
    {
        get => new RelayCommand<SearchReplacePair>(
            pair =>
            {
                SafeExecute.Execute(() =>
                {
                    SearchSettings.RemoveSearchReplacePair(pair);
                    CommandManager.InvalidateRequerySuggested();
                });
            },
            _ => SearchSettings?.SearchReplacePairs?.Count > 1);
    }

    private bool HasValidSearchPairs()
    {
        // A search can run without any valid pair when empty-value search is enabled.
        return SearchSettings != null &&
               (SearchSettings.ValidSearchReplacePairs.Any() || SearchSettings.SearchEmptyValues);
    }

    private IEnumerable<SearchResultItem> Search()
    {
        // Runs on the first enumeration step, not when Search is called.
        NothingFoundMessage = string.Empty;

        // First pass: every valid pair against every selected scope, each with its own settings
        // copy; 2 valid pairs and 3 selected scopes give 6 scope searches.
        foreach (var pair in SearchSettings.ValidSearchReplacePairs)
        {
            var tempSettings = CreateTempSearchSettings(pair);
            foreach (var searchScope in SearchScopes.Where(s => s.IsSelected))
            {
                foreach (var searchResultItem in searchScope.Search(_uiApplication, tempSettings))
                {
                    // The pair is stored so Replace and the preview use the replacement text of
                    // the pair that found this item.
                    searchResultItem.OriginalSearchPair = pair;
                    searchResultItem.SetSearchContext(tempSettings);
                    yield return searchResultItem;
                }
            }
        }

        if (SearchSettings.SearchEmptyValues)
        {
            // Second pass looks for empty values; ToFind is empty and the replacement text is
            // borrowed from a source pair.
            var sourcePair = ResolveEmptySourcePair();
            var tempSettings = CreateTempSearchSettings(new SearchReplacePair(string.Empty, sourcePair?.ToReplace ?? string.Empty));
            tempSettings.SearchEmptyValues = true;

            // Only scopes accepted by SupportsEmptyValueSearch take part in the empty-value pass.
            foreach (var searchScope in SearchScopes.Where(s => s.IsSelected && SupportsEmptyValueSearch(s)))
            {
                foreach (var searchResultItem in searchScope.Search(_uiApplication, tempSettings))
                {
                    // May be null when no pair exists; Replace then uses an empty replacement.
                    searchResultItem.OriginalSearchPair = sourcePair;
                    searchResultItem.SetSearchContext(tempSettings);
                    yield return searchResultItem;
                }
            }
        }
    }

    private SearchReplacePair ResolveEmptySourcePair()
    {
        // Preference order: first valid pair, then the first pair with replacement text, then the
        // first pair, otherwise null.
        if (SearchSettings.ValidSearchReplacePairs.Any())
        {
            return SearchSettings.ValidSearchReplacePairs.First();
        }

        return SearchSettings.SearchReplacePairs?.FirstOrDefault(p => !string.IsNullOrEmpty(p.ToReplace))
               ?? SearchSettings.SearchReplacePairs?.FirstOrDefault();
    }

    private SearchSettings CreateTempSearchSettings(SearchReplacePair pair)
    {
        // A fresh settings object per pair, so a scope sees a single search value; options not
        // copied here, such as SearchEmptyValues, keep their defaults unless set afterwards.
        var tempSettings = new SearchSettings
        {
            CurrentSearchValue = pair.ToFind,
            CaseSensitive = SearchSettings.CaseSensitive,
            WholeWord = SearchSettings.WholeWord,
            UseRegex = SearchSettings.UseRegex,
            SearchInSelectedElements = SearchSettings.SearchInSelectedElements,
            ParameterIdentifier = SearchSettings.ParameterIdentifier,
            ElementApplyFilter = SearchSettings.ElementApplyFilter,
            ComparisonMode = SearchSettings.ComparisonMode
        };

        return tempSettings;
    }

    private List<SearchResultItem> Replace(
        IEnumerable<SearchResultItem> searchResults,
        ResultService resultService)
    {
        // Items reported as successful; a set so each item is returned once.
        var providedResultItemForReport = new HashSet<SearchResultItem>();
        Dictionary<string, List<SearchResultItem>> replaceResults = new();
        _applyFailedIds = new Dictionary<string, List<ElementId>>();

        var replaceSearchResults = searchResults.ToList();
        // Indices are computed over exactly the items being replaced, which for
        // SearchAndReplaceAll means every found item, not only checked ones.
        AssignCounterIndices(replaceSearchResults);

        try
        {
            Document document = _uiApplication.ActiveUIDocument.Document;
            // All per-item transactions are merged by Assimilate into one entry named after the
            // plugin.
            using (TransactionGroup transactionGroup = new(document, Language.GetPluginLocalName(new ModPlusConnector())))
            {
                transactionGroup.Start();
                // Attached only for the life of the group and detached before Assimilate, or in
                // the outer catch if something throws.
                _uiApplication.Application.FailuresProcessing += ApplicationOnFailuresProcessing;

                // Matches from the same element are handled together, one element after another.
                var groupedSearchResultItems = replaceSearchResults.GroupBy(searchResultItem => searchResultItem.ElementId).ToList();
                foreach (IGrouping grouping in groupedSearchResultItems)
                {
                    var orderedSearchResultItems = grouping
                        .OrderByDescending(searchResultItem => searchResultItem is TextNoteSearchResultItem textNoteSearchResultItem ? textNoteSearchResultItem.MatchStartIndex : 0)
                        .ToList();

                    foreach (var searchResultItem in orderedSearchResultItems)
                    {
                        // One transaction per item; it is committed even after a caught exception,
                        // and Revit failures raised on commit reach
                        // ApplicationOnFailuresProcessing.
                        using (Transaction t = new(document, "Replace"))
                        {
                            t.Start();
                            try
                            {
                                var replaceValue = searchResultItem.OriginalSearchPair?.ToReplace ?? string.Empty;
                                // The configuration's settings are passed here, not the temporary
                                // search copy.
                                searchResultItem.Replace(replaceValue, SearchSettings);
                                // Successes are grouped by scope display name for the report.
                                if (replaceResults.TryGetValue(searchResultItem.SearchScopeDisplayName, out var results))
                                {
                                    results.Add(searchResultItem);
                                }
                                else
                                {
                                    replaceResults.Add(
                                        searchResultItem.SearchScopeDisplayName,
                                        new List<SearchResultItem> { searchResultItem });
                                }
                            }
                            catch (Exception ex) when (ex.Message.Contains("The element is the build-in"))
                            {
                                resultService.Add(Language.GetItem("systemElementError") ?? "",
                                    searchResultItem.DisplayName, ResultItemType.Error);
                            }
                            catch (Exception exception)
                            {
                                resultService.Add(Language.GetItem("msg1") + ": " + exception.Message,
                                    searchResultItem.DisplayName, ResultItemType.Error);
                            }

                            t.Commit();
                        }

                        // For items that set NeedUpdateBrowser, a sheet is created and deleted
                        // again in a separate transaction, leaving no sheet behind.
                        if (searchResultItem.NeedUpdateBrowser)
                        {
                            using (Transaction t = new(document, "UpdateBrowser"))
                            {
                                t.Start();
                                var viewSheet = ViewSheet.Create(document, ElementId.InvalidElementId);
                                document.Delete(viewSheet.Id);
                                t.Commit();
                            }
                        }
                    }
                }

                _uiApplication.Application.FailuresProcessing -= ApplicationOnFailuresProcessing;
                transactionGroup.Assimilate();
            }

            // Ошибки при применении
            foreach (var replaceFailed in _applyFailedIds)
            {
                // Each failing element id removes every item of that element from all scopes'
                // success lists and adds one error line; an element with two matches and one
                // failure loses both matches and yields one line.
                foreach (var toRemove in replaceFailed.Value)
                {
                    foreach (var pair in replaceResults)
                    {
                        for (var i = pair.Value.Count - 1; i >= 0; i--)
                        {
                            if (pair.Value[i].ElementId == toRemove)
                                pair.Value.RemoveAt(i);
                        }
                    }

                    resultService.Add(Language.GetItem("msg1") + ": " + replaceFailed.Key, 
                        toRemove.ToString(), ResultItemType.Error);
                }
            }

            // Результат
            foreach (var result in replaceResults)
            {
                // Scopes left empty by the failure removal are not reported.
                if (result.Value.Count == 0)
                    continue;

                foreach (var resultItem in result.Value)
                {
                    // The count is taken after failures were removed, and every remaining item
                    // gets a line with that same header.
                    resultService.Add(
                        $"{result.Key} - {Language.GetItem("msg2")}: {result.Value.Count}", 
                        resultItem.ReportIdentifier,
                        ResultItemType.Success);

                    providedResultItemForReport.Add(resultItem);
                }
            }

            return providedResultItemForReport.ToList();
        }
        catch
        {
            // Detaches the failure handler on any exception before rethrowing to the caller's
            // SafeExecute.
            _uiApplication.Application.FailuresProcessing -= ApplicationOnFailuresProcessing;
            throw;
        }
    }

    /// <summary>
    /// Records failures without changing them: warnings are skipped, and every other failure adds
    /// each failing element id under its description text.
    /// </summary>
    private void ApplicationOnFailuresProcessing(object sender, FailuresProcessingEventArgs e)
    {
        FailuresAccessor failuresAccessor = e.GetFailuresAccessor();
        if (failuresAccessor == null)
            return;

        foreach (FailureMessageAccessor failure in failuresAccessor.GetFailureMessages())
        {
            if (failure.GetSeverity() == FailureSeverity.Warning)
                continue;

            foreach (var id in failure.GetFailingElementIds())
            {
                var text = failure.GetDescriptionText();
                if (_applyFailedIds.TryGetValue(text, out var ids))
                {
                    ids.Add(id);
                }
                else
                {
                    _applyFailedIds.Add(text, new List<ElementId> { id });
                }
            }
        }
    }

    private void PrepareSearchResultsState()
    {
        // A null active document leaves nothing to compare against, so the results will not be
        // marked stale.
        _searchDocument = _uiApplication.ActiveUIDocument?.Document;
        IsSearchResultsStale = false;
    }

    private void ResetSearchResultsState()
    {
        _searchDocument = null;
        IsSearchResultsStale = false;
    }

    private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
    {
        LatchSearchResultsStale(e.Document);
    }

    private void ApplicationOnDocumentOpened(object sender, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs e)
    {
        // The active document is read from the UI application rather than from the event
        // arguments.
        LatchSearchResultsStale(_uiApplication.ActiveUIDocument?.Document);
    }

    private void ApplicationOnDocumentClosed(object sender, Autodesk.Revit.DB.Events.DocumentClosedEventArgs e)
    {
        LatchSearchResultsStale(_uiApplication.ActiveUIDocument?.Document);
    }

    /// <summary>
    /// Latches one way: once stale, the flag stays set until a new search or a reset, even if the
    /// original document becomes active again. For example, a search in A, then activating B, marks
    /// the results stale, and returning to A keeps them stale.
    /// </summary>
    private void LatchSearchResultsStale(Document activeDocument)
    {
        // Nothing to mark when no search document is recorded or the list is empty.
        if (_isSearchResultsStale || _searchDocument == null || SearchResults.Count == 0)
            return;

        if (!IsSameDocument(activeDocument, _searchDocument))
            IsSearchResultsStale = true;
    }

    private static bool IsSameDocument(Document left, Document right)
    {
        // A null side counts as different, so having no active document marks results stale.
        if (left == null || right == null)
            return false;
        if (ReferenceEquals(left, right))
            return true;

        // A document object that is no longer valid never compares equal.
        return left.IsValidObject && right.IsValidObject && left.Equals(right);
    }

    private void SearchScopeOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Each current-view scope excludes its project counterpart and vice versa; deselecting the
        // counterpart re-enters this handler with IsSelected false, which matches no branch and
        // stops the chain.
        if (e.PropertyName == nameof(SearchScope.IsSelected))
        {
            if (sender is TextInCurrentView { IsSelected: true })
                SearchScopes.First(s => s is TextInProject).IsSelected = false;
            else if (sender is TextInProject { IsSelected: true })
                SearchScopes.First(s => s is TextInCurrentView).IsSelected = false;
            else if (sender is ModelTextInCurrentView { IsSelected: true })
                SearchScopes.First(s => s is ModelTextInProject).IsSelected = false;
            else if (sender is ModelTextInProject { IsSelected: true })
                SearchScopes.First(s => s is ModelTextInCurrentView).IsSelected = false;
            else if (sender is GenericAnnotationInCurrentView { IsSelected: true })
                SearchScopes.First(s => s is GenericAnnotationInProject).IsSelected = false;
            else if (sender is GenericAnnotationInProject { IsSelected: true })
                SearchScopes.First(s => s is GenericAnnotationInCurrentView).IsSelected = false;
            else if (sender is DimensionTextInCurrentView { IsSelected: true })
                SearchScopes.First(s => s is DimensionTextInProject).IsSelected = false;
            else if (sender is DimensionTextInProject { IsSelected: true })
                SearchScopes.First(s => s is DimensionTextInCurrentView).IsSelected = false;

            // Skipped while a configuration is being applied; see _isApplyingConfigurationState.
            if (!_isApplyingConfigurationState)
                SaveCheckedSearchScopes(Configuration);

            CheckIsVisibleParameterSettings();
            OnPropertyChanged(nameof(ParameterSettingsHeader));
        }
    }

    private void OnReplacePreviewDebounceTimerTick(object sender, EventArgs e)
    {
        // One-shot: the timer is stopped on each tick and restarted only by a new ToReplace edit.
        _replacePreviewDebounceTimer.Stop();
        foreach (var searchResultItem in SearchResults)
        {
            if (searchResultItem.OriginalSearchPair != null &&
                _pendingInvalidationPairs.Contains(searchResultItem.OriginalSearchPair))
            {
                searchResultItem.InvalidateReplacePreview();
            }
        }

        _pendingInvalidationPairs.Clear();
    }

    private void SubscribeToReplacePairs()
    {
        _pendingInvalidationPairs.Clear();

        // Pairs referenced by the current results, nulls from the empty-value pass excluded.
        var distinctReplacePairs = new HashSet<SearchReplacePair>(SearchResults
            .Select(resultItem => resultItem.OriginalSearchPair)
            .Where(replacePair => replacePair != null)
            .Distinct());

        // Diff against the previous set: detach from pairs no longer referenced, attach only to
        // new ones, so no pair gets the handler twice.
        foreach (var subscribedReplacePair in _subscribedReplacePairs)
        {
            if (!distinctReplacePairs.Contains(subscribedReplacePair))
            {
                subscribedReplacePair.PropertyChanged -= OnSearchPairPropertyChanged;
            }
        }

        foreach (var replacePair in distinctReplacePairs)
        {
            if (!_subscribedReplacePairs.Contains(replacePair))
                replacePair.PropertyChanged += OnSearchPairPropertyChanged;
        }

        _subscribedReplacePairs.Clear();
        _subscribedReplacePairs.UnionWith(distinctReplacePairs);
    }

    private void UnsubscribeFromReplacePairs()
    {
        foreach (var replacePair in _subscribedReplacePairs)
        {
            replacePair.PropertyChanged -= OnSearchPairPropertyChanged;
        }

        // Handlers are detached from every tracked pair before the set is emptied, so none is left
        // attached.
        _subscribedReplacePairs.Clear();
    }

    private void OnSearchPairPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only replacement text edits schedule a preview rebuild; other pair properties are
        // ignored.
        if (e.PropertyName == nameof(SearchReplacePair.ToReplace) &&
            sender is SearchReplacePair replacePair)
        {
            _pendingInvalidationPairs.Add(replacePair);
            // Stop then Start restarts the 500 ms wait from the latest edit.
            _replacePreviewDebounceTimer.Stop();
            _replacePreviewDebounceTimer.Start();
        }
    }

    private void OnSearchResultsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Reset is raised by Clear and carries no OldItems, so the tracked set supplies the items
        // to detach from.
        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            foreach (var searchResultItem in _subscribedResultItems)
                searchResultItem.PropertyChanged -= OnSearchResultItemPropertyChanged;
            _subscribedResultItems.Clear();
            return;
        }

        // Removals and additions, including a Replace action that carries both, keep the handlers
        // and the tracked set in step.
        if (e.OldItems != null)
        {
            foreach (SearchResultItem searchResultItem in e.OldItems)
            {
                searchResultItem.PropertyChanged -= OnSearchResultItemPropertyChanged;
                _subscribedResultItems.Remove(searchResultItem);
            }
        }

        if (e.NewItems != null)
        {
            foreach (SearchResultItem searchResultItem in e.NewItems)
            {
                searchResultItem.PropertyChanged += OnSearchResultItemPropertyChanged;
                _subscribedResultItems.Add(searchResultItem);
            }
        }
    }

    private void OnSearchResultItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // A single checkbox change renumbers counters at once; bulk changes do it after their
        // loop.
        if (e.PropertyName == nameof(SearchResultItem.IsChecked) && !_isBulkCheckingResults)
            RefreshCounterIndices();
    }

    private void RefreshCounterIndices()
    {
        // Numbering covers checked items only; the pair, counter key and display name selectors go
        // to CounterIndexAssigner.Assign.
        var checkedItems = SearchResults.Where(r => r.IsChecked).ToList();
        var indices = CounterIndexAssigner.Assign(
            checkedItems,
            r => r.OriginalSearchPair,
            r => r.CounterKey,
            r => r.DisplayName);

        foreach (var item in SearchResults)
        {
            // Items missing from the result, such as unchecked ones, get index 0.
            var newIndex = indices.TryGetValue(item, out var idx) ? idx : 0;
            // Only items whose index changed rebuild their preview.
            if (item.CounterIndex == newIndex)
                continue;

            item.CounterIndex = newIndex;
            item.InvalidateReplacePreview();
        }
    }

    private static void AssignCounterIndices(IEnumerable<SearchResultItem> searchResultItems)
    {
        var list = searchResultItems.ToList();
        var indices = CounterIndexAssigner.Assign(
            list,
            r => r.OriginalSearchPair,
            r => r.CounterKey,
            r => r.DisplayName);

        foreach (var item in list)
        {
            // Unlike RefreshCounterIndices, items missing from the result keep their existing
            // index.
            if (indices.TryGetValue(item, out var idx))
                item.CounterIndex = idx;
        }
    }

    private void CheckIsVisibleParameterSettings()
    {
        // The settings panel appears when any selected scope's type carries
        // RequiresParameterSettingsAttribute.
        IsVisibleParameterSettings = SearchScopes.Where(s => s.GetType().IsDefined(typeof(RequiresParameterSettingsAttribute)))
            .Any(s => s.IsSelected);
        var selectedScopes = SearchScopes.Where(s => s.IsSelected).ToList();
        var selectedElementSystemNameOnly = selectedScopes.Count == 1 &&
                                           selectedScopes.Any(s => s is ElementSystemName);
        // Parameter selection is shown only with the settings panel and hidden when
        // ElementSystemName is the only selected scope.
        IsVisibleParameterSelection = IsVisibleParameterSettings && !selectedElementSystemNameOnly;
    }

    private static bool SupportsEmptyValueSearch(SearchScope scope)
    {
        var scopeType = scope.GetType();
        // Here inherit is false, so only the attribute declared on the scope's own class counts;
        // the two generic annotation scopes are accepted without it.
        return scopeType.IsDefined(typeof(RequiresParameterSettingsAttribute), false)
               || scopeType == typeof(GenericAnnotationInProject)
               || scopeType == typeof(GenericAnnotationInCurrentView);
    }
}
