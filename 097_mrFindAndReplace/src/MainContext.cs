/*
 * Serves as the view model of a Renga find-and-replace window: it searches model object values for
 * each configured find/replace pair, lists the hits, and rewrites them inside one undoable Renga
 * operation. Search runs every valid pair through a scope covering all model objects and tags each
 * hit with its pair. While results are listed, checking one unchecks others on the same target
 * whose found ranges overlap it. Replace assigns counter indices, applies each item, re-matches
 * other items on the same target against the new text, and reports grouped counts through a
 * ResultService. Handlers follow each Configuration swap so collection events and the
 * attribute-name list stay tied to the current settings object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Renga;
using ModPlus.Controls;
using ModPlus.Services;
using ModPlusAPI;
using ModPlusAPI.Contexts;
using ModPlusAPI.Enums;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using mrFindAndReplace.SearchResultItems;
using mrFindAndReplace.SearchScopes;
using SearchAndReplaceCore;
using SearchAndReplaceCore.Counters;
using SearchAndReplaceCore.ReplacementStrategies;

namespace mrFindAndReplace
{
    /// <summary>
    /// Represents the view model.
    /// </summary>
    public class MainContext : ConfigurationsContext<SearchSettings>
    {
        private string _nothingFoundMessage;
        /// <summary>
        /// Reentrancy guard. ValidateSearchResults sets IsChecked on other items, which raises
        /// their OnCheckedChanged and calls back into it. The flag makes those nested calls return
        /// at once instead of cascading.
        /// </summary>
        private bool _isCheckingSearchResults;
        private readonly Renga.Application _application;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainContext"/> class.
        /// </summary>
        /// <param name="connector">Описание плагина</param>
        /// <param name="parentWindow">Окно плагина</param>
        public MainContext(ModPlusConnector connector, MainWindow parentWindow)
            : base(connector, parentWindow)
        {
            // This single application object is used for every model access: searching, the undo
            // operation, the active view and the selection.
            _application = new ApplicationClass();
            SearchResults = new ObservableCollection<SearchResultItem>();
            // Hooked in the constructor so that every later assignment of Configuration runs the
            // subscription logic, including the first load.
            PropertyChanged += SubscribeChangedConfiguration;
            OnConfigurationChanging += UnsubscribeChangingConfiguration;
            OnConfigurationPropertyChanged += OnConfigurationPropertyChangedHandler;

            // When the function is bought, neither message flag is set. Otherwise the trial flag
            // and day count are set while the test period runs, or the no-license flag once it has
            // ended.
            if (!Registration.IsFunctionBought(connector))
            {
                if (Registration.TestPeriodIsOn(connector, out var daysLeft))
                {
                    TrialPeriodDaysLeft = daysLeft;
                    IsVisibleTrialVersionMessage = true;
                }
                else
                {
                    IsVisibleNoLicenseMessage = true;
                }
            }
        }

        /// <summary>
        /// Возвращает результаты поиска
        /// </summary>
        public ObservableCollection<SearchResultItem> SearchResults { get; }

        /// <inheritdoc />
        public bool IsVisibleTrialVersionMessage { get; }

        /// <inheritdoc />
        public bool IsVisibleNoLicenseMessage { get; }

        /// <inheritdoc />
        public int TrialPeriodDaysLeft { get; }

        /// <summary>
        /// Возвращает или задает сообщение, которое выводится в случае, если совпадения не найдены
        /// </summary>
        public string NothingFoundMessage
        {
            get => _nothingFoundMessage;

            set
            {
                // Skipping equal values avoids raising PropertyChanged when nothing changed.
                if (_nothingFoundMessage == value) return;
                _nothingFoundMessage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each read of a command property builds a new RelayCommand. Its can-execute predicate is
        /// evaluated against the current SearchResults.
        /// </summary>
        public ICommand CheckAllResultsCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            foreach (var result in SearchResults)
            {
                result.IsChecked = true;
            }
        }), _ => SearchResults.Any());

        public ICommand UncheckAllResultsCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            foreach (var result in SearchResults)
            {
                result.IsChecked = false;
            }
        }), _ => SearchResults.Any());

        public ICommand ClearResultsCommand => new RelayCommand(() => SearchResults.Clear(), _ => SearchResults.Any());

        /// <summary>
        /// Rebuilds the list from scratch and orders hits by DisplayName with an ordinal comparer.
        /// </summary>
        public ICommand SearchAllCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            SearchResults.Clear();
            foreach (var result in Search().OrderBy(r => r.DisplayName, new OrdinalStringComparer()))
            {
                // Runs before the item is added, so it is compared only with items already in the
                // list, which are the ones earlier in the sort order. An overlapping later hit
                // therefore gets unchecked, not the earlier one.
                ValidateSearchResults(result);
                // Subscribing after the initial check means that any later check toggle by the
                // user re-runs the overlap rule for that item.
                result.OnCheckedChanged += ValidateSearchResults;
                SearchResults.Add(result);
            }

            // The message is set only when the search yields nothing. Search itself clears it at
            // the start of enumeration.
            if (!SearchResults.Any())
                NothingFoundMessage = Language.GetItem("notFoundMessage");
        }), e => Configuration != null &&
                 !Configuration.ModelFilter.IsEmpty() &&
                 HasValidSearchPairs() &&
                 !Configuration.HasDuplicates &&
                 !Configuration.HasInvalidCounterPlaceholder);

        /// <summary>
        /// Finds and replaces in one step, without showing results for selection. Every hit is
        /// passed to Replace, and SearchResults stays empty afterwards.
        /// </summary>
        public ICommand SearchAndReplaceAllCommand => new RelayCommand<MainWindow>(win => SafeExecute.Execute(() =>
        {
            SearchResults.Clear();
            ResultService resultService = new ResultService();
            // Materializing runs the lazy Search to completion before Replace opens the undo
            // operation.
            var searchResults = Search().ToList();
            Replace(searchResults, resultService);
            resultService.Show(win, null, "; ");
        }), e => Configuration != null &&
                 !Configuration.ModelFilter.IsEmpty() &&
                 HasValidSearchPairs() &&
                 !Configuration.HasDuplicates &&
                 !Configuration.HasInvalidCounterPlaceholder);

        /// <summary>
        /// Replaces only the checked items. Each successfully replaced item is then removed from
        /// the list together with every other item on the same target, because their stored values
        /// no longer describe the changed text.
        /// </summary>
        public ICommand ReplaceAllCommand => new RelayCommand<MainWindow>(win => SafeExecute.Execute(() =>
        {
            ResultService resultService = new ResultService();
            foreach (var searchResult in Replace(SearchResults.Where(r => r.IsChecked), resultService))
            {
                RemoveResultOfSameTarget(searchResult);
            }

            resultService.Show(win, null, "; ");
        }), _ => SearchResults.Any(r => r.IsChecked) &&
                 Configuration != null &&
                 !Configuration.HasDuplicates &&
                 !Configuration.HasInvalidCounterPlaceholder);

        public ICommand ShowElementCommand => new RelayCommand<SearchResultItem>(item => SafeExecute.Execute(() => ShowItemFromSearchResult(item)));

        /// <summary>
        /// The limit is 50 pairs. InvalidateRequerySuggested makes WPF re-evaluate can-execute so
        /// that the add and remove buttons update at once.
        /// </summary>
        public ICommand AddSearchReplacePairCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                Configuration.AddSearchReplacePair();
                CommandManager.InvalidateRequerySuggested();
            }),
            e => Configuration?.SearchReplacePairs?.Count < 50);

        /// <summary>
        /// At least one pair always remains, because removal is disabled at a count of 1.
        /// </summary>
        public ICommand RemoveSearchReplacePairCommand => new RelayCommand<SearchReplacePair>(
            pair => SafeExecute.Execute(() =>
            {
                Configuration.RemoveSearchReplacePair(pair);
                CommandManager.InvalidateRequerySuggested();
            }),
            e => Configuration?.SearchReplacePairs?.Count > 1);

        public override void OnLoaded()
        {
            // do nothing
        }

        public override void OnClosed()
        {
            // do nothing
        }

        public override void PrepareConfiguration(SearchSettings configuration)
        {
            // do nothing
        }

        /// <summary>
        /// After settings are loaded, the pairs are repaired and results belonging to the previous
        /// configuration are discarded.
        /// </summary>
        public override void OnConfigurationsLoaded()
        {
            if (Configuration != null)
            {
                Configuration.ValidateAndFixSearchPairs();
                SearchResults?.Clear();
            }
        }

        public override void OnConfigurationsSaving()
        {
            // do nothing
        }

        private bool HasValidSearchPairs()
        {
            return Configuration != null && Configuration.ValidSearchReplacePairs.Any();
        }

        /// <summary>
        /// This is a lazy iterator, so NothingFoundMessage is cleared on the first MoveNext, not
        /// when the method is called. Each pair gets cloned settings narrowed to its own find text
        /// and a fresh search scope.
        /// </summary>
        private IEnumerable<SearchResultItem> Search()
        {
            NothingFoundMessage = string.Empty;

            foreach (var pair in Configuration.ValidSearchReplacePairs)
            {
                var tempSettings = Configuration.Clone(pair.ToFind);
                var searchScope = new AllModelObjectsChangeableParts();
                foreach (var searchResultItem in searchScope.Search(_application, tempSettings))
                {
                    // Need to assign to uniquely find a search item after replacement.
                    searchResultItem.OriginalSearchPair = pair;
                    yield return searchResultItem;
                }
            }
        }

        /// <summary>
        /// Applies all replacements between Start and Apply of one undo operation. A failing item
        /// is caught and reported, so the rest are still applied. Returns only items that did not
        /// throw, without duplicates.
        /// </summary>
        private List<SearchResultItem> Replace(IEnumerable<SearchResultItem> searchResults, ResultService resultService)
        {
            var replaced = new HashSet<SearchResultItem>();
            var groupedByScope = new Dictionary<string, List<SearchResultItem>>();

            IProject project = _application.Project;
            IOperation o1 = project.CreateOperationWithUndo(project.Model.Id);
            List<SearchResultItem> searchResultsList = searchResults.ToList();

            // Indices are assigned from the complete list before any value changes.
            AssignCounterIndices(searchResultsList);

            o1.Start();
            for (var i = 0; i < searchResultsList.Count; i++)
            {
                var searchResultItem = searchResultsList[i];
                try
                {
                    // An item without a pair is replaced with an empty string.
                    var replacePartOfSearchPair = searchResultItem.OriginalSearchPair?.ToReplace ?? string.Empty;
                    var replacedValue = searchResultItem.Replace(replacePartOfSearchPair, Configuration);

                    // Items are grouped by scope display name only for the summary report.
                    if (groupedByScope.TryGetValue(searchResultItem.SearchScopeDisplayName, out var list))
                    {
                        list.Add(searchResultItem);
                    }
                    else
                    {
                        groupedByScope.Add(searchResultItem.SearchScopeDisplayName, new List<SearchResultItem>() { searchResultItem });
                    }

                    // After a value changes, other items on the same object are re-matched against
                    // the new text. Their SearchResultValue then reflects the current value when
                    // their turn comes in the loop.
                    RecalculateSearchScopesOfSameTarget(searchResultsList, searchResultItem, replacedValue);
                }
                catch (Exception exception)
                {
                    // A failed item is never added to a group, so it does not appear in the
                    // returned list.
                    resultService.Add($"{Language.GetItem("msg1")}: {exception.Message}", searchResultItem.DisplayName, ResultItemType.Error);
                }
            }

            o1.Apply();

            // Each item gets its own success line carrying its group's total. A scope with 3
            // replaced items yields three lines, each with count 3 and a different object id.
            foreach (var keyValuePair in groupedByScope)
            {
                if (keyValuePair.Value.Count == 0)
                    continue;

                foreach (var prop in keyValuePair.Value)
                {
                    resultService.Add($"{keyValuePair.Key} - {Language.GetItem("msg2")}: {keyValuePair.Value.Count}", prop.ObjectId.ToString(), ResultItemType.Success);
                    replaced.Add(prop);
                }
            }

            return replaced.ToList();
        }

        /// <summary>
        /// The assigner is keyed by pair, object id and display name. Items missing from the
        /// returned dictionary keep whatever CounterIndex they already had.
        /// </summary>
        private static void AssignCounterIndices(IEnumerable<SearchResultItem> searchResultItems)
        {
            var list = searchResultItems.ToList();
            var dictionary = CounterIndexAssigner.Assign(
                list,
                r => r.OriginalSearchPair,
                r => r.ObjectId,
                r => r.DisplayName);

            foreach (var result in list)
            {
                if (dictionary.TryGetValue(result, out int counterIndex))
                    result.CounterIndex = counterIndex;
            }
        }

        /// <summary>
        /// A strategy is created for each other item from that item's own pair settings. Its
        /// IsMatch result on newValue replaces the item's stored SearchResultValue.
        /// </summary>
        private void RecalculateSearchScopesOfSameTarget(List<SearchResultItem> searchResultItems, SearchResultItem searchResultItem, string newValue)
        {
            var nonValidateItems = searchResultItems.Where(item => item.IsOnSameTargetButNotTheSame(searchResultItem));
            foreach (var nonValidateItem in nonValidateItems)
            {
                var tempSettings = Configuration.Clone(nonValidateItem.OriginalSearchPair.ToFind);
                IFindAndReplacementStrategy strategy = FindAndReplacementStrategyFactory.CreateStrategy(tempSettings);

                nonValidateItem.SearchResultValue = strategy.IsMatch(newValue, tempSettings, out _);
            }
        }

        /// <summary>
        /// Returns without action unless the active view exposes 3D camera parameters. Visibility
        /// of every object is recorded before ShowObjects, then those flags are restored
        /// afterwards. The camera is re-aimed from its previous position and up vector toward the
        /// focus point read after the call, and the object is selected.
        /// </summary>
        private void ShowItemFromSearchResult(SearchResultItem searchResult)
        {
            var modelView = _application.ActiveView as IModelView;
            if (!(modelView is IView3DParams view3DParams)) return;
            var camera = view3DParams.Camera;

            var currentUp = camera.UpVector;
            var currentPos = camera.Position;

            var objectCollection = _application.Project.Model.GetObjects();
            List<int> visibleIds = new List<int>();
            List<int> unVisibleIds = new List<int>();
            // OfType<int> keeps only the integer ids from the collection's id array.
            foreach (var id in objectCollection.GetIds().OfType<int>())
            {
                if (modelView.IsObjectVisible(id))
                    visibleIds.Add(id);
                else
                    unVisibleIds.Add(id);
            }

            int[] objectIdsArray = { searchResult.ObjectId };
            modelView.ShowObjects(objectIdsArray);
            modelView.SetObjectsVisibility(visibleIds.ToArray(), true);
            modelView.SetObjectsVisibility(unVisibleIds.ToArray(), false);

            var focusPoint = camera.FocusPoint;
            camera.LookAt(focusPoint, currentPos, currentUp);
            _application.Selection.SetSelectedObjects(objectIdsArray);
        }

        /// <summary>
        /// Unchecks every other item on the same target whose found ranges intersect any found
        /// range of the given item. The given item's own check state is never changed.
        /// </summary>
        private void ValidateSearchResults(SearchResultItem item)
        {
            if (_isCheckingSearchResults)
                return;
            _isCheckingSearchResults = true;
            var itemsToCheck = new List<SearchResultItem>();
            // A snapshot list is used so that setting IsChecked inside the loop does not iterate a
            // query over SearchResults while it is being modified.
            itemsToCheck.AddRange(SearchResults.Where(item.IsOnSameTargetButNotTheSame));

            var itemFoundPartsPositions = StringRange.GetFoundPartsPositions(item.SearchResultValue);
            for (int i = 0; i < itemsToCheck.Count; i++)
            {
                SearchResultItem searchResultItem = itemsToCheck[i];
                var foundPartsPositions = StringRange.GetFoundPartsPositions(searchResultItem.SearchResultValue);

                /* Если есть хоть одно пересечение найденных подстрок
                 * то снимаем выделение для пересекающегося с этим элемента. */
                if (foundPartsPositions.Any(e => itemFoundPartsPositions.Any(e1 => e1.IsIntersecting(e))))
                {
                    searchResultItem.IsChecked = false;
                }
            }

            _isCheckingSearchResults = false;
        }

        /// <summary>
        /// The sibling items are collected into a list before removal, so the ObservableCollection
        /// is not modified while it is being enumerated.
        /// </summary>
        private void RemoveResultOfSameTarget(SearchResultItem resultToRemove)
        {
            List<SearchResultItem> toRemove = SearchResults.Where(resultToRemove.IsOnSameTargetButNotTheSame).ToList();
            foreach (var result in toRemove)
            {
                SearchResults.Remove(result);
            }

            SearchResults.Remove(resultToRemove);
        }

        /// <summary>
        /// Runs only for the Configuration property. It repairs the pairs, hooks the new pairs
        /// collection, and clears stale results.
        /// </summary>
        private void SubscribeChangedConfiguration(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals(nameof(Configuration)))
                {
                    if (Configuration != null)
                    {
                        Configuration.ValidateAndFixSearchPairs();
                        Configuration.SearchReplacePairs.CollectionChanged += SearchReplacePairsOnCollectionChanged;
                        SearchResults?.Clear();

                        // With no model filter there are no types to watch, so attribute items are
                        // not loaded.
                        if (Configuration.ModelFilter == null)
                        {
                            return;
                        }

                        // Loads attribute items and hooks the filter's Types collection, so the
                        // attribute list reloads whenever the selected types change.
                        SetCategoryParameterNameItems();
                        Configuration.ModelFilter.Types.CollectionChanged += CategoryParameterNamesItemsOnCollectionChanged;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Receives the settings object being replaced, which is why it detaches from e rather than
        /// from Configuration. This prevents the old collections from still invoking these
        /// handlers.
        /// </summary>
        private void UnsubscribeChangingConfiguration(object sender, SearchSettings e)
        {
            try
            {
                if (e?.SearchReplacePairs != null)
                {
                    e.SearchReplacePairs.CollectionChanged -= SearchReplacePairsOnCollectionChanged;
                }

                if (e?.ModelFilter != null)
                {
                    e.ModelFilter.Types.CollectionChanged -= CategoryParameterNamesItemsOnCollectionChanged;
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Only these two flags appear in the search and replace can-execute predicates. A requery
        /// is forced when either changes.
        /// </summary>
        private void OnConfigurationPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(SearchSettings.HasDuplicates):
                case nameof(SearchSettings.HasInvalidCounterPlaceholder):
                    CommandManager.InvalidateRequerySuggested();
                    break;
            }
        }

        private void SearchReplacePairsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // The scroll is queued on the dispatcher rather than run inside the change
                // notification, so a newly added pair is scrolled into view.
                if (e.Action == NotifyCollectionChangedAction.Add && ParentWindow is MainWindow mainWindow)
                {
                    mainWindow.Dispatcher.BeginInvoke(new Action(mainWindow.SearchReplaceScrollViewer.ScrollToBottom));
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        private void CategoryParameterNamesItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                SetCategoryParameterNameItems();
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        private void SetCategoryParameterNameItems()
        {
            if (ParentWindow is MainWindow mainWindow)
            {
                mainWindow.AttributeNameControl.EntityTypeAttributesItems = GetFirstWallEntityTypeAttributeItems();
            }
        }

        /// <summary>
        /// Queries attribute items for every type id in the model filter. On any error the
        /// exception is shown and an empty list is returned, so the control is cleared rather than
        /// left unset.
        /// </summary>
        private List<EntityTypeAttributesItem> GetFirstWallEntityTypeAttributeItems()
        {
            try
            {
                var entityTypeFactory = new RengaEntityTypeFactory();
                var categoryIds = Configuration.ModelFilter.Types.Select(t => t.TypeId);
                return entityTypeFactory.SearchEntityTypeAttributesItems(_application, categoryIds).ToList();
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
                return new List<EntityTypeAttributesItem>();
            }
        }
    }
}
