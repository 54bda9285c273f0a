/*
 * Runs a clash-report browser over a host model and its linked models. It loads a report file,
 * projects the selected test's results and groups through filter and sort rules, and keeps an edit
 * buffer for the selected node's comment. Loading builds an IdentificationService from the
 * report's units. Each result then gets its point in internal units, its elements found and
 * tracking by the record coordinator, and stored records and comments are reapplied before
 * UpdateSorting rebuilds the projection. Events from the document monitor trigger record re-reads
 * and reidentification, most of them deferred with RunOnIdling. The comment buffer is committed
 * before the selection, test, report or projection changes, and on Dispose.
 */
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using obnoTro.Model;
using obnoTro.Service;
using obnoTro.Service.Licensing;
using obnoTro.Service.Projection;
using obnoTro.Service.Reporting;
using obnoTro.Service.Revit;
using obnoTro.Service.Storage;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;

namespace obnoTro.ViewModel
{
    /// <summary>
    /// View model behind the brasalix window. It owns the loaded report, the current test and
    /// selection, and the edit buffer for the selected node's comment, and it reacts to host and
    /// linked document events. Call Dispose when the window closes so the document monitor handlers
    /// are detached.
    /// </summary>
    public class MainContext : ObservableObject, IDisposable
    {
        #region Fields

        private readonly Document _doc;
        private readonly DocumentResolver _documentResolver;
        private readonly ClashReportLoader _reportLoader;
        private readonly ClashRecordCoordinator _recordCoordinator;
        private readonly ClashReidentificationService _reidentificationService;
        private readonly ClashProjectionService _projectionService;
        private readonly RevitDocumentMonitor _documentMonitor;
        private readonly RevitViewNavigationService _viewNavigationService;
        private readonly LicenseStateProvider _licenseStateProvider;
        /// <summary>
        /// Stays null until a report is loaded and is recreated for each report, because it is
        /// built from that report's units; ProcessLinkedDocumentChange returns early while it is
        /// null.
        /// </summary>
        private IdentificationService _identificationService;
        /// <summary>
        /// Prepended to a node's Href to form SelectedNodeImagePath.
        /// </summary>
        private string _clashReportPathPrefix;
        /// <summary>
        /// Snapshot of the selected test's top-level results (and, below, groups) used as the input
        /// of every projection rebuild; null when no test is selected, which makes UpdateSorting
        /// reset the projection instead.
        /// </summary>
        private ClashResult[] _initialClashResults;
        private ClashGroup[] _initialClashGroups;
        /// <summary>
        /// Text bound to the comment box; it reaches the node only in
        /// CommitSelectedNodeUserComment.
        /// </summary>
        private string _editedUserComment;
        /// <summary>
        /// True only while the buffer differs from the selected node's stored comment; it keeps
        /// RefreshSelectedNodeData and ApplyStoredGroupComments from overwriting unsaved text.
        /// </summary>
        private bool _hasPendingCommentEdit;
        /// <summary>
        /// Makes Dispose run once and makes the document-open and document-change handlers ignore
        /// later events.
        /// </summary>
        private bool _disposed;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isIsolatedState;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<ClashResult> _allClashResults;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ClashTest[] _clashTests;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ClashTest _selectedClashTest;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ClashNode _selectedClashNode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ClashGroup _selectedClashGroup;

        /// <summary>
        /// Comments committed in this instance, keyed by node Guid with ordinal comparison; it
        /// outlives a report reload, so ApplySessionUserComments can put an edit back on the node
        /// with the same Guid in a newly opened report.
        /// </summary>
        private readonly Dictionary<string, string> _sessionUserComments =
            new Dictionary<string, string>(StringComparer.Ordinal);

        #endregion

        #region Constructor

