/*
 * Backs the main window of a tool that copies elements between open Revit documents through two
 * tabs, a general tab and a model-elements tab, each keeping its tree, search, link-instance and
 * target-document state in its own ElementsTabContext. The constructor reads sources and open
 * documents through ReadService, restores tab settings and saved sets, and subscribes to document
 * opened and closed events that rebuild the lists on the view's dispatcher. Choosing a source
 * fills that tab's tree, the start commands hand checked items and selected targets to
 * CopyService, and its CopyingFinished event re-enables the inputs and shows the log.
 */
using ModPlusAPI.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using mprCopyElementsToOpenDocuments.Copying.Services;
using mprCopyElementsToOpenDocuments.Helpers;
using mprCopyElementsToOpenDocuments.Models;
using mprCopyElementsToOpenDocuments.Models.Interfaces;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridCell = System.Windows.Controls.DataGridCell;
using FrameworkElement = System.Windows.FrameworkElement;
using ListBox = System.Windows.Controls.ListBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using TextBox = System.Windows.Controls.TextBox;
using TreeView = System.Windows.Controls.TreeView;
using Window = System.Windows.Window;
#pragma warning disable SA1202

namespace mprCopyElementsToOpenDocuments.ViewModels
{
    /// <summary>
    /// ViewModel for MainView
    /// </summary>
    public class MainViewModel : ObservableObject
    {
        /// <summary>
        /// Supplies element sources, documents, link instances, browser groups and the active UI
        /// document; every tree the view shows is built from its results.
        /// </summary>
        private readonly ReadService _readService;
        /// <summary>
        /// One instance for the window's lifetime; its CopyingFinished event is subscribed once in
        /// the constructor and is the only place the inputs are re-enabled after a copy.
        /// </summary>
        private readonly CopyService _copyService;
        /// <summary>
        /// Persists tab settings and the set list under fixed keys (GeneralTabSettings,
        /// ModelElementsTabSettings, Sets) that the constructor reads back and the close command
        /// writes.
        /// </summary>
        private readonly ModPlusAPI.Services.UserSettingsService _userSettingsService;
        /// <summary>
        /// Owner of dialogs and the log window, hidden while picking from a link, and its
        /// dispatcher runs the document event handlers.
        /// </summary>
        private readonly Views.MainView _mainView;
        private readonly UIApplication _uiApplication;

        /// <summary>
        /// Backing field for SelectedSet; it is assigned directly after saving a new set so that
        /// ApplySet does not run over the checks the set was just filled from.
        /// </summary>
        private Set _selectedSet;

        /// <summary>
        /// Per-tab state holders; the flag is false for the general tab and true for the
        /// model-elements tab, and the search, check and target-document commands are forwarded to
        /// them.
        /// </summary>
        private readonly ElementsTabContext _generalElementsTab;
        private readonly ElementsTabContext _modelElementsTab;

        private TabSettings _elementsTabSettings;
        private TabSettings _modelElementsTabSettings;

        /// <summary>
        /// True while no copy runs; StartCopying sets it false and OnCopyingFinished sets it back.
        /// </summary>
        private bool _isChangeableFieldsEnabled = true;

        /// <summary>
        /// Master list of every source read at start or opened later; ElementSources and
        /// ElementSourcesModelElements are rebuilt from it, filtered by ShowLinkedFiles, and
        /// invalid entries are pruned from it on each refill.
        /// </summary>
        private readonly List<IElementSource> _allElementSources = new List<IElementSource>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModel"/> class.
        /// </summary>
        /// <param name="uiApplication">The revit ui application</param>
        /// <param name="mainView">The main view</param>
        public MainViewModel(UIApplication uiApplication, Views.MainView mainView)
        {
            _userSettingsService = new ModPlusAPI.Services.UserSettingsService(ModPlusConnector.Instance.Name);

            // A missing stored value yields a fresh TabSettings, so both tab settings start
            // non-null.
            _elementsTabSettings = _userSettingsService.Get<TabSettings>("GeneralTabSettings") ?? new TabSettings();
            _modelElementsTabSettings = _userSettingsService.Get<TabSettings>("ModelElementsTabSettings") ?? new TabSettings();
            _mainView = mainView;
            _uiApplication = uiApplication;
            _readService = new ReadService(uiApplication);
            _copyService = new CopyService();
            // Subscribed before any copy can start, so the inputs disabled by a start command are
            // re-enabled when the service reports completion.
            _copyService.CopyingFinished += OnCopyingFinished;
            Documents = new ObservableCollection<RevitDocument>();

            ElementSources = new ObservableCollection<IElementSource>();
            ElementSourcesModelElements = new ObservableCollection<IElementSource>();

            _generalElementsTab = new ElementsTabContext(false);
            _modelElementsTab = new ElementsTabContext(true);

            // The master source list has to be filled before RefillElementSources, which builds
            // the two bound lists from it.
            foreach (var elementSource in _readService.GetElementSources())
            {
                _allElementSources.Add(elementSource);
            }

            // Documents is still empty here, so only the source lists are built; the later
            // ShowHideLinkedFiles call repeats the refill once documents are loaded.
            RefillElementSources();

            // Documents
            var docs = _readService.GetAllDocuments();
            // Documents are listed alphabetically by title, e.g. A, B, C, whatever order
            // ReadService returns them in.
            foreach (var rDocument in docs.OrderBy(d => d.Title))
            {
                Documents.Add(rDocument);
            }

            // Both tabs start with an empty list of previously selected titles, so no target
            // document is preselected.
            _generalElementsTab.RefillTargetDocuments(Documents, new List<string>());
            _modelElementsTab.RefillTargetDocuments(Documents, new List<string>());

            var setsCollection = new ObservableCollection<Set>();

            // A missing Sets value gives an empty list rather than null, so Sets always exists.
            var sets = _userSettingsService.Get<List<Set>>("Sets") ?? new List<Set>();
            foreach (Set set in sets)
                setsCollection.Add(set);

            Sets = setsCollection;
            // Runs RefillElementSources again, now with Documents filled, which also drops any
            // document that already reports itself invalid.
            ShowHideLinkedFiles();

            // The handlers are subscribed on the Revit application and are removed when the view
            // closes.
            uiApplication.Application.DocumentClosed += OnDocumentClosed;
            uiApplication.Application.DocumentOpened += OnDocumentOpened;
        }

