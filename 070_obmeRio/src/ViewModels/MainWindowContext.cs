/*
 * Backs the link manager window: it holds the document's links in an observable collection, gives
 * the grid a filtered view of them, and turns user commands into calls on an
 * ILinkOperationsService. Every command that changes the document ends with LoadLinksFromDocument,
 * which rebuilds Links from the service and subscribes to each new item's PropertyChanged, so row
 * selection and per-row workset edits flow back into this class. Selection state is shared by the
 * items' IsSelected flags, the tri-state IsAllSelected, the hint text and command availability,
 * and each of them is recomputed after a change. A filter change clears selection on rows it
 * hides. Results, skips and errors go to the shared Logger instead of being thrown.
 */
namespace obmeRio.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Enums;
    using Handlers;
    using Helpers;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using Models;
    using Services;
    using Views;

    /// <summary>
    /// View model for MainWindow; it inherits OnPropertyChanged from ObservableObject, and every
    /// settable property raises it only when the value actually changes.
    /// </summary>
    public class MainWindowContext : ObservableObject
    {
        private readonly MainWindow _mainWindow;
        private readonly ILinkOperationsService _operationsService;
        private readonly IDialogService _dialogService;
        private readonly ILinkExcelService _excelService;
        /// <summary>
        /// Null when the constructor that takes services is used; IsWorkshared is then false, no
        /// worksets load, and BuildExportFileName falls back to the localized list name.
        /// </summary>
        private readonly Document? _document;
        private string? _searchText;
        private Enums.LinkType _selectedTypeFilter;
        private LinkStatusType _selectedStatusFilter;
        private ICollectionView? _linksView;
        private string? _tableHintText;
        /// <summary>
        /// Localized default hint, kept so UpdateTableHintText can restore it when the selection
        /// becomes empty.
        /// </summary>
        private string? _tableHintTextDefault;
        private LinkItem? _selectedLink;
        private bool _isOpenAddLinkPopup;
        private LinkPositioningType _selectedPositioning;
        private OnAddBehaviorType _selectedOnAddBehavior;
        private LinkPositioningType _selectedImportPositioning;
        private bool _isOpenImportFromExcelPopup;
        private WorksetWrapper? _selectedWorkset;
        private WorksetWrapper? _selectedInstanceWorkset;
        private string? _linkedWorksetsCloseNamePart;
        private bool _isPlaceInSameNameWorkset;
        private string? _worksetNamePrefix;
        /// <summary>
        /// Set while UpdateIsAllSelected writes IsAllSelected, so the setter records the derived
        /// value without pushing it back onto every visible row.
        /// </summary>
        private bool _suppressIsAllSelectedUpdate;

        /// <summary>
        /// Builds the operations service over the given document with a LinkHandlerFactory and uses
        /// a DialogService for dialogs.
        /// </summary>
        public MainWindowContext(Document document, MainWindow mainWindow)
            : this(mainWindow, new LinkOperationsService(document, new LinkHandlerFactory()), new DialogService(), document)
        {
        }

        /// <summary>
        /// Takes ready-made services and no document, so IsWorkshared is false and workset lists
        /// stay empty.
        /// </summary>
        public MainWindowContext(
            MainWindow mainWindow, 
            ILinkOperationsService operationsService, 
            IDialogService dialogService)
            : this(mainWindow, operationsService, dialogService, null)
        {
        }

        /// <summary>
        /// Shared by both public constructors; the Excel service is always created here, whichever
        /// constructor was used.
        /// </summary>
        private MainWindowContext(
            MainWindow mainWindow,
            ILinkOperationsService operationsService,
            IDialogService dialogService,
            Document? document)
        {
            _mainWindow = mainWindow;
            _operationsService = operationsService;
            _dialogService = dialogService;
            _document = document;
            _excelService = new LinkExcelService();
            // Without a document the window behaves as non-workshared.
            IsWorkshared = document?.IsWorkshared ?? false;

            // Full version
            int trialDaysLeft = 0;

            // The bought license is checked first and the trial second; a running trial also
            // counts as the full version but turns on the days-left message.
            if (Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                IsFullVersion = true;
            }
            else if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, out trialDaysLeft))
            {
                IsFullVersion = true;
                TrialPeriodDaysLeft = trialDaysLeft;
                IsVisibleTrialVersionMessage = true;
            }
            else
            {
                IsFullVersion = false;
            }

            TrialPeriodDaysLeft = trialDaysLeft;
            
            // Offered in this order in the add popup; SharedCoordinates is the default selected
            // below for both adding and importing.
            PositioningOptions = new List<LinkPositioningType>
            {
                LinkPositioningType.SharedCoordinates, 
                LinkPositioningType.OriginToOrigin,
                LinkPositioningType.CenterToCenter,
                LinkPositioningType.ProjectBasePoint
            };
            
            OnAddOptions = new List<OnAddBehaviorType>
            {
                OnAddBehaviorType.LoadImmediately,
                OnAddBehaviorType.AddUnloaded
            };
            
            WorksetOptions = new ObservableCollection<WorksetWrapper>();

            // Defaults are written to the fields directly, so no change notifications are raised
            // before the view binds.
            _selectedPositioning = LinkPositioningType.SharedCoordinates;
            _selectedImportPositioning = LinkPositioningType.SharedCoordinates;
            _selectedOnAddBehavior = OnAddBehaviorType.LoadImmediately;

            // SwitchAddLinkPopupCommand and AddLinksCommand both toggle the add popup;
            // ConfirmAddLinksCommand closes it and runs the add.
            SwitchAddLinkPopupCommand = new RelayCommand(() => IsOpenAddLinkPopup = !IsOpenAddLinkPopup);
            ConfirmAddLinksCommand = new RelayCommand(ConfirmAddLinks);
            AddLinksCommand = new RelayCommand(AddLinks);
            // Each bulk command's can-execute reads HasSelectedLinks;
            // RefreshSelectionDependentCommands makes WPF re-ask after every selection change.
            DeleteSelectedCommand = new RelayCommand(DeleteSelected, _ => HasSelectedLinksForCommands());
            LoadSelectedCommand = new RelayCommand(LoadSelected, _ => HasSelectedLinksForCommands());
            UnloadSelectedCommand = new RelayCommand(UnloadSelected, _ => HasSelectedLinksForCommands());
            UnloadLocallySelectedCommand = new RelayCommand(UnloadLocallySelected, _ => HasSelectedLinksForCommands());
            // The split button passes which of its parts was pressed; UnloadWithOptions maps that
            // to local or regular unload.
            UnloadWithOptionsCommand = new RelayCommand<ModPlusAPI.Windows.Controls.ButtonWithOptionsArgs>(
                UnloadWithOptions, _ => HasSelectedLinksForCommands());
            ReloadSelectedCommand = new RelayCommand(
                ReloadSelected,
                _ => HasSelectedLinksForCommands());
            RewritePathsCommand = new RelayCommand(RewritePaths, _ => HasSelectedLinksForCommands());
            RewritePathsByFolderCommand = new RelayCommand(RewritePathsByFolder, _ => HasSelectedLinksForCommands());
            ShowLogCommand = new RelayCommand(() => Logger.Instance.Show(_mainWindow));
            AddFromServerCommand = new RelayCommand(AddFromServer);
            ExportToExcelCommand = new RelayCommand(ExportToExcel);
            ImportFromExcelCommand = new RelayCommand(SwitchImportFromExcelPopup);
            ConfirmImportFromExcelCommand = new RelayCommand(ConfirmImportFromExcel);
            ChangeTypeWorksetCommand = new RelayCommand<LinkItem>(ChangeTypeWorkset);
            ChangeInstanceWorksetCommand = new RelayCommand<LinkItem>(ChangeInstanceWorkset);
            // Enabled only when the command parameter is a LinkItem whose CanManageWorksets is
            // true.
            ShowLinkWorksetsCommand = new RelayCommand<LinkItem>(
                ShowLinkWorksets,
                obj => obj is LinkItem link && link.CanManageWorksets);

            // Runs last because it loads worksets and links, which read IsWorkshared, _document
            // and _operationsService set above.
            InitializeData();
        }

        /// <summary>
        /// Tri-state header value: true when all visible rows are selected, false when none are,
        /// null when they are mixed.
        /// </summary>
        private bool? _isAllSelected = false;

        /// <summary>
        /// Replaced by InitializeData during construction; the null! initializer only satisfies
        /// nullable analysis until then.
        /// </summary>
        public ObservableCollection<LinkItem> Links { get; set; } = null!;

        /// <summary>
        /// The default view over Links made in InitializeData; the ! relies on construction having
        /// finished.
        /// </summary>
        public ICollectionView LinksView => _linksView!;

        public ObservableCollection<Enums.LinkType> TypeFilterOptions { get; set; } = null!;

        public ObservableCollection<LinkStatusType> StatusFilterOptions { get; set; } = null!;

        /// <summary>
        /// Each change re-runs ApplyFilter, so the grid narrows as the user types.
        /// </summary>
        public string? SearchText
        {
            get => _searchText;
            set 
            {
                if (_searchText == value) return;

                _searchText = value;
                OnPropertyChanged(nameof(SearchText));

                ApplyFilter();
            }
        }

        public Enums.LinkType SelectedTypeFilter
        {
            get => _selectedTypeFilter;
            set
            {
                if (_selectedTypeFilter == value)
                    return;
                _selectedTypeFilter = value;
                OnPropertyChanged(nameof(SelectedTypeFilter));
                ApplyFilter();
            }
        }

        public LinkStatusType SelectedStatusFilter
        {
            get => _selectedStatusFilter;
            set
            {
                if (_selectedStatusFilter == value)
                    return;
                _selectedStatusFilter = value;
                OnPropertyChanged(nameof(SelectedStatusFilter));
                ApplyFilter();
            }
        }

        public string? TableHintText
        {
            get => _tableHintText;
            set
            {
                if (_tableHintText == value) return;

                _tableHintText = value;
                OnPropertyChanged(nameof(TableHintText));
            }
        }

        /// <summary>
        /// Compared by reference, so setting another LinkItem instance that has the same data still
        /// counts as a change.
        /// </summary>
        public LinkItem? SelectedLink
        {
            get => _selectedLink;
            set
            {
                if (ReferenceEquals(_selectedLink, value)) return;

                _selectedLink = value;
                OnPropertyChanged(nameof(SelectedLink));
            }
        }

        public bool IsFullVersion { get; }

        public bool IsVisibleTrialVersionMessage { get; }

        public bool IsVisibleLicenseMessagesSeparator => IsVisibleTrialVersionMessage;

        public int TrialPeriodDaysLeft { get; }
        
        public ICommand AddLinksCommand { get; }

        public ICommand DeleteSelectedCommand { get; }

        public ICommand LoadSelectedCommand { get; }

        public ICommand UnloadSelectedCommand { get; }

        public ICommand UnloadLocallySelectedCommand { get; }

        public ICommand UnloadWithOptionsCommand { get; }

        public bool IsWorkshared { get; }

        /// <summary>
        /// Looks at every link, visible or not; ClearHiddenSelections keeps this in step with the
        /// view after filtering.
        /// </summary>
        public bool HasSelectedLinks => Links.Any(l => l.IsSelected);

        public ICommand ShowLogCommand { get; }

        public ICommand AddFromServerCommand { get; }

        public ICommand ExportToExcelCommand { get; }

        public ICommand ImportFromExcelCommand { get; }

        public ICommand ConfirmImportFromExcelCommand { get; }

        public ICommand ChangeTypeWorksetCommand { get; }

        public ICommand ChangeInstanceWorksetCommand { get; }

        public ICommand ShowLinkWorksetsCommand { get; }

        /// <summary>
        /// Header checkbox. When the user sets true or false, that value is copied to every visible
        /// row; null, the mixed state, is only stored. When UpdateIsAllSelected is the writer, the
        /// suppress flag stops the copy, so rows are never rewritten from their own summary.
        /// </summary>
        public bool? IsAllSelected
        {
            get => _isAllSelected;
            set
            {
                if (_isAllSelected == value) return;

                _isAllSelected = value;
                OnPropertyChanged(nameof(IsAllSelected));
                // When suppressed, the value is only recorded; row selection and the hint are left
                // to the code that caused the recount.
                if (_suppressIsAllSelectedUpdate) return;
                switch (value)
                {
                    case true:
                        UpdateAllLinksSelection(true);
                        break;
                    case false:
                        UpdateAllLinksSelection(false);
                        break;
                }

                // Row changes above raise item events, but the hint is also refreshed here so it
                // matches the final state.
                UpdateTableHintText();
            }
        }

        public ICommand ReloadSelectedCommand { get; }

        public ICommand RewritePathsCommand { get; }

        public ICommand RewritePathsByFolderCommand { get; }

        public bool IsOpenAddLinkPopup
        {
            get => _isOpenAddLinkPopup;
            set
            {
                if (_isOpenAddLinkPopup == value)
                    return;
                _isOpenAddLinkPopup = value;
                OnPropertyChanged(nameof(IsOpenAddLinkPopup));
            }
        }

        public bool IsOpenImportFromExcelPopup
        {
            get => _isOpenImportFromExcelPopup;
            set
            {
                if (_isOpenImportFromExcelPopup == value) return;

                _isOpenImportFromExcelPopup = value;
                OnPropertyChanged(nameof(IsOpenImportFromExcelPopup));
            }
        }

        public LinkPositioningType SelectedImportPositioning
        {
            get => _selectedImportPositioning;
            set
            {
                if (_selectedImportPositioning == value) return;

                _selectedImportPositioning = value;
                OnPropertyChanged(nameof(SelectedImportPositioning));
            }
        }

        public List<LinkPositioningType> PositioningOptions { get; }

        public List<OnAddBehaviorType> OnAddOptions { get; }

        public ObservableCollection<WorksetWrapper> WorksetOptions { get; }

        /// <summary>
        /// Workset pickers are usable only in a workshared document that has at least one user
        /// workset; LoadWorksets raises this property because it cannot track the collection by
        /// itself.
        /// </summary>
        public bool CanSelectWorkset => IsWorkshared && WorksetOptions.Count > 0;

        public LinkPositioningType SelectedPositioning
        {
            get => _selectedPositioning;
            set
            {
                if (_selectedPositioning == value)
                    return;
                _selectedPositioning = value;
                OnPropertyChanged(nameof(SelectedPositioning));
            }
        }

        public OnAddBehaviorType SelectedOnAddBehavior
        {
            get => _selectedOnAddBehavior;
            set
            {
                if (_selectedOnAddBehavior == value)
                    return;
                _selectedOnAddBehavior = value;
                OnPropertyChanged(nameof(SelectedOnAddBehavior));
            }
        }

        public WorksetWrapper? SelectedWorkset
        {
            get => _selectedWorkset;
            set
            {
                if (ReferenceEquals(_selectedWorkset, value)) return;

                _selectedWorkset = value;
                OnPropertyChanged(nameof(SelectedWorkset));
            }
        }

        public WorksetWrapper? SelectedInstanceWorkset
        {
            get => _selectedInstanceWorkset;
            set
            {
                if (ReferenceEquals(_selectedInstanceWorkset, value)) return;

                _selectedInstanceWorkset = value;
                OnPropertyChanged(nameof(SelectedInstanceWorkset));
            }
        }

        public string? LinkedWorksetsCloseNamePart
        {
            get => _linkedWorksetsCloseNamePart;
            set
            {
                if (_linkedWorksetsCloseNamePart == value) return;

                _linkedWorksetsCloseNamePart = value;
                OnPropertyChanged(nameof(LinkedWorksetsCloseNamePart));
            }
        }

        public bool IsPlaceInSameNameWorkset
        {
            get => _isPlaceInSameNameWorkset;
            set
            {
                if (_isPlaceInSameNameWorkset == value) return;

                _isPlaceInSameNameWorkset = value;
                OnPropertyChanged(nameof(IsPlaceInSameNameWorkset));
            }
        }

        public string? WorksetNamePrefix
        {
            get => _worksetNamePrefix;
            set
            {
                if (_worksetNamePrefix == value) return;

                _worksetNamePrefix = value;
                OnPropertyChanged(nameof(WorksetNamePrefix));
            }
        }

        /// <summary>
        /// The same-name workset option only applies to workshared documents.
        /// </summary>
        public bool CanPlaceInSameNameWorkset => IsWorkshared;

        public ICommand SwitchAddLinkPopupCommand { get; }

        public ICommand ConfirmAddLinksCommand { get; }

        /// <summary>
        /// The order matters: refresh the view so it reflects the new criteria, then deselect rows
        /// that are now hidden, then recompute the header state from the visible rows only.
        /// </summary>
        private void ApplyFilter()
        {
            _linksView?.Refresh();
            ClearHiddenSelections();
            UpdateIsAllSelected();
        }

        private void ClearHiddenSelections()
        {
            if (_linksView is null) return;

            // Enumerating the view yields only rows that pass LinksFilter; the hash set keeps each
            // membership check constant time.
            var visibleLinks = new HashSet<LinkItem>(_linksView.Cast<LinkItem>());
            foreach (var link in Links)
            {
                // Each deselection raises the item's PropertyChanged, which re-enters
                // LinkItem_PropertyChanged and refreshes commands and the hint.
                if (link.IsSelected && !visibleLinks.Contains(link))
                    link.IsSelected = false;
            }
        }

        /// <summary>
        /// All three criteria must pass. The search text is trimmed and matched case-insensitively
        /// as a substring of Name, Path or WorksetName. For example, " arch " becomes "arch" and
        /// keeps a link whose Path contains "ARCH_01" even if its name does not. Whitespace-only or
        /// empty search text skips this test.
        /// </summary>
        private bool LinksFilter(object obj)
        {
            if (obj is not LinkItem link) return false;

            var search = _searchText?.Trim();
            if (!string.IsNullOrEmpty(search))
            {
                // IndexOf through ?. yields int?, and null >= 0 is false, so a missing field
                // counts as no match instead of throwing.
                var matches = link.Name?.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0 ||
                              link.Path?.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0 ||
                              link.WorksetName?.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;

                if (!matches)
                    return false;
            }

            // All turns the type test off; any other value needs an exact match, and the status
            // test below works the same way.
            if (_selectedTypeFilter != Enums.LinkType.All && link.Type != _selectedTypeFilter)
                return false;

            if (_selectedStatusFilter != LinkStatusType.All && link.Status != _selectedStatusFilter)
                return false;

            return true;
        }
        
        /// <summary>
        /// Unsubscribes before clearing, so discarded items no longer call back into this context;
        /// then each item returned by CollectLinks is subscribed as it is added.
        /// </summary>
        private void LoadLinksFromDocument()
        {
            foreach (var link in Links)
            {
                link.PropertyChanged -= LinkItem_PropertyChanged;
            }

            Links.Clear();
            foreach (var link in _operationsService.CollectLinks())
            {
                link.PropertyChanged += LinkItem_PropertyChanged;
                Links.Add(link);
            }

            // Refresh re-applies the filter to the new items; the header state, hint and command
            // availability are then recomputed from the IsSelected values the new items carry.
            _linksView?.Refresh();
            UpdateIsAllSelected();
            UpdateTableHintText();
            RefreshSelectionDependentCommands();
        }

        private bool HasSelectedLinksForCommands()
        {
            return HasSelectedLinks;
        }

        /// <summary>
        /// HasSelectedLinks is computed, so its change is raised by hand;
        /// InvalidateRequerySuggested makes WPF call every CanExecute again.
        /// </summary>
        private void RefreshSelectionDependentCommands()
        {
            OnPropertyChanged(nameof(HasSelectedLinks));
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Creates Links before taking its default view, so the view wraps the same instance that
        /// LoadLinksFromDocument later fills. Worksets load before links. The two filter setters
        /// below return early on equal values, so they trigger ApplyFilter only if a field's
        /// default value differs from All.
        /// </summary>
        private void InitializeData()
        {
            Links = [];
            
            // This is the shared default view, so any other binding to Links sees the same filter.
            _linksView = CollectionViewSource.GetDefaultView(Links);
            _linksView.Filter = LinksFilter;

            LoadWorksets();
            LoadLinksFromDocument();
            
            TypeFilterOptions = new ObservableCollection<Enums.LinkType>
            {
                Enums.LinkType.All,
                Enums.LinkType.Revit, 
                Enums.LinkType.Cad
            };
            
            StatusFilterOptions = new ObservableCollection<LinkStatusType>
            {
                LinkStatusType.All,
                LinkStatusType.Loaded, 
                LinkStatusType.Unloaded,
                LinkStatusType.NotFound
            };

            // Kept in a field so UpdateTableHintText can restore it after the selection empties.
            _tableHintTextDefault = Language.GetItem("tableHintText");
            TableHintText = _tableHintTextDefault;

            SelectedTypeFilter = Enums.LinkType.All;
            SelectedStatusFilter = LinkStatusType.All;

            // The log is cleared each time this context is built, then gets a start entry with the
            // current time.
            Logger.Instance.Clear();
            var startedLogFormat = Language.GetItem("managerStartedLogFormat");
            Logger.Instance.AddInfo(string.Format(startedLogFormat, DateTime.Now));
        }

        /// <summary>
        /// Rebuilds WorksetOptions from the document's user worksets, sorted by name ignoring case.
        /// The type workset defaults to the document's active workset when it is among them;
        /// otherwise both selections take the first option, or stay null when the list is empty.
        /// CanSelectWorkset is raised on both paths because it depends on the count.
        /// </summary>
        private void LoadWorksets()
        {
            WorksetOptions.Clear();
            SelectedWorkset = null;
            SelectedInstanceWorkset = null;

            if (!IsWorkshared || _document is null)
            {
                OnPropertyChanged(nameof(CanSelectWorkset));
                return;
            }

            // If the workset table is null, the ?. leaves activeWorksetId null and
            // IsEqualsWorksetIds never matches, so the first option is used.
            WorksetId? activeWorksetId = _document.GetWorksetTable()?.GetActiveWorksetId();

            foreach (var workset in new FilteredWorksetCollector(_document)
                         .OfKind(WorksetKind.UserWorkset)
                         .ToWorksets()
                         .OrderBy(workset => workset.Name, StringComparer.OrdinalIgnoreCase))
            {
                var worksetWrapper = new WorksetWrapper(workset.Id, workset.Name);
                WorksetOptions.Add(worksetWrapper);
                if (IsEqualsWorksetIds(workset.Id, activeWorksetId))
                    SelectedWorkset = worksetWrapper;
            }

            if (SelectedWorkset is null)
                SelectedWorkset = WorksetOptions.FirstOrDefault();

            if (SelectedInstanceWorkset is null)
                SelectedInstanceWorkset = WorksetOptions.FirstOrDefault();

            OnPropertyChanged(nameof(CanSelectWorkset));
        }

        /// <summary>
        /// Compares by IntegerValue; if either id is null the result is false, so two nulls are not
        /// equal.
        /// </summary>
        private static bool IsEqualsWorksetIds(WorksetId? first, WorksetId? second)
        {
            return first is not null && second is not null && first.IntegerValue == second.IntegerValue;
        }

        /// <summary>
        /// Toggles, so a second click closes the popup without adding anything.
        /// </summary>
        private void AddLinks()
        {
            IsOpenAddLinkPopup = !IsOpenAddLinkPopup;
        }

        /// <summary>
        /// Closes the popup first, asks for files, drops those whose name matches an existing link,
        /// adds the rest with the popup's options and reloads the grid. Skipped duplicates and
        /// service failures are reported together as not added. For example, with 5 files picked, 2
        /// matching existing names and the service adding 2 and failing 1, the summary shows 2
        /// added and 3 not added. Any exception is logged, not rethrown.
        /// </summary>
        private void ConfirmAddLinks()
        {
            IsOpenAddLinkPopup = false;

            try
            {
                var filePaths = _dialogService.ShowOpenMultipleFilesDialog(Language.GetItem("openFilesFilter"));
                // A null or empty result ends the command without a log entry.
                if (filePaths is null || filePaths.Length == 0)
                    return;

                // The popup selections are read once here, so every file in this batch uses the
                // same positioning, load behavior and worksets.
                var options = new LinkOptions
                {
                    Positioning = _selectedPositioning,
                    OnAddBehavior = _selectedOnAddBehavior,
                    WorksetId = _selectedWorkset?.Id,
                    InstanceWorksetId = _selectedInstanceWorkset?.Id,
                    LinkedWorksetsCloseNamePart = _linkedWorksetsCloseNamePart,
                    PlaceInSameNameWorkset = _isPlaceInSameNameWorkset,
                    WorksetNamePrefix = _worksetNamePrefix
                };

                // The duplicate check compares file names only, so a file is skipped when its name,
                // with or without extension, equals an existing link's name, ignoring letter case.
                var newFilePaths = filePaths
                    .Where(f => !IsLinkAlreadyExists(f))
                    .ToArray();
                // For example, 5 picked and 3 new gives 2 skipped, which is logged as a warning.
                var skippedCount = filePaths.Length - newFilePaths.Length;

                if (skippedCount > 0)
                {
                    var skippedLogFormat = Language.GetItem("existingLinksSkippedLogFormat");
                    Logger.Instance.AddWarning(string.Format(skippedLogFormat, skippedCount));
                }

                // With nothing left to add, the links are not reloaded.
                if (newFilePaths.Length == 0)
                {
                    return;
                }

                var startedLogFormat = Language.GetItem("addStartedLogFormat");
                Logger.Instance.AddInfo(string.Format(startedLogFormat, newFilePaths.Length));

                // Error keys go through Path.GetFileName, so only the file name, not the full
                // path, appears in each error line.
                var result = _operationsService.AddLinks(newFilePaths, options);
                foreach (var error in result.Errors)
                {
                    var errorLogFormat = Language.GetItem("addFileErrorLogFormat");
                    Logger.Instance.AddError(string.Format(errorLogFormat, Path.GetFileName(error.Key), error.Value));
                }

                var completedLogFormat = Language.GetItem("addCompletedLogFormat");
                Logger.Instance.AddSuccess(string.Format(
                    completedLogFormat,
                    result.SuccessCount,
                    skippedCount + result.FailedCount));
                // The grid is rebuilt from the document so it shows the new links with their real
                // status.
                LoadLinksFromDocument();
            }
            catch (Exception ex)
            {
                var errorLogFormat = Language.GetItem("generalErrorLogFormat");
                Logger.Instance.AddError(string.Format(errorLogFormat, ex.Message));
            }
        }

        /// <summary>
        /// For example, for a file ending in "Tower.rvt", an existing link named "tower" or
        /// "TOWER.rvt" counts as already present, while "Tower_old" does not.
        /// </summary>
        private bool IsLinkAlreadyExists(string filePath)
        {
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            var fullFileName = Path.GetFileName(filePath);
            // The match ignores letter case and uses equality; a link with a null Name never matches.
            return Links.Any(link => link.Name is not null &&
                                     (string.Equals(link.Name, fileName, StringComparison.OrdinalIgnoreCase) ||
                                      string.Equals(link.Name, fullFileName, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Delete is the only bulk command that asks for confirmation; the message gets the
        /// selected count.
        /// </summary>
        private void DeleteSelected()
        {
            ExecuteSelectedOperation(
                Language.GetItem("operationDeleteGenitive"),
                _operationsService.DeleteLinks,
                Language.GetItem("deleteConfirmationMessage"),
                Language.GetItem("deleteConfirmationTitle"));
        }

        private void LoadSelected()
        {
            ExecuteSelectedOperation(Language.GetItem("operationLoadGenitive"), _operationsService.LoadLinks);
        }

        private void UnloadSelected()
        {
            ExecuteSelectedOperation(Language.GetItem("operationUnloadGenitive"), _operationsService.UnloadLinks);
        }

        private void UnloadLocallySelected()
        {
            ExecuteSelectedOperation(Language.GetItem("operationUnloadLocallyGenitive"), _operationsService.UnloadLinksLocally);
        }

        /// <summary>
        /// Button1 maps to local unload and Button2 to regular unload; a null argument or any other
        /// option does nothing.
        /// </summary>
        private void UnloadWithOptions(ModPlusAPI.Windows.Controls.ButtonWithOptionsArgs? args)
        {
            if (args == null) return;

            switch (args.Option)
            {
                case ModPlusAPI.Enums.ButtonOption.Button1:
                    UnloadLocallySelected();
                    break;
                case ModPlusAPI.Enums.ButtonOption.Button2:
                    UnloadSelected();
                    break;
            }
        }

        /// <summary>
        /// Routes item changes: a selection change refreshes command availability, the hint and the
        /// header, and an edit of a row's type or instance workset name is applied to the document
        /// at once. Other property names are ignored.
        /// </summary>
        private void LinkItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is not LinkItem link) return;

            if (e.PropertyName == nameof(LinkItem.IsSelected))
            {
                RefreshSelectionDependentCommands();
                UpdateTableHintText();
                UpdateIsAllSelected();
            }
            else if (e.PropertyName == nameof(LinkItem.SelectedTypeWorksetName))
            {
                ChangeTypeWorkset(link);
            }
            else if (e.PropertyName == nameof(LinkItem.SelectedInstanceWorksetName))
            {
                ChangeInstanceWorkset(link);
            }
        }

        /// <summary>
        /// Looks the chosen name up in WorksetOptions by exact, case-sensitive equality; an unknown
        /// name or a non-workshared document does nothing. On success the service refreshes the
        /// item's workset data and the name is written back. On failure only an error is logged,
        /// and the row keeps the name the user picked.
        /// </summary>
        private void ChangeTypeWorkset(LinkItem? item)
        {
            if (item is null || !IsWorkshared) return;

            var workset = WorksetOptions.FirstOrDefault(w => w.Name == item.SelectedTypeWorksetName);
            if (workset is null) return;

            var result = _operationsService.ChangeTypeWorkset(item, workset.Id);
            if (result.IsSuccess)
            {
                _operationsService.RefreshLinkWorksetData(item);
                item.SelectedTypeWorksetName = workset.Name;
            }
            else
            {
                Logger.Instance.AddError(string.Format(
                    Language.GetItem("changeTypeWorksetErrorFormat"),
                    item.Name,
                    result.ErrorMessage));
            }
        }

        /// <summary>
        /// Same path as ChangeTypeWorkset, but for the link instance's workset and its own error
        /// text.
        /// </summary>
        private void ChangeInstanceWorkset(LinkItem? item)
        {
            if (item is null || !IsWorkshared) return;

            var workset = WorksetOptions.FirstOrDefault(w => w.Name == item.SelectedInstanceWorksetName);
            if (workset is null) return;

            var result = _operationsService.ChangeInstanceWorkset(item, workset.Id);
            if (result.IsSuccess)
            {
                _operationsService.RefreshLinkWorksetData(item);
                item.SelectedInstanceWorksetName = workset.Name;
            }
            else
            {
                Logger.Instance.AddError(string.Format(
                    Language.GetItem("changeInstanceWorksetErrorFormat"),
                    item.Name,
                    result.ErrorMessage));
            }
        }

        /// <summary>
        /// Opens the per-link workset dialog and applies the set of open worksets only when the
        /// user confirms and something changed. Apply errors and exceptions also open the log
        /// window. The outer finally hides the overlay on every exit, including the early return
        /// when there are no worksets.
        /// </summary>
        private void ShowLinkWorksets(LinkItem? item)
        {
            if (item is null || !item.CanManageWorksets) return;

            try
            {
                try
                {
                    var worksets = _operationsService.GetLinkWorksets(item);
                    // With no worksets, a message is shown and neither the overlay nor the dialog
                    // opens.
                    if (worksets.Count == 0)
                    {
                        _dialogService.ShowMessage(
                            string.Format(Language.GetItem("linkWorksetsNoWorksetsMessage"), item.Name),
                            Language.GetItem("linkWorksetsTitle"));
                        return;
                    }

                    var context = new LinkWorksetsDialogContext(item, worksets);
                    var dialog = new LinkWorksetsDialog
                    {
                        DataContext = context,
                        Owner = _mainWindow
                    };

                    _mainWindow.ShowOverlay();
                    // ShowDialog returns bool?, and GetValueOrDefault turns both null and false
                    // into a cancel.
                    if (!dialog.ShowDialog().GetValueOrDefault())
                    {
                        Logger.Instance.AddInfo(string.Format(
                            Language.GetItem("linkWorksetsCanceledLogFormat"),
                            item.Name));
                        return;
                    }

                    if (!context.HasChanges)
                    {
                        Logger.Instance.AddInfo(string.Format(
                            Language.GetItem("linkWorksetsUnchangedLogFormat"),
                            item.Name));
                        return;
                    }

                    // Sends the complete set of workset ids marked open in the dialog, not only
                    // the ones that changed.
                    var result = _operationsService.ApplyLinkWorksets(item, context.GetOpenWorksetIds());
                    if (result.IsSuccess)
                    {
                        Logger.Instance.AddSuccess(string.Format(
                            Language.GetItem("linkWorksetsAppliedLogFormat"),
                            item.Name));
                    }
                    else
                    {
                        Logger.Instance.AddError(string.Format(
                            Language.GetItem("linkWorksetsApplyErrorLogFormat"),
                            item.Name,
                            result.ErrorMessage));
                        Logger.Instance.Show(_mainWindow);
                    }

                    // Reloads after both success and failure, so the grid shows what the document
                    // now holds.
                    LoadLinksFromDocument();
                }
                catch (Exception ex)
                {
                    Logger.Instance.AddError(string.Format(
                        Language.GetItem("linkWorksetsManageErrorLogFormat"),
                        item?.Name,
                        ex.Message));
                    Logger.Instance.Show(_mainWindow);
                }
            }
            finally
            {
                _mainWindow.HideOverlay();
            }
        }

        /// <summary>
        /// Only visible rows change; each assignment raises the item's event, which updates the
        /// command state.
        /// </summary>
        private void UpdateAllLinksSelection(bool isSelected)
        {
            foreach (var link in _linksView!.Cast<LinkItem>())
            {
                link.IsSelected = isSelected;
            }
        }

        /// <summary>
        /// Derives the header from visible rows: all selected gives true, none gives false, mixed
        /// gives null, and an empty view gives false. For example, 3 visible rows with 1 selected
        /// give null. The flag is reset in finally, so an exception cannot leave the setter
        /// suppressed.
        /// </summary>
        private void UpdateIsAllSelected()
        {
            _suppressIsAllSelectedUpdate = true;
            try
            {
                // Materialized once, so the view is enumerated a single time for both checks.
                var visibleLinks = _linksView!.Cast<LinkItem>().ToList();
                if (visibleLinks.Count == 0)
                {
                    IsAllSelected = false;
                    return;
                }

                var allSelected = visibleLinks.All(l => l.IsSelected);
                var allUnselected = visibleLinks.All(l => !l.IsSelected);

                if (allSelected)
                    IsAllSelected = true;
                else if (allUnselected)
                    IsAllSelected = false;
                else
                    IsAllSelected = null;
            }
            finally
            {
                _suppressIsAllSelectedUpdate = false;
            }
        }

        /// <summary>
        /// The hint is blanked while any link is selected and restored when none is.
        /// </summary>
        private void UpdateTableHintText()
        {
            TableHintText = HasSelectedLinks ? string.Empty : _tableHintTextDefault;
        }

        private void ReloadSelected()
        {
            ExecuteSelectedOperation(Language.GetItem("operationReloadGenitive"), _operationsService.ReloadLinks);
        }

        /// <summary>
        /// Shared path for bulk delete, load, unload and reload. It gathers the selected links,
        /// optionally asks for confirmation with the count filled in, runs the service delegate,
        /// logs the success, skipped and failed counts and reloads. For example, 4 selected and a
        /// result of 3, 0 and 1 give a summary built from 3, 0, 1. On an exception the error is
        /// logged with the operation name and the grid is not reloaded.
        /// </summary>
        private void ExecuteSelectedOperation(
            string operationName,
            Func<IEnumerable<LinkItem>, BulkOperationResult> operation,
            string? confirmationMessage = null,
            string? confirmationTitle = null)
        {
            try
            {
                var selectedLinks = Links.Where(l => l.IsSelected).ToList();
                // A null message skips the question; when the user declines, the cancel is logged
                // and nothing runs.
                if (confirmationMessage is not null &&
                    !_dialogService.ShowQuestion(string.Format(confirmationMessage, selectedLinks.Count), confirmationTitle))
                {
                    Logger.Instance.AddInfo(string.Format(Language.GetItem("operationCanceledLogFormat"), operationName));
                    return;
                }

                var startedLogFormat = Language.GetItem("operationStartedLogFormat");
                Logger.Instance.AddInfo(string.Format(startedLogFormat, operationName, selectedLinks.Count));

                var result = operation(selectedLinks);
                var summaryFormat = Language.GetItem("bulkOperationSummaryFormat");
                var summary = string.Format(summaryFormat, result.SuccessCount, result.SkippedCount, result.FailedCount);

                var resultLogFormat = Language.GetItem("operationResultLogFormat");
                Logger.Instance.AddInfo(string.Format(resultLogFormat, operationName, summary));

                LoadLinksFromDocument();
            }
            catch (Exception ex)
            {
                var errorLogFormat = Language.GetItem("operationErrorLogFormat");
                Logger.Instance.AddError(string.Format(errorLogFormat, operationName, ex.Message));
            }
        }

        /// <summary>
        /// Picks a folder and checks that it exists, then opens the rewrite dialog in mask mode
        /// with the folder preset; a cancelled picker, which returns null, does nothing.
        /// </summary>
        private void RewritePathsByFolder()
        {
            var folderPath = _dialogService.ShowFolderPickerDialog(_mainWindow);
            if (folderPath is null) return;

            if (!Directory.Exists(folderPath))
            {
                Logger.Instance.AddError(string.Format(Language.GetItem("directoryNotFoundLogFormat"), folderPath));
                return;
            }

            OpenRewriteDialog(folderPath, RewriteMode.Mask);
        }

        private void RewritePaths()
        {
            OpenRewriteDialog();
        }

        /// <summary>
        /// Wraps each selected link in a preview item that the dialog edits. After OK, only items
        /// whose preview differs from the original path are sent to UpdatePaths. The comparison
        /// ignores letter case, so a preview that differs only in case counts as unchanged and is
        /// not written.
        /// </summary>
        private void OpenRewriteDialog(string? folderPreset = null, RewriteMode initialMode = RewriteMode.Normal)
        {
            try
            {
                var selectedLinks = Links.Where(l => l.IsSelected).ToList();
                var previewItems = new ObservableCollection<LinkPathPreviewItem>(
                    selectedLinks.Select(link => new LinkPathPreviewItem(link)));
                var context = new RewritePathsDialogContext(previewItems, initialMode);

                if (folderPreset is not null)
                {
                    // The folder preset fills the dialog's find, replace and path-only fields, so
                    // the user starts from the chosen folder.
                    context.FindValue = "*";
                    context.ReplaceValue = folderPreset;
                    context.PathOnlyMode = true;
                }
                var dialog = new RewritePathsDialog
                {
                    DataContext = context,
                    Owner = _mainWindow
                };

                // The overlay is shown just before the modal dialog and hidden in finally,
                // whatever the outcome.
                _mainWindow.ShowOverlay();
                if (!dialog.ShowDialog().GetValueOrDefault())
                {
                    Logger.Instance.AddInfo(Language.GetItem("rewriteCanceledLogText"));
                    return;
                }

                var itemsToUpdate = previewItems
                    .Where(item => !string.Equals(item.OriginalPath, item.PreviewPath, StringComparison.OrdinalIgnoreCase))
                    .Select(item => (item.Link, item.PreviewPath))
                    .ToList();

                if (itemsToUpdate.Count == 0)
                {
                    Logger.Instance.AddInfo(Language.GetItem("rewriteNoChangesLogText"));
                    return;
                }

                var startedLogFormat = Language.GetItem("rewriteStartedLogFormat");
                Logger.Instance.AddInfo(string.Format(startedLogFormat, itemsToUpdate.Count));

                var result = _operationsService.UpdatePaths(itemsToUpdate);
                var completedLogFormat = Language.GetItem("rewriteCompletedLogFormat");
                Logger.Instance.AddInfo(string.Format(completedLogFormat, result.SuccessCount, result.FailedCount));

                LoadLinksFromDocument();
            }
            catch (Exception ex)
            {
                var errorLogFormat = Language.GetItem("rewriteErrorLogFormat");
                Logger.Instance.AddError(string.Format(errorLogFormat, ex.Message));
            }
            finally
            {
                _mainWindow.HideOverlay();
            }
        }

        /// <summary>
        /// Discovers servers, lets the user pick models in the explorer window, converts them to
        /// server paths and adds them with the same popup options as ConfirmAddLinks. No
        /// existing-name check runs here, and the completed entry counts only the service's
        /// failures. Nothing happens when no model is chosen or the server name is empty.
        /// </summary>
        private void AddFromServer()
        {
            try
            {
                var servers = RevitServer.RevitServerDiscovery.DiscoverServers();
                var revitVersion = "2024";

                var explorerWindow = new RevitServer.RevitServerExplorerWindow(servers, revitVersion)
                {
                    Owner = _mainWindow
                };

                if (explorerWindow.ShowDialog().GetValueOrDefault())
                {
                    var selectedModels = explorerWindow.SelectedModelPaths.ToList();
                    var serverName = explorerWindow.SelectedServerName;

                    if (selectedModels.Count > 0 && !string.IsNullOrEmpty(serverName))
                    {
                        var rsnPaths = RevitServer.RevitServerExplorerWindow.ConvertToRsnPaths(serverName, selectedModels);

                        var options = new LinkOptions
                        {
                            Positioning = _selectedPositioning,
                            OnAddBehavior = _selectedOnAddBehavior,
                            WorksetId = _selectedWorkset?.Id,
                            InstanceWorksetId = _selectedInstanceWorkset?.Id,
                            LinkedWorksetsCloseNamePart = _linkedWorksetsCloseNamePart,
                            PlaceInSameNameWorkset = _isPlaceInSameNameWorkset,
                            WorksetNamePrefix = _worksetNamePrefix
                        };

                        var startedLogFormat = Language.GetItem("addStartedLogFormat");
                        Logger.Instance.AddInfo(string.Format(startedLogFormat, selectedModels.Count));

                        var result = _operationsService.AddLinks(rsnPaths, options);
                        foreach (var error in result.Errors)
                        {
                            var errorLogFormat = Language.GetItem("addFileErrorLogFormat");
                            Logger.Instance.AddError(
                                string.Format(errorLogFormat, Path.GetFileName(error.Key), error.Value));
                        }

                        var completedLogFormat = Language.GetItem("addCompletedLogFormat");
                        Logger.Instance.AddInfo(string.Format(completedLogFormat, result.SuccessCount, result.FailedCount));

                        LoadLinksFromDocument();
                    }
                }
            }
            catch (Exception ex)
            {
                var errorLogFormat = Language.GetItem("addFromServerErrorFormat");
                Logger.Instance.AddError(string.Format(errorLogFormat, ex.Message));
            }
        }

        /// <summary>
        /// Exports the selected links, or every link when none is selected, to a file chosen in a
        /// save dialog. A cancelled dialog or an empty path stops without a log entry.
        /// </summary>
        private void ExportToExcel()
        {
            try
            {
                var selectedLinks = Links.Where(l => l.IsSelected).ToList();
                // Reads Links, not the filtered view, so with nothing selected all rows are
                // exported whatever filter is active.
                var linksToExport = selectedLinks.Count > 0 ? selectedLinks : Links.ToList();

                var filePath = _dialogService.ShowSaveFileDialog(
                    Language.GetItem("excelDialogFilter"),
                    BuildExportFileName());

                if (string.IsNullOrEmpty(filePath)) return;

                _excelService.Export(linksToExport, filePath);

                Logger.Instance.AddInfo(string.Format(
                    Language.GetItem("exportToExcelCompletedLogFormat"),
                    linksToExport.Count));
            }
            catch (Exception ex)
            {
                Logger.Instance.AddError(string.Format(
                    Language.GetItem("exportToExcelErrorLogFormat"),
                    ex.Message));
            }
        }

        /// <summary>
        /// Uses the project file name without its extension; a missing document or an empty or
        /// whitespace PathName falls back to the localized list name. For example, a PathName
        /// ending in "Tower.rvt" gives "Tower.xlsx".
        /// </summary>
        private string BuildExportFileName()
        {
            var projectName = string.IsNullOrWhiteSpace(_document?.PathName)
                ? null
                : Path.GetFileNameWithoutExtension(_document!.PathName);
            var baseName = string.IsNullOrWhiteSpace(projectName)
                ? Language.GetItem("excelListName")
                : projectName;
            return baseName + ".xlsx";
        }

        /// <summary>
        /// Toggles the import popup; ConfirmImportFromExcel closes it.
        /// </summary>
        private void SwitchImportFromExcelPopup()
        {
            IsOpenImportFromExcelPopup = !IsOpenImportFromExcelPopup;
        }

        /// <summary>
        /// Reads a table through ModPlusAPI, checks its rows against the normalized paths of links
        /// now in the document, adds the accepted rows with the import positioning and immediate
        /// loading, and reloads. Reading warnings are logged one by one, and their count is the
        /// summary's second value. Exceptions are logged, not rethrown.
        /// </summary>
        private void ConfirmImportFromExcel()
        {
            IsOpenImportFromExcelPopup = false;

            try
            {
                // A null table ends the import without a log entry.
                var tableData = ModPlusAPI.Services.ExcelService.GetDataSafe(null);
                if (tableData is null) return;

                // The paths come fresh from the service, not from Links, and each is normalized;
                // the comparer ignores letter case, so rows that differ from an existing path only
                // in case are caught.
                var existingPaths = new HashSet<string>(
                    _operationsService.CollectLinks().Select(link => LinkPathNormalizer.Normalize(link.Path)),
                    StringComparer.OrdinalIgnoreCase);

                var warnings = new List<string>();
                var rows = _excelService.ReadForImport(tableData, existingPaths, warnings);

                foreach (var warning in warnings)
                {
                    Logger.Instance.AddWarning(warning);
                }

                // With no usable rows, the summary is logged as a warning showing 0 added and 0
                // failed.
                if (rows.Count == 0)
                {
                    Logger.Instance.AddWarning(string.Format(
                        Language.GetItem("importFromExcelCompletedLogFormat"),
                        0,
                        warnings.Count,
                        0));
                    return;
                }

                // Only the positioning comes from the popup; each row below carries its own type
                // and instance workset names.
                var options = new LinkOptions
                {
                    Positioning = _selectedImportPositioning,
                    OnAddBehavior = OnAddBehaviorType.LoadImmediately
                };

                // A lazy projection that AddLinks enumerates; each row becomes one LinkAddItem
                // with its path and workset names.
                var addItems = rows.Select(row => new LinkAddItem
                {
                    FilePath = row.Path,
                    TypeWorksetName = row.TypeWorksetName,
                    InstanceWorksetName = row.InstanceWorksetName
                });

                var result = _operationsService.AddLinks(addItems, options);

                foreach (var error in result.Errors)
                {
                    Logger.Instance.AddError(string.Format(
                        Language.GetItem("addFileErrorLogFormat"),
                        Path.GetFileName(error.Key),
                        error.Value));
                }

                Logger.Instance.AddInfo(string.Format(
                    Language.GetItem("importFromExcelCompletedLogFormat"),
                    result.SuccessCount,
                    warnings.Count,
                    result.FailedCount));

                LoadLinksFromDocument();
            }
            catch (Exception ex)
            {
                Logger.Instance.AddError(string.Format(
                    Language.GetItem("importFromExcelErrorLogFormat"),
                    ex.Message));
            }
        }
    }
}