        /// <summary>
        /// The record coordinator receives a lambda instead of the list, so it always reads the
        /// current AllClashResults, which is replaced on every report load.
        /// </summary>
        public MainContext(Autodesk.Revit.DB.View activeView)
        {
            _doc = activeView.Document;
            View3DHolder = new View3DHolder(activeView);
            _licenseStateProvider = new LicenseStateProvider();
            _documentResolver = new DocumentResolver(_doc);
            _reportLoader = new ClashReportLoader();
            _viewNavigationService = new RevitViewNavigationService(_doc);
            _projectionService = new ClashProjectionService(new ClashQueryService());
            _recordCoordinator = new ClashRecordCoordinator(_doc, () => AllClashResults);
            _reidentificationService = new ClashReidentificationService(_documentResolver);
            SortingService = new SortingService();
            SortingService.SortingChanged += OnSortingChanged;

            // The monitor decides which documents count as linked through the coordinator's
            // IsLinkedDocument.
            _documentMonitor = new RevitDocumentMonitor(
                _doc?.Application,
                _doc,
                document => _recordCoordinator.IsLinkedDocument(document));
            _documentMonitor.DocumentChanged += OnDocumentChanged;
            _documentMonitor.HostDocumentClosing += OnHostDocumentClosing;
            _documentMonitor.LinkedDocumentClosing += OnLinkedDocumentClosing;
            _documentMonitor.DocumentOpened += OnDocumentOpened;
            _documentMonitor.SynchronizedWithCentral += OnSynchronizedWithCentral;

            _recordCoordinator.RecordChanged += OnClashRecordChanged;
            _recordCoordinator.RecordsApplied += OnRecordsApplied;

            // Each registered rule becomes a view model that starts in the rule's DefaultState and
            // calls OnSortingChanged when toggled, so toggling a filter rebuilds the projection.
            foreach (var filterRule in ClashRulesRegistry.FilterRules)
            {
                var filterRuleViewModel = new FilterRuleViewModel(filterRule, () => OnSortingChanged(this, EventArgs.Empty))
                {
                    IsActive = filterRule.DefaultState
                };
                AvailableFilters.Add(filterRuleViewModel);
            }
        }

        #endregion

        #region Properties

        public event EventHandler CloseRequested;

        public ObservableCollection<FilterRuleViewModel> AvailableFilters { get; } =
            new ObservableCollection<FilterRuleViewModel>();

        /// <summary>
        /// Keys of records marked done or undone while the MarkedDone rule is inactive; a non-empty
        /// list enables RefreshFiltering, and UpdateSorting clears it.
        /// </summary>
        public List<string> MarkedDoneVisible { get; set; } = new List<string>();

        public bool IsIsolatedState
        {
            get => _isIsolatedState;
            set
            {
                if (_isIsolatedState == value)
                    return;

                _isIsolatedState = value;
                OnPropertyChanged(nameof(IsIsolatedState));
            }
        }

        public SortingService SortingService { get; private set; }

        public View3DHolder View3DHolder { get; private set; }

        /// <summary>
        /// A new command is built on each read of the property. If loading fails, only the pending
        /// comment has been committed and the previous report stays as it was.
        /// </summary>
        public ICommand OpenClashReport =>
            new RelayCommand(() => SafeExecute.Execute(() =>
            {
                var openFileDialog = new OpenFileDialog { Filter = "xml files|*.xml" };
                if (openFileDialog.ShowDialog() != true)
                    return;

                // Committing before the tests are replaced writes the pending edit into the old
                // node and into _sessionUserComments, from where it is reapplied to the new report
                // below.
                CommitSelectedNodeUserComment();

                if (!_reportLoader.TryLoad(openFileDialog.FileName, out var reportSession))
                {
                    MessageBox.Show(Language.GetItem("h27"),
                        MessageBoxIcon.Error);
                    return;
                }

                ClashReportName = reportSession.FileName;
                OnPropertyChanged(nameof(ClashReportName));
                // Must exist before InitializeClashResult runs, since that method uses it for
                // every result.
                _identificationService = new IdentificationService(_doc, reportSession.Units);
                // A fresh SortingService drops the previous report's sort rules; the handler is
                // moved to the new instance.
                ResetSortingService();

                ClashTests = reportSession.Tests;
                // This setter already rebuilds the projection once; the UpdateSorting call below
                // rebuilds it again after records and comments are applied.
                SelectedClashTest = ClashTests.FirstOrDefault();
                AllClashResults = reportSession.AllResults.ToList();
                foreach (var clashResult in AllClashResults)
                {
                    InitializeClashResult(clashResult);
                }

                // Order matters: results are tracked first, then stored records are read, then
                // stored group comments, and session comments last, so edits made in this window
                // win over stored values.
                _recordCoordinator.ReadAll();
                ApplyStoredGroupComments();
                ApplySessionUserComments();

                UpdateSorting();

                // Clears the selection left over from the previous report and reloads the comment
                // buffer as empty.
                SelectedClashNode = null;
                _clashReportPathPrefix = reportSession.PathPrefix;
                SelectedNodeImagePath = null;
                OnPropertyChanged(nameof(SelectedNodeImagePath));
            }));