        /// <summary>
        /// Data sources: host document or link documents. It used as primary source of selected elements. 
        /// </summary>
        public ObservableCollection<IElementSource> ElementSources { get; }

        /// <summary>
        /// Data sources: host document or link documents. It used as primary source of selected (inserted) model elements from any document. 
        /// </summary>
        public ObservableCollection<IElementSource> ElementSourcesModelElements { get; }

        /// <summary>
        /// Link instances
        /// </summary>
        public ObservableCollection<LinkInstanceItem> LinkInstances => _modelElementsTab.LinkInstances;

        /// <summary>
        /// Link instances
        /// </summary>
        public LinkInstanceItem SelectedLinkInstance
        {
            // The link instance list and selection live in the model-elements tab context; this
            // property only forwards the value and raises the change notification.
            get => _modelElementsTab.SelectedLinkInstance;
            set
            {
                _modelElementsTab.SelectedLinkInstance = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set visible of link instances selection (visible if is link document selected)
        /// </summary>
        public bool IsLinkInstancesVisible => _modelElementsTab.IsLinkInstancesVisible;

        /// <summary>
        /// Link instances
        /// </summary>
        public ObservableCollection<LinkInstanceItem> LinkInstancesGeneral => _generalElementsTab.LinkInstances;

        /// <summary>
        /// Link instances
        /// </summary>
        public LinkInstanceItem SelectedLinkInstanceGeneral
        {
            // General-tab mirror of SelectedLinkInstance; ProcessSelectedLinkInstanceGeneral reads
            // it with SelectedSource to choose the link document and its transform.
            get => _generalElementsTab.SelectedLinkInstance;
            set
            {
                _generalElementsTab.SelectedLinkInstance = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set visible of link instances selection (visible if is link document selected)
        /// </summary>
        public bool IsLinkInstancesVisibleGeneral => _generalElementsTab.IsLinkInstancesVisible;

        /// <summary>
        /// It show text for 'Selection elements`n from model window' button
        /// </summary>
        public string SelectionButtonText =>
            SelectedSourceModelElements is LinkDocumentSource
                ? Language.GetItem("selectFromLink")
                : Language.GetItem("selectedInModel");

        /// <summary>
        /// Selected host document in 'from' list
        /// </summary>
        public IElementSource SelectedSource
        {
            // Setting the source does not load elements; ProcessSelectedDocumentCommand does that.
            // The setter also raises IsEnabledSetSelection and FromDocument so bindings that
            // depend on the general tab context re-read them.
            get => _generalElementsTab.SelectedSource;
            set
            {
                _generalElementsTab.SelectedSource = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsEnabledSetSelection));
                OnPropertyChanged(nameof(FromDocument));
            }
        }

        /// <summary>
        /// Selected document for browsing model elements. Has visible opening document if not null.
        /// </summary>
        public IElementSource SelectedSourceModelElements
        {
            // Only FromDocumentModelElements is raised here; SelectionButtonText is raised by
            // ProcessSelectedDocumentModelElements once the tree for the source is loaded.
            get => _modelElementsTab.SelectedSource;
            set
            {
                _modelElementsTab.SelectedSource = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FromDocumentModelElements));
            }
        }

