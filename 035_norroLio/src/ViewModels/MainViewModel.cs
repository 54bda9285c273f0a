/*
 * Backs the main window that compares Revit documents: it keeps a list of open documents and their
 * linked documents, lets the user pick more than one of them in a popup, and passes a comparison
 * to the child view model that matches the chosen outer tab and inner tab. The constructor
 * subscribes to Revit's view-activated, document-opened and document-closing events so the list
 * and the child view models follow the session, and the closing command removes those
 * subscriptions. Child view models are created in UpdateData, which runs first from the window's
 * loaded command and again when a view of another document is activated. Each comparison gets a
 * fresh DataCache, which most child Compare calls receive.
 */
namespace norroLio.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Events;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Events;
    using Factories;
    using RenbeRia;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.IO;
    using ModPlusAPI.Mvvm;
    using ModPlusStyle.Controls.Dialogs;
    using Models.Generic;
    using Services;
    using Views;

    /// <summary>
    /// View model bound to MainWindow; it owns every comparison child view model and the document
    /// list that the selection popup edits.
    /// </summary>
    public class MainViewModel : ObservableObject
    {
        private readonly MainWindow _mainWindow;
        private readonly UIApplication _uiApplication;
        /// <summary>
        /// Hash of the document whose view was last seen; UiApplicationOnViewActivated compares
        /// against it so that switching between views of the same document does not rerun
        /// UpdateData.
        /// </summary>
        private int _docHash;

        private string _linkDocuments;
        private bool _isPopupSelectDocumentsOpen;
        private CompareTypeItemsViewModel _compareTypeItemsViewModel;
        private bool _isFamilyDocument = false;
        private CompareTableViewModel _comparePhaseFiltersViewModel;
        private CompareTableViewModel _compareWorkSetsViewModel;
        private MissingTypeItemsViewModel _missingTypeItemsViewModel;
        private MissingItemsViewModel _missingPhaseFiltersViewModel;
        private MissingItemsViewModel _missingWorkSetsViewModel;
        private CompareTableViewModel _compareFiltersViewModel;
        private MissingItemsViewModel _missingFiltersViewModel;
        private CompareDoubleTableViewModel _compareMaterialsViewModel;
        private MissingItemsViewModel _missingMaterialsViewModel;
        private CompareViewTemplateViewModel _compareViewTemplatesViewModel;
        private MissingItemsViewModel _missingViewTemplatesViewModel;

        /// <summary>
        /// Persists the name of the selected outer tab under the key "SaveTabItem", written on
        /// closing and read back when the window loads.
        /// </summary>
        private readonly UserConfigFileUtils _userConfigFileUtils;
        private bool _isLoadedWindow = false;

        public MainViewModel(MainWindow window)
        {
            _uiApplication = ModPlus.UiApplication;
            // Seeded from the active document at construction, so the first view activation in
            // that same document is skipped; construction needs an active document to exist.
            _docHash = _uiApplication.ActiveUIDocument.Document.GetHashCode();

            // These handlers stay attached until OnClosingCommand detaches them, so the three
            // handlers below can fire for as long as the window is open.
            _uiApplication.ViewActivated += UiApplicationOnViewActivated;
            _uiApplication.Application.DocumentClosing += Application_DocumentClosing;
            _uiApplication.Application.DocumentOpened += ApplicationOnDocumentOpened;

            _mainWindow = window;
            
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
            // Starting list of wrappers; after this it changes only through the document-opened
            // and document-closing handlers.
            Documents = new ObservableCollection<DocumentWrapper>(RevitDataFactory.GetAllDocumentsFromAplication());

            // Info about app
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                // Runs only when the function is not bought: an active trial shows the trial
                // message with its days left, otherwise the no-license message shows. When it is
                // bought, both flags stay false and TrialPeriodDaysLeft stays 0.
                if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, out var days))
                {
                    TrialPeriodDaysLeft = days;
                    IsVisibleTrialVersionMessage = true;
                }
                else
                {
                    IsVisibleTrialVersionMessage = false;
                    IsVisibleNoLicenseMessage = true;
                }
            }
        }

        /// <summary>
        /// Get-only, assigned in the constructor alone, so these three license values never change
        /// while the window is open.
        /// </summary>
        public bool IsVisibleTrialVersionMessage { get; }
        public bool IsVisibleNoLicenseMessage { get; }
        public int TrialPeriodDaysLeft { get; }
        public ObservableCollection<DocumentWrapper> Documents { get; }
        /// <summary>
        /// Stays null until the first comparison; CompareCommand replaces it with a new instance on
        /// every run.
        /// </summary>
        public DataCache DataCache { get; private set; }
        public string LinkDocuments
        {
            get => _linkDocuments;
            set
            {
                if (value == _linkDocuments)
                    return;
                _linkDocuments = value;
                OnPropertyChanged();
            }
        }

        public bool IsPopupSelectDocumentsOpen
        {
            get => _isPopupSelectDocumentsOpen;
            set
            {
                if (value == _isPopupSelectDocumentsOpen)
                    return;
                _isPopupSelectDocumentsOpen = value;
                OnPropertyChanged();
                // IsShowCompareButton is computed from the popup state, so its change is raised
                // here as well.
                OnPropertyChanged(nameof(IsShowCompareButton));
            }
        }

        /// <summary>
        /// True only with two or more selected wrappers while the popup is closed; for example two
        /// selected with the popup open gives false.
        /// </summary>
        public bool IsShowCompareButton => Documents.Count(d => d.IsSelected) > 1 && !IsPopupSelectDocumentsOpen;

        public bool IsFamilyDocument
        {
            get => _isFamilyDocument;
            set
            {
                if (_isFamilyDocument == value)
                    return;
                _isFamilyDocument = value;
                OnPropertyChanged();
            }
        }

        public CompareTypeItemsViewModel CompareTypeItemsViewModel
        {
            get => _compareTypeItemsViewModel;
            set
            {
                // Skips the notification when the same instance is assigned again; the setters
                // below follow the same pattern.
                if (Equals(value, _compareTypeItemsViewModel))
                    return;
                _compareTypeItemsViewModel = value;
                OnPropertyChanged();
            }
        }

        public MissingTypeItemsViewModel MissingTypeItemsViewModel
        {
            get => _missingTypeItemsViewModel;
            set
            {
                if (Equals(value, _missingTypeItemsViewModel))
                    return;
                _missingTypeItemsViewModel = value;
                OnPropertyChanged();
            }
        }

        public CompareTableViewModel ComparePhaseFiltersViewModel
        {
            get => _comparePhaseFiltersViewModel;
            set
            {
                if (Equals(value, _comparePhaseFiltersViewModel))
                    return;
                _comparePhaseFiltersViewModel = value;
                OnPropertyChanged();
            }
        }

        public MissingItemsViewModel MissingPhaseFiltersViewModel
        {
            get => _missingPhaseFiltersViewModel;
            set
            {
                if (Equals(value, _missingPhaseFiltersViewModel))
                    return;
                _missingPhaseFiltersViewModel = value;
                OnPropertyChanged();
            }
        }

        public MissingItemsViewModel MissingWorkSetsViewModel
        {
            get => _missingWorkSetsViewModel;
            set
            {
                if (Equals(value, _missingWorkSetsViewModel))
                    return;
                _missingWorkSetsViewModel = value;
                OnPropertyChanged();
            }
        }

        public MissingItemsViewModel MissingFiltersViewModel
        {
            get => _missingFiltersViewModel;
            set
            {
                if (Equals(value, _missingFiltersViewModel))
                    return;
                _missingFiltersViewModel = value;
                OnPropertyChanged();
            }
        }

        public MissingItemsViewModel MissingMaterialsViewModel
        {
            get => _missingMaterialsViewModel;
            set
            {
                if (Equals(value, _missingMaterialsViewModel))
                    return;
                _missingMaterialsViewModel = value;
                OnPropertyChanged();
            }
        }

        public MissingItemsViewModel MissingViewTemplatesViewModel
        {
            get => _missingViewTemplatesViewModel;
            set
            {
                if (Equals(value, _missingViewTemplatesViewModel))
                    return;
                _missingViewTemplatesViewModel = value;
                OnPropertyChanged();
            }
        }

        public CompareTableViewModel CompareWorkSetsViewModel
        {
            get => _compareWorkSetsViewModel;
            set
            {
                if (Equals(value, _compareWorkSetsViewModel))
                    return;
                _compareWorkSetsViewModel = value;
                OnPropertyChanged();
            }
        }

        public CompareTableViewModel CompareFiltersViewModel
        {
            get => _compareFiltersViewModel;
            set
            {
                if (Equals(value, _compareFiltersViewModel))
                    return;
                _compareFiltersViewModel = value;
                OnPropertyChanged();
            }
        }

        public CompareDoubleTableViewModel CompareMaterialsViewModel
        {
            get => _compareMaterialsViewModel;
            set
            {
                if (Equals(value, _compareMaterialsViewModel))
                    return;
                _compareMaterialsViewModel = value;
                OnPropertyChanged();
            }
        }

        public CompareViewTemplateViewModel CompareViewTemplatesViewModel
        {
            get => _compareViewTemplatesViewModel;
            set
            {
                if (Equals(value, _compareViewTemplatesViewModel))
                    return;
                _compareViewTemplatesViewModel = value;
                OnPropertyChanged();
            }
        }

        public bool IsLoadedWindow
        {
            get => _isLoadedWindow;
            set
            {
                if (value == _isLoadedWindow)
                    return;
                _isLoadedWindow = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A new RelayCommand is built on each read of this property. It restores the saved outer
        /// tab, creates the child view models through UpdateData, then sets IsLoadedWindow, so
        /// anything bound to that flag sees it only after the content exists.
        /// </summary>
        public ICommand LoadedWindowCommand => new RelayCommand(
            () =>
            {
                SafeExecute.Execute(
                    () =>
                    {
                        var saveTabItem = _userConfigFileUtils.GetValue("SaveTabItem");
                        if (!string.IsNullOrEmpty(saveTabItem))
                        {
                            // Matches on the TabItem's Name; if no tab has the saved name, the tab
                            // control keeps its default selection.
                            if (_mainWindow.TabControl.Items.OfType<TabItem>()
                                .FirstOrDefault(i => i.Name == saveTabItem) is { } tbi)
                            {
                                _mainWindow.TabControl.SelectedItem = tbi;
                            }
                        }

                        UpdateData();

                        IsLoadedWindow = true;
                    });
            });

        /// <summary>
        /// The closing work is queued through RenbeRiaEvent, so the unsubscription runs when
        /// Revit processes that request, not at the instant the window closes.
        /// </summary>
        public ICommand OnClosingCommand => new RelayCommand(() => RenbeRiaEvent.Run(() =>
        {
            SafeExecute.Execute(() =>
            {
                // The selected item is cast to TabItem; its Name is what LoadedWindowCommand looks
                // up on the next load.
                var selectedTbi = (TabItem)_mainWindow.TabControl.SelectedItem;
                _userConfigFileUtils.SetValue(selectedTbi.Name, "SaveTabItem");

                // Detaching here stops the handlers from touching this view model after the window
                // closes.
                _uiApplication.ViewActivated -= UiApplicationOnViewActivated;
                _uiApplication.Application.DocumentClosing -= Application_DocumentClosing;
                _uiApplication.Application.DocumentOpened -= ApplicationOnDocumentOpened;
            });
        }));

        public ICommand SelectDocumentsCommand => new RelayCommand(() =>
        {
            SafeExecute.Execute(() =>
            {
                SelectDocuments();
            });
        });

        /// <summary>
        /// Uses the same count as IsShowCompareButton without the popup check; CompareCommand uses
        /// it as its can-execute test.
        /// </summary>
        public bool IsSelectedDocuments => Documents.Count(d => d.IsSelected) > 1;

        public ICommand CancelCommand => new RelayCommand(
            () =>
            {
                SafeExecute.Execute(
                    () =>
                    {
                        // The popup closes first, then each wrapper returns to the snapshot
                        // SelectDocuments took, and the link text is rebuilt from the restored
                        // selection.
                        IsPopupSelectDocumentsOpen = false;
                        ExecuteCancelSelection();
                        UpdateLink();
                    });
            });

        /// <summary>
        /// The window is the command parameter: its outer tab name and the inner tab index of that
        /// tab's control decide which child view model runs.
        /// </summary>
        public ICommand CompareCommand => new RelayCommand<MainWindow>((win) =>
            {
                SafeExecute.Execute(
                    () =>
                    {
                        // Refreshes the text describing the current selection before the
                        // comparison starts.
                        UpdateLink();

                        // A fresh cache per run keeps data from an earlier comparison out of this
                        // one.
                        DataCache = new DataCache();

                        // Keeps one wrapper per Revit Document, the first in list order; for
                        // example selected wrappers A, B, A2 where A2 wraps the same document as A
                        // give [A, B].
                        List<DocumentWrapper> activeDoc =
                            Documents.Where(i => i.IsSelected)
                                .GroupBy(d => d.Document)
                                .Select(g => g.First())
                                .ToList();

                        var selectedItem = (TabItem)win.TabControl.SelectedItem;
                        // Inner index 0 runs the side-by-side comparison and index 1 runs the
                        // missing-items view; other indices or tab names run nothing, yet the
                        // popup still closes below.
                        switch (selectedItem.Name)
                        {
                            case "TypesTabItem":
                                switch (win.CompareTypeItemsControl.TabControl.SelectedIndex)
                                {
                                    // Type comparisons take only the document list, with no
                                    // service and no cache.
                                    case 0: CompareTypeItemsViewModel.Compare(activeDoc); break;
                                    case 1: MissingTypeItemsViewModel.Compare(activeDoc); break;
                                }

                                break;

                            case "PhaseFiltersTabItem":
                                switch (win.ComparePhaseFiltersControl.TabControl.SelectedIndex)
                                {
                                    case 0:
                                        // Each table comparison receives its own pivot-grid
                                        // service together with the shared cache.
                                        ComparePhaseFiltersViewModel.Compare(
                                            activeDoc,
                                            new PhaseFilterPivotGridService(),
                                            DataCache);
                                        break;
                                    case 1:
                                        // The missing-items views share MissingItemsService and
                                        // tell what to look for by the MissingItemType value.
                                        MissingPhaseFiltersViewModel.Compare(
                                            activeDoc,
                                            new MissingItemsService(),
                                            DataCache,
                                            Enums.MissingItemType.PhaseFilter);
                                        break;
                                }

                                break;

                            case "WorkSetTabItem":
                                switch ((win.CompareWorkSetsControl.TabControl.SelectedIndex))
                                {
                                    case 0:
                                        CompareWorkSetsViewModel.Compare(
                                            activeDoc,
                                            new WorkSetPivotGridService(),
                                            DataCache);
                                        break;
                                    case 1:
                                        MissingWorkSetsViewModel.Compare(
                                            activeDoc,
                                            new MissingItemsService(),
                                            DataCache,
                                            Enums.MissingItemType.WorkSet);
                                        break;
                                }

                                break;

                            case "FiltersTabItem":
                                switch ((win.CompareFiltersControl.TabControl.SelectedIndex))
                                {
                                    case 0:
                                        CompareFiltersViewModel.Compare(
                                            activeDoc,
                                            new FilterPivotGridService(),
                                            DataCache);
                                        break;
                                    case 1:
                                        MissingFiltersViewModel.Compare(
                                            activeDoc,
                                            new MissingItemsService(),
                                            DataCache,
                                            Enums.MissingItemType.Filter);
                                        break;
                                }

                                break;

                            case "MaterialTabItem":
                                switch ((win.CompareMaterialsControl.TabControl.SelectedIndex))
                                {
                                    case 0:
                                        CompareMaterialsViewModel.Compare(
                                            activeDoc,
                                            new MaterialPivotGridService(),
                                            DataCache);
                                        if (CompareMaterialsViewModel.FilteredItemsSummaries.Count == 0)
                                        {
#pragma warning disable 4014
                                            _mainWindow.ShowMessageAsync(Language.GetItem("t3"));
#pragma warning restore 4014
                                        }

                                        break;
                                    case 1:
                                        MissingMaterialsViewModel.Compare(
                                            activeDoc,
                                            new MissingItemsService(),
                                            DataCache,
                                            Enums.MissingItemType.Material);
                                        break;
                                }

                                break;

                            case "ViewTemplateTabItem":
                                switch ((win.CompareViewTemplatesControl.TabControl.SelectedIndex))
                                {
                                    case 0:
                                        CompareViewTemplatesViewModel.Compare(
                                            activeDoc,
                                            new ViewTemplatePivotGridService(),
                                            DataCache);
                                        // Same empty-result check and unawaited message as for
                                        // materials.
                                        if (CompareViewTemplatesViewModel.FilteredItemsSummaries.Count == 0)
                                        {
#pragma warning disable 4014
                                            _mainWindow.ShowMessageAsync(Language.GetItem("t3"));
#pragma warning restore 4014
                                        }
                                        break;
                                    case 1:
                                        MissingViewTemplatesViewModel.Compare(
                                            activeDoc,
                                            new MissingItemsService(),
                                            DataCache,
                                            Enums.MissingItemType.ViewTemplate);
                                        break;
                                }

                                break;
                        }

                        // Closing the popup also raises IsShowCompareButton, and the extra
                        // notification refreshes bindings on IsSelectedDocuments.
                        IsPopupSelectDocumentsOpen = false;
                        OnPropertyChanged(nameof(IsSelectedDocuments));
                    });
            },
            _ => IsSelectedDocuments);

        /// <summary>
        /// Builds the popup's summary text from the deduplicated selection. With titles "A" and "B"
        /// selected, the result is the localized "document" word followed by "1: A", then ";  ",
        /// then the same word with "2: B". The list holds at most one string, so the comma join
        /// returns that string; with nothing selected the text is item "t2".
        /// </summary>
        private void UpdateLink()
        {
            List<DocumentWrapper> activeDoc =
                Documents.Where(i => i.IsSelected)
                    .GroupBy(d => d.Document)
                    .Select(g => g.First())
                    .ToList();

            List<string> links = new List<string>();
            if (activeDoc.Any())
            {
                links.Add(string.Join(";  ", activeDoc.Select((doc, index) =>
                    $"{Language.GetCommonItem("document")} {index + 1}: {doc.Title}")));
            }

            LinkDocuments = links.Any() ? string.Join(", ", links) : Language.GetItem("t2");
        }

        /// <summary>
        /// Runs the refresh only when the activated view belongs to a document other than the last
        /// one seen, and records that document's hash.
        /// </summary>
        private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                int hash = e.Document.GetHashCode();
                if (_docHash == hash)
                    return;
                _docHash = hash;
                UpdateData();
            });
        }

        /// <summary>
        /// In a family document only the flag is set, and the link text and children are left as
        /// they are. Otherwise the link text is rebuilt and any missing child view model is
        /// created, while existing ones are kept, so earlier results survive switching documents.
        /// It reads the active document through ModPlus.UiApplication.
        /// </summary>
        private void UpdateData()
        {
            if (ModPlus.UiApplication.ActiveUIDocument.Document.IsFamilyDocument)
            {
                IsFamilyDocument = true;
            }
            else
            {
                IsFamilyDocument = false;

                UpdateLink();

                if (CompareTypeItemsViewModel == null)
                    CompareTypeItemsViewModel = new CompareTypeItemsViewModel(_mainWindow, this);
                if (MissingTypeItemsViewModel == null)
                    MissingTypeItemsViewModel = new MissingTypeItemsViewModel(_mainWindow, this);
                if (ComparePhaseFiltersViewModel == null)
                    ComparePhaseFiltersViewModel = new CompareTableViewModel();
                if (CompareWorkSetsViewModel == null)
                    CompareWorkSetsViewModel = new CompareTableViewModel();
                if (MissingPhaseFiltersViewModel == null)
                    MissingPhaseFiltersViewModel = new MissingItemsViewModel();
                if (MissingWorkSetsViewModel == null)
                    MissingWorkSetsViewModel = new MissingItemsViewModel();
                if (CompareFiltersViewModel == null)
                    CompareFiltersViewModel = new CompareTableViewModel();
                if (MissingFiltersViewModel == null)
                    MissingFiltersViewModel = new MissingItemsViewModel();
                if (CompareMaterialsViewModel == null)
                    CompareMaterialsViewModel = new CompareDoubleTableViewModel();
                if (MissingMaterialsViewModel == null)
                    MissingMaterialsViewModel = new MissingItemsViewModel();
                if (CompareViewTemplatesViewModel == null)
                    CompareViewTemplatesViewModel = new CompareViewTemplateViewModel();
                if (MissingViewTemplatesViewModel == null)
                    MissingViewTemplatesViewModel = new MissingItemsViewModel();
            }
        }

        /// <summary>
        /// Finds the closing document's wrapper by hash and removes it along with the wrappers of
        /// every document it links; if the closing document is not in the list, nothing is removed.
        /// </summary>
        private void Application_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                var doc = Documents.FirstOrDefault(d => e.Document.GetHashCode() == d.HashCode);
                if (doc is not null)
                {
                    Documents.Remove(doc);

                    // Links are read from the closing document before it closes, while its link
                    // instances can still be queried.
                    IEnumerable<RevitLinkInstance> linkDocs = RevitDataFactory.GetRevitLinkInstances(doc.Document);
                    foreach (RevitLinkInstance linkDoc in linkDocs)
                    {
                        DocumentWrapper docLink = Documents.FirstOrDefault(d =>
                            d.HashCode == linkDoc.GetLinkDocument().GetHashCode());
                        if (docLink != null)
                        {
                            Documents.Remove(docLink);
                        }
                    }
                }

            });
        }

        private void ApplicationOnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            // Family documents never join the list, and neither do their links.
            if (e.Document.IsFamilyDocument)
                return;
            
            SafeExecute.Execute(() =>
            {
                // Hash comparison prevents a second wrapper for a document that is already listed.
                if (Documents.All(d => d.HashCode != e.Document.GetHashCode()))
                    Documents.Add(new DocumentWrapper(e.Document));

                // Linked documents are ordered by title with OrdinalStringComparer, but they are
                // appended after existing entries, so the whole list is not sorted.
                IOrderedEnumerable<DocumentWrapper> docsOrderedByName = RevitDataFactory
                    .GetRevitLinkInstances(e.Document)
                    .Select(r => new DocumentWrapper(r.GetLinkDocument()))
                    .OrderBy(d => d.Title, new OrdinalStringComparer());
                
                foreach (DocumentWrapper doc in docsOrderedByName)
                {
                    // Skips a link already listed, for example one also linked by a document
                    // opened earlier.
                    if (Documents.All(d => d.HashCode != doc.HashCode))
                    {
                        Documents.Add(doc);
                    }
                }
            });
        }

        /// <summary>
        /// Returns early when the popup is already open, so a second call cannot overwrite the
        /// snapshot while the user is still editing. Otherwise it snapshots every wrapper for
        /// ExecuteCancelSelection to restore, then opens the popup.
        /// </summary>
        private void SelectDocuments()
        {
            if (IsPopupSelectDocumentsOpen)
                return;
            
            foreach (var document in Documents)
            {
                document.SaveOriginalState();
            }

            IsPopupSelectDocumentsOpen = true;
        }

        /// <summary>
        /// Restores every wrapper to the state saved by the last SelectDocuments call, which undoes
        /// selection changes made in the popup.
        /// </summary>
        private void ExecuteCancelSelection()
        {
            foreach (var document in Documents)
            {
                document.RestoreOriginalState();
            }
        }
    }
}