        public bool IsVisibleTrialVersionMessage =>
            _licenseStateProvider.IsVisibleTrialVersionMessage;

        public bool IsVisibleNoLicenseMessage =>
            _licenseStateProvider.IsVisibleNoLicenseMessage;

        public bool IsLicenseActive => _licenseStateProvider.IsLicenseActive;

        public int TrialPeriodDaysLeft => _licenseStateProvider.TrialPeriodDaysLeft;

        /// <summary>
        /// Enabled only after results were marked done or undone since the last rebuild; running it
        /// rebuilds the projection, which also empties MarkedDoneVisible.
        /// </summary>
        public ICommand RefreshFiltering =>
            new RelayCommand(
                () => SafeExecute.Execute(() => UpdateSorting()),
                _ => MarkedDoneVisible.Count > 0);

        public string ClashReportName { get; set; }

        /// <summary>
        /// Can execute only for a ClashObject whose LinkElementIds is non-null and non-empty; the
        /// selection is run through RenbeRiaEvent.Run and SafeExecute.
        /// </summary>
        public ICommand SelectClashElement =>
            new RelayCommand<ClashObject>(co =>
            {
                RenbeRiaEvent.Run(() =>
                {
                    SafeExecute.Execute(() =>
                    {
                        _viewNavigationService.SelectClashElements(co);
                    });
                });
            }, o =>
            {
                return o is ClashObject { LinkElementIds: not null } co &&
                    co.LinkElementIds.Any();
            });

        /// <summary>
        /// Passes the current IsIsolatedState to IsolateOnView and then flips it, so consecutive
        /// runs alternate; selecting another node resets the state to false. It can execute only
        /// with a 3D view and at least one link element id across the selected result's objects.
        /// </summary>
        public ICommand IsolateElementsOnView =>
            new RelayCommand(() => RenbeRiaEvent.Run(() =>
            {
                SafeExecute.Execute(() =>
                {
                    if (SelectedClashNode is ClashResult selectedClashResult)
                    {
                        _viewNavigationService.IsolateOnView(
                            selectedClashResult,
                            View3DHolder.CurrentView3DWrapper.View3D,
                            IsIsolatedState);
                        IsIsolatedState = !IsIsolatedState;
                        _viewNavigationService.ActivateAndZoom(
                            View3DHolder.CurrentView3DWrapper);
                    }
                });
            }), _ =>
                {
                    return
                        View3DHolder.CurrentView3DWrapper.View3D != null &&
                        SelectedClashNode is ClashResult r &&
                        r.ClashObjects.Sum(co => co.LinkElementIds.Count) > 0;
                });