        /// <summary>
        /// Tab settings
        /// </summary>
        public TabSettings GeneralTabSettings
        {
            // OnClosedCommand writes whatever object this holds, so edits made through the bound
            // instance's own properties are saved along with it.
            get => _elementsTabSettings;
            set
            {
                _elementsTabSettings = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Tab settings
        /// </summary>
        public TabSettings ModelElementsTabSettings
        {
            get => _modelElementsTabSettings;
            set
            {
                _modelElementsTabSettings = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Sets (list)
        /// </summary>
        public ObservableCollection<Set> Sets { get; }

        /// <summary>
        /// Set enable for controls (textboxes etc)
        /// </summary>
        public bool IsChangeableFieldsEnabled
        {
            get => _isChangeableFieldsEnabled;
            set
            {
                // Equal values are ignored, so no notification is raised when the flag is set to
                // its current value.
                if (_isChangeableFieldsEnabled == value)
                    return;
                _isChangeableFieldsEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selected set
        /// </summary>
        public Set SelectedSet
        {
            get => _selectedSet;
            set
            {
                // Reference comparison: selecting the same set object again does not reapply it,
                // while a different object with the same content does.
                if (ReferenceEquals(_selectedSet, value))
                    return;

                _selectedSet = value;
                OnPropertyChanged();

                // Null, e.g. after a set is removed, only clears the selection and leaves the
                // tree's checks as they are.
                if (value != null)
                    ApplySet(value);
            }
        }

        /// <summary>
        /// Enable for set selection. Must have from document.
        /// </summary>
        public bool IsEnabledSetSelection => FromDocument != null;

        /// <summary>
        /// Add new set
        /// </summary>
        public ICommand SaveAsNewSetCommand => new RelayCommand(() => SafeExecute.ExecuteAsync(async () =>
        {
            // Input name
            string name = await DialogManager.ShowInputAsync(
                _mainView,
                Language.GetItem("h31"),
                null,
                new MetroDialogSettings { AffirmativeButtonText = Language.GetCommonItem("accept"), NegativeButtonText = Language.GetCommonItem("cancel") });

            if (string.IsNullOrEmpty(name))
            {
                // Если имя не верное, то просто выходим - Это ни к чему не приведёт
                return;
            }

            // The new set takes the general tab's current checks, is appended to Sets, and becomes
            // selected through the field so ApplySet is skipped; the notification then lets the
            // view show the selection.
            var set = new Set { Name = name };
            FillSet(set);
            Sets.Add(set);
            _selectedSet = set;
            OnPropertyChanged(nameof(SelectedSet));
        }), _ => FromDocument != null);

        /// <summary>
        /// Save selected set
        /// </summary>
        public ICommand SaveSelectedSetCommand => new RelayCommand(() => SafeExecute.Execute(() => FillSet(SelectedSet)), _ => SelectedSet != null && FromDocument != null);

        /// <summary>
        /// Export selected set
        /// </summary>
        public ICommand ExportSelectedSetCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // The set name becomes the default file name after invalid characters are replaced,
            // e.g. a set named A/B is offered as A_B.xml.
            var fileName = ReplaceInvalidChars(SelectedSet.Name);

            // Save file
            var saveDlg = new Microsoft.Win32.SaveFileDialog
            {
                FileName = fileName + ".xml",
                OverwritePrompt = true,
                AddExtension = true,
                DefaultExt = ".xml"
            };
            // ShowDialog returns bool?, so only an explicit true, a confirmed path, writes the
            // file; cancelling saves nothing.
            if (saveDlg.ShowDialog() == true)
            {
                _userSettingsService.SetToFile(saveDlg.FileName, SelectedSet);
            }
        }), _ => SelectedSet != null);

        /// <summary>
        /// Import sets
        /// </summary>
        public ICommand ImportSetsCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // Several XML files can be chosen at once and each is read on its own.
            var openDlg = new Microsoft.Win32.OpenFileDialog
            {
                Multiselect = true,
                Filter = "XML|*.xml"
            };
            if (openDlg.ShowDialog() == true)
            {
                foreach (var fileName in openDlg.FileNames)
                {
                    try
                    {
                        // Each file is read as a Set stored under the Set name; a file that throws
                        // while reading is skipped by the empty catch and the remaining files are
                        // still processed.
                        var set = _userSettingsService.GetFromFile<Set>(fileName, "Set");
                        // Only sets with a name and at least one item are added; each accepted set
                        // is selected in turn, so the set from the last accepted file is the one
                        // applied to the tree.
                        if (set != null && !string.IsNullOrEmpty(set.Name) && set.Items.Any())
                        {
                            Sets.Add(set);
                            SelectedSet = set;
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
        }));

        /// <summary>
        /// Remove selected set
        /// </summary>
        public ICommand RemoveSelectedSetCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // Setting SelectedSet to null after removal skips ApplySet, so the checks made from
            // the removed set stay in the tree.
            Sets.Remove(SelectedSet);
            SelectedSet = null;
        }), _ => SelectedSet != null);

        /// <summary>
        /// Show/hide linked files
        /// </summary>
        public bool ShowLinkedFiles
        {
            // Read from the user config file on every access with true as the default, so the
            // value is not cached in this class.
            get => new ModPlusAPI.UserConfigFileUtils(ModPlusConnector.Instance).GetValue(true, nameof(ShowLinkedFiles));
            set
            {
                // The value is stored before the refill because RefillElementSources reads
                // ShowLinkedFiles again and must see the new value.
                new ModPlusAPI.UserConfigFileUtils(ModPlusConnector.Instance).SetValue(value, nameof(ShowLinkedFiles));
                OnPropertyChanged();
                ShowHideLinkedFiles();
            }
        }

        /// <summary>
        /// On view closed
        /// </summary>
        public ICommand OnClosedCommand => new RelayCommand(() =>
        {
            // Like the other command properties here, each read builds a new RelayCommand.
            // Settings and sets are written first, then the document event handlers are removed so
            // the closed view stops receiving application events.
            SafeExecute.Execute(() =>
            {
                _userSettingsService.Set(GeneralTabSettings, "GeneralTabSettings");
                _userSettingsService.Set(ModelElementsTabSettings, "ModelElementsTabSettings");

                // Sets are stored as a list copy of the observable collection.
                _userSettingsService.Set(Sets.ToList(), "Sets");

                _uiApplication.Application.DocumentClosed -= OnDocumentClosed;
                _uiApplication.Application.DocumentOpened -= OnDocumentOpened;
            });
        });

        /// <summary>
        /// Process selected document
        /// </summary>
        public ICommand ProcessSelectedDocumentCommand => new RelayCommand(ProcessSelectedDocument);

        /// <summary>
        /// Process selected document
        /// </summary>
        public ICommand ProcessSelectedDocumentModelElementsCommand => new RelayCommand(ProcessSelectedDocumentModelElements);

        /// <summary>
        /// Refresh (recreate) instances for model elements tab
        /// </summary>
        public ICommand ProcessSelectedLinkInstanceCommand => new RelayCommand(ProcessSelectedLinkInstance);

        /// <summary>
        /// Refresh (recreate) instances for general tab
        /// </summary>
        public ICommand ProcessSelectedLinkInstanceGeneralCommand => new RelayCommand(ProcessSelectedLinkInstanceGeneral);

        /// <summary>
        /// Select link instance in host document
        /// </summary>
        public ICommand SelectLinkInstanceCommand => new RelayCommand(SelectLinkInstance, CanSelectLinkInstance);

        /// <summary>
        /// Select link instance in host document
        /// </summary>
        public ICommand SelectLinkInstanceGeneralCommand => new RelayCommand(SelectLinkInstanceGeneral, CanSelectLinkInstanceGeneral);

        /// <summary>
        /// Expand all items in dataGrid
        /// </summary>
        public ICommand ExpandAllCommand => _generalElementsTab.ExpandAllCommand;

        /// <summary>
        /// Collapse all items in dataGrid
        /// </summary>
        public ICommand CollapseAllCommand => _generalElementsTab.CollapseAllCommand;

        /// <summary>
        /// Check all items in dataGrid
        /// </summary>
        public ICommand CheckAllCommand => _generalElementsTab.CheckAllCommand;

        /// <summary>
        /// Uncheck all items in dataGrid
        /// </summary>
        public ICommand UncheckAllCommand => _generalElementsTab.UncheckAllCommand;
        
        /// <summary>
        /// Expand all items in dataGrid
        /// </summary>
        public ICommand ExpandAllModelElementsCommand => _modelElementsTab.ExpandAllCommand;

        /// <summary>
        /// Collapse all items in dataGrid
        /// </summary>
        public ICommand CollapseAllModelElementsCommand => _modelElementsTab.CollapseAllCommand;

        /// <summary>
        /// Check all items in dataGrid
        /// </summary>
        public ICommand CheckAllModelElementsCommand => _modelElementsTab.CheckAllCommand;

        /// <summary>
        /// Uncheck all items in dataGrid
        /// </summary>
        public ICommand UncheckAllModelElementsCommand => _modelElementsTab.UncheckAllCommand;

        /// <summary>
        /// Add in model elements tab selected from model
        /// </summary>
        public ICommand CheckSelectedFromModelCommand => new RelayCommand(CheckSelectedFromModel, CanCheckSelectedFromModel);

        /// <summary>
        /// Start elements copy
        /// </summary>
        public ICommand StartCopyingCommand => new RelayCommand(() => RenbeRiaEvent.Run(() => SafeExecute.Execute(StartCopying)), CanStartCopying);

        /// <summary>
        /// Start elements copy
        /// </summary>
        public ICommand StartCopyingModelElementsCommand => new RelayCommand(() => RenbeRiaEvent.Run(() => SafeExecute.Execute(StartCopyingModelElements)), CanStartCopyingModelElements);

        /// <summary>
        /// Only used in general tab label
        /// </summary>
        public string SearchString
        {
            get => _generalElementsTab.SearchString;
            set
            {
                _generalElementsTab.SearchString = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only used in model elements tab label
        /// </summary>
        public string SearchStringModelElements
        {
            get => _modelElementsTab.SearchString;
            set
            {
                _modelElementsTab.SearchString = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only used in general tab label
        /// </summary>
        public bool SearchUseRegex
        {
            get => _generalElementsTab.SearchUseRegex;
            set
            {
                _generalElementsTab.SearchUseRegex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only used in model elements tab label
        /// </summary>
        public bool SearchUseRegexModelElements
        {
            get => _modelElementsTab.SearchUseRegex;
            set
            {
                _modelElementsTab.SearchUseRegex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Filled browser elements tree
        /// </summary>
        public ObservableCollection<IBrowserItem> GeneralGroups => _generalElementsTab.Groups;
        
        /// <summary>
        /// Filled model elements browser tree
        /// </summary>
        public ObservableCollection<IBrowserItem> ModelElementsGroups => _modelElementsTab.Groups;

        /// <summary>
        /// Open documents
        /// </summary>
        public ObservableCollection<RevitDocument> Documents { get; }

        /// <summary>
        /// Selected of host document in 'from' list
        /// </summary>
        public RevitDocument FromDocument
        {
            get => _generalElementsTab.FromDocument;
            set
            {
                _generalElementsTab.FromDocument = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsEnabledSetSelection));
            }
        }

        /// <summary>
        /// Model document to get elements from
        /// </summary>
        public RevitDocument FromDocumentModelElements
        {
            get => _modelElementsTab.FromDocument;
            set
            {
                _modelElementsTab.FromDocument = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// To documents
        /// </summary>
        public ObservableCollection<RevitDocument> ToDocuments => _generalElementsTab.TargetDocuments;
        
        /// <summary>
        /// To documents
        /// </summary>
        public ObservableCollection<RevitDocument> ToDocumentsModelElements => _modelElementsTab.TargetDocuments;

        /// <summary>
        /// Select all documents in list
        /// </summary>
        public ICommand SelectAllToDocumentsCommand => _generalElementsTab.SelectAllTargetDocumentsCommand;

        /// <summary>
        /// Unselect all documents in list
        /// </summary>
        public ICommand UnselectAllToDocumentsCommand => _generalElementsTab.UnselectAllTargetDocumentsCommand;

        /// <summary>
        /// Select all documents in list
        /// </summary>
        public ICommand SelectAllToDocumentsModelElementsCommand => _modelElementsTab.SelectAllTargetDocumentsCommand;

        /// <summary>
        /// Unselect all documents in list
        /// </summary>
        public ICommand UnselectAllToDocumentsModelElementsCommand => _modelElementsTab.UnselectAllTargetDocumentsCommand;

        /// <summary>
        /// Search command
        /// </summary>
        public ICommand SearchCommand => _generalElementsTab.SearchCommand;

        /// <summary>
        /// Search
        /// </summary>
        public ICommand SearchKeyDownCommand => _generalElementsTab.SearchKeyDownCommand;

        /// <summary>
        /// Search command
        /// </summary>
        public ICommand SearchModelElementsCommand => _modelElementsTab.SearchCommand;

        /// <summary>
        /// Search
        /// </summary>
        public ICommand SearchKeyDownModelElementsCommand => _modelElementsTab.SearchKeyDownCommand;

        /// <summary>
        /// Checked event
        /// </summary>
        public ICommand BrowserItemCheckStatusChangedCommand => new RelayCommand<MultiBindingValues>(objects => SafeExecute.Execute(() =>
        {
            // Values[0] is the item whose check box changed and Values[1] must be an
            // IList<object>; when the changed item is in that list, its state is copied to the
            // other items of the same type. Example: with three BrowserItems in the list, checking
            // one checks the other two.
            if (objects.Values[0] is BrowserItem biFiltered)
            {
                var parentsList = ((IList<object>)objects.Values[1]).OfType<BrowserItem>().ToList();

                if (parentsList.Contains(biFiltered))
                {
                    foreach (var browserItem in parentsList.Where(i => i != biFiltered))
                    {
                        browserItem.Checked = biFiltered.Checked;
                    }
                }
            }
            else if (objects.Values[0] is BrowserGroup bgFilter)
            {
                // Same propagation for groups; entries of other types in the list are filtered out
                // by OfType.
                var parentsList = ((IList<object>)objects.Values[1]).OfType<BrowserGroup>().ToList();

                if (parentsList.Contains(bgFilter))
                {
                    foreach (var browserItem in parentsList.Where(i => i != bgFilter))
                    {
                        browserItem.Checked = bgFilter.Checked;
                    }
                }
            }
            else if (objects.Values[0] is GeneralItemsGroup gigFilter)
            {
                // Same propagation for general item groups.
                var parentsList = ((IList<object>)objects.Values[1]).OfType<GeneralItemsGroup>().ToList();

                if (parentsList.Contains(gigFilter))
                {
                    foreach (var browserItem in parentsList.Where(i => i != gigFilter))
                    {
                        browserItem.Checked = gigFilter.Checked;
                    }
                }
            }
        }));

        /// <summary>
        /// Loads the general tab for the chosen source. A link source refills the instance list
        /// and, when it has entries, selects the first and loads its elements; the host document is
        /// read directly. Afterwards the target list is rebuilt, keeping previously selected
        /// titles, and the current search is reapplied.
        /// </summary>
        private void ProcessSelectedDocument()
        {
            Logger.Instance.Clear();
            LinkInstancesGeneral.Clear();
            SelectedLinkInstanceGeneral = null;
            switch (SelectedSource)
            {
                case LinkDocumentSource linkSource:
                {
                    foreach (LinkInstanceItem linkInstanceItem in _readService.GetLinkInstances(linkSource))
                        LinkInstancesGeneral.Add(linkInstanceItem);

                    if (LinkInstancesGeneral.Any())
                    {
                        SelectedLinkInstanceGeneral = LinkInstancesGeneral.First();

                        ProcessSelectedLinkInstanceGeneral();
                    }

                    OnPropertyChanged(nameof(IsLinkInstancesVisibleGeneral));
                    break;
                }
                case HostDocumentSource hostSource:
                {
                    // The host document is not transformed, so Transform.Identity is used; link
                    // documents use the chosen instance's transform instead.
                    var rDocument = new RevitDocument(hostSource.Document, Transform.Identity);
                    var rvtTypes = _readService.GetAllRevitElementTypes(rDocument);
                    var rvtElements = _readService.GetAllRevitElements(rDocument);
                    var families = _readService.GetAllFamilyElements(rDocument);
                    var viewsAndSheets = _readService.GetSheetsGroup(rDocument);

                    _generalElementsTab.ClearGroups();
                    // The views and sheets group is added only when it has display items and then
                    // comes first; types, elements and families follow in that order.
                    if (viewsAndSheets.DisplayItems.Any())
                        _generalElementsTab.AddGroup(viewsAndSheets);
                    _generalElementsTab.AddGroup(rvtTypes);
                    _generalElementsTab.AddGroup(rvtElements);
                    _generalElementsTab.AddGroup(families);

                    OnPropertyChanged(nameof(IsLinkInstancesVisibleGeneral));

                    break;
                }
            }

            // Filled selected documents
            var selectedDocuments = ToDocuments
                .Where(d => d.Selected)
                .Select(d => d.Title)
                .ToList();

            // Refill all documents
            // Reset selections
            foreach (var revitDocument in Documents)
            {
                // Selection is cleared on the RevitDocument objects before refilling; the titles
                // captured above are what RefillTargetDocuments gets to restore, e.g. if B and C
                // were selected the list passed is [B, C].
                revitDocument.Selected = false;
            }

            // RefillTargetDocuments
            _generalElementsTab.RefillTargetDocuments(Documents, selectedDocuments);

            // Reapplies the tab's current search text and regex option to the newly built groups.
            _generalElementsTab.Search();
        }
        
        /// <summary>
        /// Model-elements counterpart of ProcessSelectedDocument: it loads model element groups
        /// instead of types, elements and families, and also raises SelectionButtonText, which
        /// depends on whether the source is a link.
        /// </summary>
        private void ProcessSelectedDocumentModelElements()
        {
            Logger.Instance.Clear();
            LinkInstances.Clear();
            SelectedLinkInstance = null;
            switch (SelectedSourceModelElements)
            {
                case LinkDocumentSource linkSource:
                {
                    foreach (var linkInstanceItem in _readService.GetLinkInstances(linkSource))
                        LinkInstances.Add(linkInstanceItem);

                    if (LinkInstances.Any())
                    {
                        SelectedLinkInstance = LinkInstances.First();

                        // Loads the model elements of the first instance so the tree is filled
                        // without a separate choice.
                        ProcessSelectedLinkInstance();
                    }

                    OnPropertyChanged(nameof(IsLinkInstancesVisible));
                    OnPropertyChanged(nameof(SelectionButtonText));
                    break;
                }
                case HostDocumentSource hostSource:
                {
                    var rDocument = new RevitDocument(hostSource.Document, Transform.Identity);
                    // The returned groups are added in the order they come back.
                    var groups = _readService.GetAllRevitModelElements(rDocument);

                    _modelElementsTab.ClearGroups();
                    foreach (var browserGroup in groups)
                    {
                        _modelElementsTab.AddGroup(browserGroup);
                    }

                    OnPropertyChanged(nameof(IsLinkInstancesVisible));
                    OnPropertyChanged(nameof(SelectionButtonText));
                    break;
                }
            }

            // Filled selected documents
            var selectedDocuments = ToDocumentsModelElements
                .Where(d => d.Selected)
                .Select(d => d.Title)
                .ToList();

            // Refill all documents
            // Reset selections
            foreach (var revitDocument in Documents)
            {
                revitDocument.Selected = false;
            }

            // RefillTargetDocuments
            _modelElementsTab.RefillTargetDocuments(Documents, selectedDocuments);

            _modelElementsTab.Search();
        }

        /// <summary>
        /// Reloads the model-elements tree for the chosen link instance; with no instance chosen
        /// the current tree is left untouched.
        /// </summary>
        private void ProcessSelectedLinkInstance()
        {
            if (SelectedLinkInstance is null)
                return;

            // This overload takes the link instance item itself, while the host case passes a
            // RevitDocument.
            var groups = _readService.GetAllRevitModelElements(SelectedLinkInstance);
            _modelElementsTab.ClearGroups();
            foreach (var browserGroup in groups)
            {
                _modelElementsTab.AddGroup(browserGroup);
            }
        }

        /// <summary>
        /// Activates the document that hosts the link instance and selects the instance there. The
        /// UIDocument is read after activation, so the selection goes to the host document.
        /// </summary>
        private void SelectLinkInstance()
        {
            if (SelectedLinkInstance is null)
                return;
            var uiApp = ModPlus.UiApplication;
            uiApp.OpenAndActivateDocument(SelectedLinkInstance.Instance.Document.PathName);
            var uiDoc = _readService.ActiveUiDocument;
            // SetElementIds replaces the current selection, so afterwards only the link instance
            // is selected.
            var elIds = new List<ElementId> { SelectedLinkInstance.Instance.Id };
            uiDoc.Selection.SetElementIds(elIds);
        }

        private bool CanSelectLinkInstance(object obj)
        {
            // Requires a link source with at least one instance; for a host source the command is
            // disabled.
            return SelectedSourceModelElements is LinkDocumentSource && LinkInstances.Any();
        }
        
        private void ProcessSelectedLinkInstanceGeneral()
        {
            if (SelectedLinkInstanceGeneral is null)
                return;

            // Only a link source applies here; for the host source ProcessSelectedDocument already
            // loaded the tree.
            if (SelectedSource is not LinkDocumentSource linkSource)
                return;

            // The document comes from the source and the transform from the chosen instance, so
            // the same link placed twice yields two different transforms.
            var rDoc = new RevitDocument(linkSource.LinkDocument, SelectedLinkInstanceGeneral.Transform);

            var rvtTypes = _readService.GetAllRevitElementTypes(rDoc);
            var rvtElements = _readService.GetAllRevitElements(rDoc);
            var families = _readService.GetAllFamilyElements(rDoc);

            // Unlike the host case, no views and sheets group is added for a link.
            _generalElementsTab.ClearGroups();
            _generalElementsTab.AddGroup(rvtTypes);
            _generalElementsTab.AddGroup(rvtElements);
            _generalElementsTab.AddGroup(families);
        }
        
        /// <summary>
        /// Same steps as SelectLinkInstance, using the general tab's chosen instance.
        /// </summary>
        private void SelectLinkInstanceGeneral()
        {
            if (SelectedLinkInstanceGeneral is null)
                return;
            var uiApp = ModPlus.UiApplication;
            uiApp.OpenAndActivateDocument(SelectedLinkInstanceGeneral.Instance.Document.PathName);
            var uiDoc = _readService.ActiveUiDocument;
            var elIds = new List<ElementId> { SelectedLinkInstanceGeneral.Instance.Id };
            uiDoc.Selection.SetElementIds(elIds);
        }

        private bool CanSelectLinkInstanceGeneral(object obj)
        {
            return SelectedSource is LinkDocumentSource && LinkInstancesGeneral.Any();
        }

        private void CheckSelectedFromModel()
        {
            // Picking inside a link is used only when a link source and an instance are chosen;
            // otherwise the current selection in the host document is read.
            if (SelectedSourceModelElements is LinkDocumentSource && SelectedLinkInstance is not null)
            {
                CheckSelectedFromLinkInstance();
            }
            else
            {
                CheckSelectedFromHostDocument();
            }
        }
        
        private void CheckSelectedFromHostDocument()
        {
            if (FromDocumentModelElements is null)
                return;

            var uiDoc = _readService.ActiveUiDocument;
            // The active document is matched to the source by title; a missing or different active
            // document shows a message instead of checking anything.
            if (uiDoc is null || uiDoc.Document.Title != FromDocumentModelElements.Document.Title)
            {
                SafeExecute.ExecuteAsync(async () =>
                {
                    var message = Language.GetItem("messageInvalidActiveDocument");
                    await DialogManager.ShowMessageAsync(
                        _mainView,
                        Language.GetItem("selectedInModel"),
                        message,
                        settings: new MetroDialogSettings { AffirmativeButtonText = Language.GetCommonItem("ok") });
                });
            }
            else
            {
                // Ids come from the current selection in that document; an empty selection shows a
                // message and returns with the tree unchanged.
                var elIds = _readService.GetSelectedElementIds(FromDocumentModelElements);
                if (!elIds.Any())
                {
                    SafeExecute.ExecuteAsync(async () =>
                    {
                        var message = Language.GetItem("notSelectedElements");
                        await DialogManager.ShowMessageAsync(
                            _mainView,
                            Language.GetItem("selectedInModel"),
                            message,
                            settings: new MetroDialogSettings { AffirmativeButtonText = Language.GetCommonItem("ok") });
                    });

                    return;
                }

                // Existing checks are cleared first, so afterwards only the selected elements are
                // checked.
                _modelElementsTab.UncheckAll();
                _modelElementsTab.CheckItemsByIds(elIds);
            }
        }

        private void CheckSelectedFromLinkInstance()
        {
            if (SelectedLinkInstance is null)
                return;

            try
            {
                // The window is hidden so the user can pick in the model, and is shown again after
                // picking, on cancel and on any other exception.
                _mainView.Hide();
                var uiDoc = _readService.ActiveUiDocument;
                var message = string.Format(Language.GetItem("selectElementsFromLink"));

                // ElementId is the link instance in the host and LinkedElementId the element
                // inside the link. Example: of three picked references, two on the chosen instance
                // and one on another instance, only the two linked ids are kept.
                var references = uiDoc.Selection.PickObjects(ObjectType.LinkedElement, message);
                var elIds = new List<ElementId>();
                foreach (var reference in references)
                {
                    if (reference.ElementId == SelectedLinkInstance.Instance.Id)
                    {
                        elIds.Add(reference.LinkedElementId);
                    }
                }

                _mainView.Show();
                // When nothing is kept, the tree is left as it was.
                if (!elIds.Any())
                {
                    return;
                }

                _modelElementsTab.UncheckAll();
                _modelElementsTab.CheckItemsByIds(elIds);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // Cancelling the pick throws OperationCanceledException, which is handled by only
                // showing the window again.
                _mainView.Show();
            }
            catch (Exception exception)
            {
                _mainView.Show();
                // Other failures are reported in a message box once the window is back.
                ExceptionBox.Show(exception);
            }
        }
        
        private bool CanCheckSelectedFromModel(object obj)
        {
            // Enabled only when a source is chosen and its tree has at least one group.
            return SelectedSourceModelElements is not null &&
                   ModelElementsGroups
                       .Any();
        }
        
        /// <summary>
        /// Copies the general tab's checked items from FromDocument to each selected target. With
        /// no checked items it returns before disabling the inputs, so they stay editable.
        /// </summary>
        private void StartCopying()
        {
            Logger.Instance.Clear();
            // The checked items are materialized once, so the emptiness check and the copy see the
            // same list.
            var items = _generalElementsTab
                .GetCheckedItems()
                .ToList();

            if (!items.Any())
                return;

            // Inputs stay disabled until OnCopyingFinished runs.
            IsChangeableFieldsEnabled = false;

            // The general tab passes false as the last argument; the model-elements tab passes
            // true.
            _copyService.CopyElements(
                FromDocument,
                ToDocuments.Where(doc => doc.Selected),
                items,
                GeneralTabSettings,
                false);
        }
        
        private bool CanStartCopying(object obj)
        {
            // Requires a source and at least one selected target; whether any item is checked is
            // tested only inside StartCopying.
            return FromDocument is not null && ToDocuments.Any(doc => doc.Selected);
        }
        
        /// <summary>
        /// Same flow as StartCopying for the model-elements tab, using that tab's source, targets
        /// and settings.
        /// </summary>
        private void StartCopyingModelElements()
        {
            Logger.Instance.Clear();
            var items = _modelElementsTab
                .GetCheckedItems()
                .ToList();

            if (!items.Any())
                return;

            IsChangeableFieldsEnabled = false;

            _copyService.CopyElements(
                FromDocumentModelElements,
                ToDocumentsModelElements.Where(doc => doc.Selected),
                items,
                ModelElementsTabSettings,
                true);
        }
        
        private bool CanStartCopyingModelElements(object obj)
        {
            return FromDocumentModelElements is not null && ToDocumentsModelElements.Any(doc => doc.Selected);
        }

        /// <summary>
        /// Runs when CopyService reports completion: re-enables the inputs, brings the window
        /// forward and logs the counts. Example: 10 passed, 2 skipped, 0 errors is logged as
        /// success; any error count above zero logs the same line as info.
        /// </summary>
        private void OnCopyingFinished(CopyResult result)
        {
            IsChangeableFieldsEnabled = true;
            _mainView.Activate();
            // logging
            var logResult = result.Errors == 0 ? Logger.Instance.AddSuccess : (Action<string>)Logger.Instance.AddInfo;
            var logString = string.Format(Language.GetItem("copyResultMessage"), result.Passed, result.Skipped, result.Errors);
            logResult(logString);
            // The log window is owned by the view only while the view is loaded; otherwise null is
            // passed.
            Logger.Instance.Show(_mainView.IsLoaded ? _mainView : null);
        }

        /// <summary>
        /// Replaces the set's items with those taken from the general tab's tree, so a set reflects
        /// only that tab.
        /// </summary>
        private void FillSet(Set set)
        {
            set.Items.Clear();
            set.Items.AddRange(TreeOperationsHelper.GetSetItems(GeneralGroups));
        }

        /// <summary>
        /// Unchecks every checked item first, so items not in the set end up unchecked, then
        /// TreeOperationsHelper applies the set group by group.
        /// </summary>
        private void ApplySet(Set set)
        {
            foreach (var browserItem in _generalElementsTab.GetCheckedItems())
            {
                browserItem.Checked = false;
            }

            foreach (var bg in GeneralGroups)
            {
                TreeOperationsHelper.ApplySet(bg, set);
            }
        }

        private void ShowHideLinkedFiles()
        {
            RefillElementSources();
        }

        /// <summary>
        /// Rebuilds both source lists from the master list and keeps the user's choices where
        /// possible; the current selections are captured before the lists are cleared so they can
        /// be restored afterwards.
        /// </summary>
        private void RefillElementSources()
        {
            var selected = SelectedSource;
            var selectedModelElements = SelectedSourceModelElements;
            
            // Invalid sources and documents are dropped before rebuilding; Documents is walked
            // backwards so RemoveAt does not shift entries not yet checked.
            _allElementSources.RemoveAll(s => !s.IsValid);
            for (var i = Documents.Count - 1; i >= 0; i--)
            {
                if (!Documents[i].IsValid)
                    Documents.RemoveAt(i);
            }

            ElementSources.Clear();
            ElementSourcesModelElements.Clear();

            // With ShowLinkedFiles off only non-linked sources are listed; with it on every
            // remaining source goes into both collections.
            var hasLinkSources = ShowLinkedFiles;
            foreach (var elementSource in _allElementSources)
            {
                if (!hasLinkSources)
                {
                    if (!elementSource.IsLinked)
                    {
                        ElementSources.Add(elementSource);
                        ElementSourcesModelElements.Add(elementSource);
                    }
                }
                else
                {
                    ElementSources.Add(elementSource);
                    ElementSourcesModelElements.Add(elementSource);
                }
            }

            // reselect
            if (selected != null && ElementSources.Contains(selected))
            {
                // A source still listed is assigned again so its notifications are raised after
                // the clear; a linked source hidden by ShowLinkedFiles, or an invalid one, is
                // deselected. A valid non-linked source missing from the list keeps its value.
                SelectedSource = selected;
            }
            else if (selected != null && (selected.IsLinked || !selected.IsValid))
            {
                SelectedSource = null;
            }
            
            // Same rule for the model-elements tab's source.
            if (selectedModelElements != null && ElementSourcesModelElements.Contains(selectedModelElements))
            {
                SelectedSourceModelElements = selectedModelElements;
            }
            else if (selectedModelElements != null && (selectedModelElements.IsLinked || !selectedModelElements.IsValid))
            {
                SelectedSourceModelElements = null;
            }

            // Target lists are pruned last, after the sources.
            RefreshTargetDocuments();
        }

        /// <summary>
        /// Removes target documents that are no longer valid from both tabs, walking backwards.
        /// Example: with three targets and the last two invalid, index 2 then index 1 are removed
        /// and index 0 stays.
        /// </summary>
        private void RefreshTargetDocuments()
        {
            for (var i = ToDocuments.Count - 1; i >= 0; i--)
            {
                if (!ToDocuments[i].IsValid)
                    ToDocuments.RemoveAt(i);
            }
            for (var i = ToDocumentsModelElements.Count - 1; i >= 0; i--)
            {
                if (!ToDocumentsModelElements[i].IsValid)
                    ToDocumentsModelElements.RemoveAt(i);
            }
        }

        private string ReplaceInvalidChars(string filename)
        {
            // Each invalid character splits the name and the pieces are joined with underscores,
            // e.g. A<>B gives A__B because the empty piece between < and > is kept.
            return string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));
        }
        
        private void OnDocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            // Dispatcher.Invoke runs the refill synchronously on the view's thread, which owns the
            // bound collections; the closed document's entries are dropped through their IsValid
            // checks.
            _mainView.Dispatcher.Invoke(RefillElementSources);
        }
        
        private void OnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            _mainView.Dispatcher.Invoke(() =>
            {
                var document = e.Document;
                // Null and linked documents are ignored; only host documents become sources and
                // targets.
                if (document is null || document.IsLinked)
                    return;
                var rDoc = new RevitDocument(document, Transform.Identity);
                Documents.Add(rDoc);
                // The new document becomes a target only in tabs whose source has a different
                // title, so it is not offered as a target of that tab's own source document.
                if (FromDocument is null || rDoc.Title != FromDocument.Title)
                    ToDocuments.Add(rDoc);
                if (FromDocumentModelElements is null || rDoc.Title != FromDocumentModelElements.Title)
                    ToDocumentsModelElements.Add(rDoc);

                // The new source joins the master list and the lists are rebuilt, which also
                // applies ShowLinkedFiles and prunes invalid entries.
                var newHostSource = new HostDocumentSource(document);
                _allElementSources.Add(newHostSource);
                RefillElementSources();
            });
        }
    }
}