        /// <summary>
        /// Uses the same can-execute test as isolation but leaves IsIsolatedState unchanged.
        /// </summary>
        public ICommand LocaliseElementsOnView =>
            new RelayCommand(() => RenbeRiaEvent.Run(() =>
            {
                SafeExecute.Execute(() =>
                {
                    if (SelectedClashNode is ClashResult selectedClashResult)
                    {
                        _viewNavigationService.LocaliseOnView(
                            selectedClashResult,
                            View3DHolder.CurrentView3DWrapper.View3D);
                        _viewNavigationService.ActivateAndZoom(
                            View3DHolder.CurrentView3DWrapper);
                    }
                });
            }), _ =>
                {
                    return
                        View3DHolder.CurrentView3DWrapper.View3D != null &&
                        SelectedClashNode is ClashResult r &&
                        r.ClashObjects.Sum(co => co.LinkElementIds.Count) > 0;
                });

        public ObservableCollection<ClashResult> ClashResults => _projectionService.ClashResults;

        public ObservableCollection<ClashGroup> ClashGroups => _projectionService.ClashGroups;

        /// <summary>
        /// The setter replaces null with an empty list; the property is null only before the first
        /// load.
        /// </summary>
        public List<ClashResult> AllClashResults
        {
            get => _allClashResults;
            private set
            {
                _allClashResults = value ?? new List<ClashResult>();
                OnPropertyChanged(nameof(AllClashResults));
            }
        }

        public ObservableCollection<object> HierarchicalClashItems =>
            _projectionService.HierarchicalClashItems;

        public ClashTest[] ClashTests
        {
            get => _clashTests;
            set
            {
                if (_clashTests == value)
                    return;

                _clashTests = value;
                OnPropertyChanged(nameof(ClashTests));
            }
        }

        /// <summary>
        /// Compared by reference. Switching commits the comment, clears the node and rebuilds.
        /// Example: a test whose nodes are [R1, G1, R2] yields initial results [R1, R2] and groups
        /// [G1]; a null test yields null for both, and UpdateSorting then only resets the
        /// projection.
        /// </summary>
        public ClashTest SelectedClashTest
        {
            get => _selectedClashTest;
            set
            {
                if (ReferenceEquals(_selectedClashTest, value))
                    return;

                CommitSelectedNodeUserComment();
                SelectedClashNode = null;

                _selectedClashTest = value;
                _projectionService.Reset();
                _initialClashResults = value?.ClashResults?.OfType<ClashResult>().ToArray();
                _initialClashGroups = value?.ClashResults?.OfType<ClashGroup>().ToArray();

                UpdateSorting();

                OnPropertyChanged(nameof(SelectedClashTest));
            }
        }

        public ClashNode SelectedClashNode
        {
            get => _selectedClashNode;
            set
            {
                if (ReferenceEquals(_selectedClashNode, value))
                    return;

                CommitSelectedNodeUserComment();
                _selectedClashNode = value;
                // The pending edit of the previous node was committed above, so the buffer can be
                // reloaded from the new node.
                _editedUserComment = value?.UserComment;
                _hasPendingCommentEdit = false;

                // Null selection gives a null path; otherwise prefix "P/" and Href "a.png" give
                // "P/a.png".
                SelectedNodeImagePath = value == null ? default : _clashReportPathPrefix + value.Href;
                IsIsolatedState = false;
                OnWhoMarkedDoneChanged((_selectedClashNode as ClashResult)?.WhoMarkedDone);

                OnPropertyChanged(nameof(SelectedNodeImagePath));
                OnPropertyChanged(nameof(SelectedNodeWhoMarkedDone));
                OnPropertyChanged(nameof(SelectedNodeUserComment));
                OnPropertyChanged(nameof(SelectedClashResultDataSavedInLinks));
                OnPropertyChanged(nameof(IsClashNodeSelected));
                OnPropertyChanged(nameof(SelectedClashNode));
            }
        }

        public bool IsClashNodeSelected => SelectedClashNode != null;

        /// <summary>
        /// Setting a group also selects it as the node, but selecting a node directly does not
        /// update this field.
        /// </summary>
        public ClashGroup SelectedClashGroup
        {
            get => _selectedClashGroup;
            set
            {
                if (ReferenceEquals(_selectedClashGroup, value))
                    return;

                _selectedClashGroup = value;
                SelectedClashNode = value;
            }
        }

        public string SelectedNodeImagePath { get; set; }

        public string SelectedNodeWhoMarkedDone { get; set; }

        /// <summary>
        /// The setter only buffers the text. Typing back the node's stored comment clears the
        /// pending flag again, and with no node selected the flag stays false.
        /// </summary>
        public string SelectedNodeUserComment
        {
            get => _editedUserComment;
            set
            {
                if (string.Equals(_editedUserComment, value, StringComparison.Ordinal))
                    return;

                _editedUserComment = value;
                // Ordinal comparison, so a change in letter case alone counts as an edit.
                _hasPendingCommentEdit =
                    SelectedClashNode != null &&
                    !string.Equals(SelectedClashNode.UserComment, value, StringComparison.Ordinal);
                OnPropertyChanged(nameof(SelectedNodeUserComment));
            }
        }

        public List<LinkRecord> SelectedClashResultDataSavedInLinks =>
            (SelectedClashNode as ClashResult)?.DataSavedInLinks;

        /// <summary>
        /// Writes the buffer into the node only when it differs and records it under the node's
        /// Guid. The pending flag is cleared on every path, including when no node is selected.
        /// </summary>
        public void CommitSelectedNodeUserComment()
        {
            var node = SelectedClashNode;
            if (node == null)
            {
                _hasPendingCommentEdit = false;
                return;
            }

            var changed = !string.Equals(node.UserComment, _editedUserComment, StringComparison.Ordinal);
            if (changed)
            {
                node.UserComment = _editedUserComment;
                if (!string.IsNullOrEmpty(node.Guid))
                {
                    _sessionUserComments[node.Guid] = _editedUserComment;
                }
            }

            // A group Guid can appear in several tests or nesting levels. Example: Guid g1 found
            // in two tests gives both groups the new comment, and then the group is saved through
            // the coordinator; results are not saved here.
            if (changed && node is ClashGroup group && !string.IsNullOrEmpty(group.Guid))
            {
                var groupGuid = group.Guid;
                foreach (var candidateGroup in EnumerateGroups(GetReportNodes())
                             .Where(g => string.Equals(g.Guid, groupGuid, StringComparison.Ordinal)))
                {
                    candidateGroup.UserComment = _editedUserComment;
                }

                _recordCoordinator.Save(group, null);
            }

            _hasPendingCommentEdit = false;
        }

        /// <summary>
        /// Collects groups from the report and from the hierarchical projection, leaving out the
        /// selected node while it has a pending edit so stored comments don't replace unsaved text.
        /// </summary>
        private void ApplyStoredGroupComments()
        {
            if (ClashTests == null || ClashTests.Length == 0)
                return;

            var groups = EnumerateGroups(GetReportNodes())
                .Concat(EnumerateGroups(HierarchicalClashItems.OfType<ClashNode>()))
                .Where(group => !_hasPendingCommentEdit || !ReferenceEquals(group, SelectedClashNode))
                .ToList();

            _recordCoordinator.ApplyToGroups(groups);
        }

        /// <summary>
        /// Covers all results and all report groups, nested ones included; an empty stored comment
        /// is written back as null.
        /// </summary>
        private void ApplySessionUserComments()
        {
            if (_sessionUserComments.Count == 0)
                return;

            foreach (var node in AllClashResults.Cast<ClashNode>()
                         .Concat(EnumerateGroups(GetReportNodes())))
            {
                if (node == null ||
                    string.IsNullOrEmpty(node.Guid) ||
                    !_sessionUserComments.TryGetValue(node.Guid, out var comment))
                {
                    continue;
                }

                node.UserComment = string.IsNullOrEmpty(comment) ? null : comment;
            }
        }

        /// <summary>
        /// Top-level nodes of every test; null test arrays or null node lists yield nothing.
        /// </summary>
        private IEnumerable<ClashNode> GetReportNodes() =>
            (ClashTests ?? Array.Empty<ClashTest>())
            .SelectMany(test => test.ClashResults ?? new List<ClashNode>());

        /// <summary>
        /// Depth-first, each group before its nested groups; results are skipped without
        /// descending. Example: [G1{R1, G2{G3}}, R2] yields G1, G2, G3.
        /// </summary>
        private static IEnumerable<ClashGroup> EnumerateGroups(IEnumerable<ClashNode> nodes)
        {
            foreach (var node in nodes ?? Array.Empty<ClashNode>())
            {
                if (node is not ClashGroup group)
                    continue;

                yield return group;
                foreach (var childGroup in EnumerateGroups(group.ClashResults))
                {
                    yield return childGroup;
                }
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Commits the pending comment first, because the rebuild can drop the selected node from
        /// the shown collections.
        /// </summary>
        public void UpdateSorting()
        {
            CommitSelectedNodeUserComment();

            if (_initialClashResults is null)
            {
                _projectionService.Reset();
                RaiseProjectionChanged();
                return;
            }

            // The include predicates of the rules whose IsActive is false are passed to Rebuild;
            // active rules add none.
            var includePredicates = AvailableFilters
                .Where(f => !f.IsActive)
                .Select(f => f.FilterRule.IncludePredicate)
                .ToList();

            _projectionService.Rebuild(
                _initialClashResults,
                _initialClashGroups,
                includePredicates,
                SortingService.GetSortRules());

            RaiseProjectionChanged();

            // Делаем перерисовку кнопки Показать скрытые
            MarkedDoneVisible.Clear();
            // The projection now reflects current done states, so the list of pending marks is
            // emptied.
            OnPropertyChanged(nameof(MarkedDoneVisible));
        }

        /// <summary>
        /// Repeat calls return at once. The coordinator and sorting handlers are removed directly,
        /// while the monitor's handlers are detached and the monitor disposed inside
        /// RenbeRiaEvent.Run with SafeExecute.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;
            CommitSelectedNodeUserComment();
            SortingService.SortingChanged -= OnSortingChanged;
            _recordCoordinator.RecordChanged -= OnClashRecordChanged;
            _recordCoordinator.RecordsApplied -= OnRecordsApplied;
            RenbeRiaEvent.Run(() =>
            {
                SafeExecute.Execute(() =>
                {
                    _documentMonitor.DocumentChanged -= OnDocumentChanged;
                    _documentMonitor.HostDocumentClosing -= OnHostDocumentClosing;
                    _documentMonitor.LinkedDocumentClosing -= OnLinkedDocumentClosing;
                    _documentMonitor.DocumentOpened -= OnDocumentOpened;
                    _documentMonitor.SynchronizedWithCentral -= OnSynchronizedWithCentral;
                    _documentMonitor.Dispose();
                });
            });
        }

        /// <summary>
        /// The old instance is unsubscribed before replacement so its events no longer trigger
        /// UpdateSorting; the notification lets bindings switch to the new instance.
        /// </summary>
        private void ResetSortingService()
        {
            SortingService.SortingChanged -= OnSortingChanged;
            SortingService = new SortingService();
            SortingService.SortingChanged += OnSortingChanged;
            OnPropertyChanged(nameof(SortingService));
        }

        private void RaiseProjectionChanged()
        {
            OnPropertyChanged(nameof(ClashResults));
            OnPropertyChanged(nameof(ClashGroups));
            OnPropertyChanged(nameof(HierarchicalClashItems));
        }

        /// <summary>
        /// The point is converted only when the result has Pos3f; elements are then looked up and
        /// the result is registered with the coordinator.
        /// </summary>
        private void InitializeClashResult(ClashResult clashResult)
        {
            var pos = clashResult.ClashPoint?.Pos3f;
            if (pos != null)
                clashResult.PointInternalUnits = _identificationService.GetPointInternalUnits(pos);

            _identificationService.FindElementsInDocument(clashResult);
            _recordCoordinator.Track(clashResult);
        }

        /// <summary>Host document is closing while the brasalix is open.</summary>
        private void OnHostDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            try
            {
                // An exception from the window's handler is caught and dropped, so it never leaves
                // the host's closing event.
                CloseRequested?.Invoke(this, EventArgs.Empty);
            }
            catch
            {
            }
        }

        /// <summary>Linked model is closing while the brasalix is open.</summary>
        private void OnLinkedDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            try
            {
                // Records are re-read and all clash objects reidentified later through
                // RunOnIdling, not inside the closing event.
                _documentMonitor.RunOnIdling(() =>
                {
                    _recordCoordinator.ReadAll();
                    ReidentifyAllClashObjects();
                });
            }
            catch
            {
            }
        }

        /// <summary>Linked model opened while the brasalix is already open.</summary>
        private void OnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            // Ignores events after disposal, before storage is initialized or without a document.
            if (_disposed || !_recordCoordinator.IsStorageInitialized || e.Document == null)
                return;
            // Only documents whose path is a link path of the host cause a re-read.
            if (!_documentResolver.IsLinkPathOfHost(e.Document.PathName))
                return;

            _documentMonitor.RunOnIdling(() =>
            {
                _recordCoordinator.ReadAll();
                ReidentifyAllClashObjects();
            });
        }

        private void OnSynchronizedWithCentral(object sender, DocumentSynchronizedWithCentralEventArgs e)
        {
            // Only successful synchronizations of a document the coordinator has registered are
            // handled; the re-read records then feed a full projection rebuild.
            if (e.Status != RevitAPIEventStatus.Succeeded || e.Document == null ||
                !_recordCoordinator.IsStorageInitialized)
            {
                return;
            }

            if (!_recordCoordinator.IsRegistered(e.Document)) return;

            _documentMonitor.RunOnIdling(() =>
            {
                _recordCoordinator.ReadAll();
                UpdateSorting();
            });
        }

        private void OnDocumentChanged(object sender, DocumentChange change)
        {
            // Changes arriving while the coordinator reports storage modification processing are
            // ignored.
            if (_disposed || _recordCoordinator.IsStorageModificationProcessing)
                return;

            if (change.IsHostDocument)
            {
                // Exceptions here and in the linked branch are caught and dropped, so they do not
                // propagate into the monitor's event.
                try
                {
                    ProcessHostDocumentChange(change);
                }
                catch
                {
                }
            }
            else if (change.IsLinkedDocument)
            {
                try
                {
                    ProcessLinkedDocumentChange(change);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// An added or modified link type or instance triggers a full reidentification, record
        /// re-read and hierarchy rebuild. Otherwise storage changes are applied and only results
        /// touching the changed ids are reidentified. Both paths pass the changes to View3DHolder.
        /// </summary>
        private void ProcessHostDocumentChange(DocumentChange change)
        {
            var linkStructureChanged = change.AddedOrModified.Any(id =>
            {
                var e = _doc.GetElement(id);
                return e is RevitLinkType || e is RevitLinkInstance;
            });
            if (linkStructureChanged)
            {
                ReidentifyAllClashObjects();
                _recordCoordinator.ReadAll();
                _projectionService.RebuildHierarchy();
                OnPropertyChanged(nameof(HierarchicalClashItems));
            }
            else
            {
                // Deleted elements can no longer be fetched, so deletions are matched against the
                // coordinator's known storage ids instead of checked by type.
                var dataStorageChanged =
                    change.AddedOrModified.Any(id => _doc.GetElement(id) is Autodesk.Revit.DB.ExtensibleStorage.DataStorage) ||
                    change.Deleted.Any(id => _recordCoordinator.DataStorageIds.Contains(id));
                if (dataStorageChanged)
                {
                    _recordCoordinator.ApplyDocumentChanges(
                        _doc, change.AddedOrModified, change.Deleted);
                }

                _reidentificationService.ReidentifyAffected(
                    _identificationService, AllClashResults, _doc, change.ChangedIds);
            }

            View3DHolder.HandleDocumentChanges(change.Added, change.Modified, change.Deleted);
        }

        /// <summary>
        /// Same split as for the host: a full re-read when the link is new to the coordinator or
        /// its own link structure changed, otherwise incremental record updates and
        /// reidentification of results touching the changed ids.
        /// </summary>
        private void ProcessLinkedDocumentChange(DocumentChange change)
        {
            if (_identificationService == null)
                return;

            var linkDocument = change.Document;

            // A link document the coordinator has not registered yet needs its records read before
            // objects can be matched.
            if (!_recordCoordinator.IsRegistered(linkDocument))
            {
                _recordCoordinator.ReadAll();
                ReidentifyAllClashObjects();
                return;
            }

            var linkStructureChanged = change.AddedOrModified.Any(id =>
            {
                var e = linkDocument.GetElement(id);
                return e is RevitLinkInstance || e is RevitLinkType;
            });
            if (linkStructureChanged)
            {
                _recordCoordinator.ReadAll();
                ReidentifyAllClashObjects();
                return;
            }

            _recordCoordinator.ApplyDocumentChanges(
                linkDocument, change.AddedOrModified, change.Deleted);
            _reidentificationService.ReidentifyAffected(
                _identificationService, AllClashResults, linkDocument, change.ChangedIds);
        }

        private void ReidentifyAllClashObjects()
        {
            _reidentificationService.ReidentifyAll(_identificationService, AllClashResults);
        }

        /// <summary>
        /// Updates the done-by text from the changed record, then maintains MarkedDoneVisible while
        /// the MarkedDone rule is inactive. Example: marking key k1 done gives ["k1"] and enables
        /// RefreshFiltering; undoing it removes k1, and removing an absent key does nothing.
        /// </summary>
        private void OnClashRecordChanged(object sender, ClashRecordChangedEventArgs e)
        {
            OnWhoMarkedDoneChanged(e.WhoMarkedDone);

            var markedDoneFilter = AvailableFilters
                .FirstOrDefault(f => f.FilterRule.Id == "MarkedDone");
            if (markedDoneFilter != null && !markedDoneFilter.IsActive)
            {
                if (e.IsMarkedDone)
                {
                    MarkedDoneVisible.Add(e.Key);
                }
                else
                {
                    MarkedDoneVisible.Remove(e.Key);
                }

                OnPropertyChanged(nameof(MarkedDoneVisible));
            }
        }

        private void OnRecordsApplied(object sender, EventArgs e)
        {
            RefreshSelectedNodeData();
        }

        private void OnSortingChanged(object sender, EventArgs e)
        {
            UpdateSorting();
        }

        /// <summary>
        /// Reloads the comment buffer only when no edit is pending, so applying records never
        /// discards unsaved text.
        /// </summary>
        private void RefreshSelectedNodeData()
        {
            OnWhoMarkedDoneChanged((SelectedClashNode as ClashResult)?.WhoMarkedDone);
            if (!_hasPendingCommentEdit)
            {
                _editedUserComment = SelectedClashNode?.UserComment;
                OnPropertyChanged(nameof(SelectedNodeUserComment));
            }

            OnPropertyChanged(nameof(SelectedClashResultDataSavedInLinks));
        }

        /// <summary>
        /// Null or empty gives a null display value; otherwise the localized prefix is joined with
        /// the name.
        /// </summary>
        private void OnWhoMarkedDoneChanged(string whoMarkedDone)
        {
            SelectedNodeWhoMarkedDone = string.IsNullOrEmpty(whoMarkedDone)
                ? default
                : Language.GetItem("h11") + whoMarkedDone;
            OnPropertyChanged(nameof(SelectedNodeWhoMarkedDone));
        }

        #endregion
    }
}
