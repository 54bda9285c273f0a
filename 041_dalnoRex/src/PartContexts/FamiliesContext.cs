/*
 * Keeps the list of Revit families that one part of the window works on. The families can come
 * from the model, from opened family documents, from the current family, from files or a folder,
 * or from a project browser dialog, and switching source restores the list last shown for that
 * source. Every collecting command goes through OrderedAppend, which drops some families, merges
 * the rest into the list without duplicates, sorts it by name and raises FamiliesAdded. Removing,
 * clearing or switching source raises FamiliesRemoved, which the constructor wires to
 * OnFamiliesRemoved so those families are kept until Closing closes them, optionally loading each
 * one back first. Settings are read in the constructor and written by SaveSettings under keys
 * prefixed with the owner context name.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.IO;
using ModPlusAPI.Services;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using dalnoRex.Enums;
using dalnoRex.Models;
using dalnoRex.Services;
using dalnoRex.ViewModels;
using dalnoRex.Views;
using dalnoRex.Views.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;
using ModPlusAPI.Mvvm;
using System.Windows;

namespace dalnoRex.PartContexts
{
    using Language = ModPlusAPI.Language;

    public class FamiliesContext : ObservableObject
    {
        private readonly UserSettingsService _userSettingsService;
        private readonly string _ownerContextName;
        private readonly FamilyCollectorService _familyCollectorService;
        /// <summary>
        /// Holds a copy of the list per source, written only by the FamilySource setter when that
        /// source is left, so an older entry is overwritten each time.
        /// </summary>
        private readonly Dictionary<FamilySource, List<FamilyWrapper>> _familiesCache;

        private FamilySource _familySource;
        /// <summary>
        /// Families taken out of the list that still need Close in Closing; they leave this set
        /// again when restored from the cache or collected again by OrderedAppend.
        /// </summary>
        private readonly HashSet<FamilyWrapper> _familiesToClose;
        private ScopeType _inModelScopeType;
        private bool _ignoreNestedFamilies;

        public FamiliesContext(UIApplication uiApplication, UserSettingsService userSettingsService, string ownerContextName)
        {
            _userSettingsService = userSettingsService;
            _ownerContextName = ownerContextName;
            _familyCollectorService = new FamilyCollectorService(uiApplication);
            _familiesCache = new Dictionary<FamilySource, List<FamilyWrapper>>();
            // Keys are the owner name plus the property name, so an owner named "Main" stores
            // "MainFilter"; SaveSettings writes the same keys.
            Filter = userSettingsService.Get<ElementApplyFilter>(ownerContextName + nameof(Filter));
            InModelScopeType = userSettingsService.Get<ScopeType>(ownerContextName + nameof(InModelScopeType));
            IgnoreNestedFamilies = userSettingsService.Get<bool>(ownerContextName + nameof(IgnoreNestedFamilies));
            Families = new ObservableCollection<FamilyWrapper>();
            // File needs no open document, so it is the only source offered and forced when there
            // is no active document.
            FamilySources = new List<FamilySource> { FamilySource.File };
            if (uiApplication.ActiveUIDocument?.Document == null)
            {
                _familySource = FamilySource.File;
            }
            else
            {
                FamilySources.Add(FamilySource.FromModel);
                FamilySources.Add(FamilySource.OpenedFamilies);
                // CurrentFamily is offered only when the active document is itself a family
                // document.
                if (uiApplication.ActiveUIDocument.Document.IsFamilyDocument)
                    FamilySources.Add(FamilySource.CurrentFamily);
                FamilySources.Add(FamilySource.ProjectBrowser);
                FamilySource saveFamilySource;

                // If reading the saved source throws, OpenedFamilies is used instead.
                try
                {
                    saveFamilySource =
                        userSettingsService.Get<FamilySource>(ownerContextName + nameof(FamilySource));
                }
                catch (Exception)
                {
                    saveFamilySource = FamilySource.OpenedFamilies;
                }


                // A family document always starts on CurrentFamily; otherwise the saved source is
                // used only if it is offered now, so a saved CurrentFamily with a project open
                // falls back to OpenedFamilies.
                _familySource = uiApplication.ActiveUIDocument.Document.IsFamilyDocument
                    ? FamilySource.CurrentFamily
                    : (FamilySources.Contains(saveFamilySource)
                        ? saveFamilySource
                        : FamilySource.OpenedFamilies);
            }

            _familiesToClose = new HashSet<FamilyWrapper>();
            // Every removal path relies on this subscription to record the families that must
            // still be closed.
            FamiliesRemoved += OnFamiliesRemoved;
        }

        /// <summary>
        /// Carries only newly added or reclaimed wrappers from OrderedAppend, but the whole live
        /// Families collection when a cached list is restored.
        /// </summary>
        public event EventHandler<IEnumerable<FamilyWrapper>> FamiliesAdded;

        public event EventHandler<IEnumerable<FamilyWrapper>> FamiliesRemoved;

        public ObservableCollection<FamilyWrapper> Families { get; }

        public List<FamilySource> FamilySources { get; }

        public FamilySource FamilySource
        {
            get => _familySource;
            set
            {
                if (_familySource == value) return;
                
                // Кэшируем семейства для текущего источника
                if (_familiesCache.TryGetValue(_familySource, out var currentCache))
                {
                    currentCache.Clear();
                    currentCache.AddRange(Families);
                }
                else
                {
                    // The first time a source is left, a copy of the current list is stored for
                    // it.
                    _familiesCache.Add(_familySource, Families.ToList());
                }

                _familySource = value;
                OnPropertyChanged(nameof(FamilySource));
                // These visibility properties are computed from FamilySource, so bindings must be
                // told to re-read them.
                OnPropertyChanged(nameof(IsVisibleFromModelControls));
                OnPropertyChanged(nameof(IsVisibleOpenedDocumentControls));
                OnPropertyChanged(nameof(IsVisibleFileControls));
                OnPropertyChanged(nameof(IsVisibleProjectBrowserControls));
                // The families leaving the view are raised as removed before the clear, which also
                // adds them to _familiesToClose; restoring them from the cache later takes them
                // back out of that set.
                FamiliesRemoved?.Invoke(this, Families);
                Families.Clear();
                
                // Пробуем взять семейства из кэша для выбранного источника
                if (_familiesCache.TryGetValue(value, out var cachedFamilies) && cachedFamilies.Count > 0)
                {
                    foreach (var family in cachedFamilies)
                    {
                        _familiesToClose.Remove(family);
                        Families.Add(family);
                    }
                    FamiliesAdded?.Invoke(this, Families);
                }
            }
        }

        public bool IsVisibleFromModelControls => FamilySource == FamilySource.FromModel;

        /// <summary>
        /// OpenedFamilies and CurrentFamily share one set of controls because ReadFamiliesCommand
        /// serves both.
        /// </summary>
        public bool IsVisibleOpenedDocumentControls
        {
            get
            {
                switch (FamilySource)
                {
                    case FamilySource.OpenedFamilies:
                    case FamilySource.CurrentFamily:
                        return true;
                }

                return false;
            }
        }

        public bool IsVisibleFileControls => FamilySource == FamilySource.File;

        public bool IsVisibleProjectBrowserControls =>
            FamilySource == FamilySource.ProjectBrowser;

        public ScopeType InModelScopeType
        {
            get => _inModelScopeType;
            set
            {
                if (_inModelScopeType == value) return;
                _inModelScopeType = value;
                OnPropertyChanged(nameof(InModelScopeType));
                // The ignore-nested option's visibility depends on the scope, so it is re-notified
                // here.
                OnPropertyChanged(nameof(IsVisibleIgnoreNestedFamilies));
            }
        }

        public ElementApplyFilter Filter { get; }
    
        public bool IgnoreNestedFamilies
        {
            get => _ignoreNestedFamilies;
            set
            {
                if (_ignoreNestedFamilies == value) return;
                _ignoreNestedFamilies = value;
                OnPropertyChanged(nameof(IgnoreNestedFamilies));
            }
        }

        /// <summary>
        /// The ignore-nested option is shown only for the InProject and SelectedElement scopes.
        /// </summary>
        public bool IsVisibleIgnoreNestedFamilies =>
            InModelScopeType is ScopeType.InProject or ScopeType.SelectedElement;

        /// <summary>
        /// Each getter builds a new RelayCommand, and every command body runs inside
        /// SafeExecute.Execute.
        /// </summary>
        public ICommand SelectFamiliesFromModelCommand => new RelayCommand(() =>
            SafeExecute.Execute(() =>
            {
                var mainWindow = Interop.GetCurrentWindow();
                // For SelectedElement the main window is hidden so the user can pick in the model;
                // the finally block shows it modally again even if collecting throws.
                if (InModelScopeType == ScopeType.SelectedElement)
                    mainWindow.Hide();
                try
                {
                    OrderedAppend(_ => _familyCollectorService.GetFamiliesFromModel(
                        InModelScopeType,
                        Filter,
                        IgnoreNestedFamilies));
                }
                finally
                {
                    if (InModelScopeType == ScopeType.SelectedElement)
                        ModPlus.ShowModal(mainWindow);
                }
            }));

        public ICommand ReadFamiliesCommand => new RelayCommand(() =>
            SafeExecute.Execute(() =>
            {
                // Only the two opened-document sources are valid here; any other source throws
                // ArgumentOutOfRangeException inside SafeExecute.Execute.
                if (FamilySource == FamilySource.OpenedFamilies)
                    OrderedAppend(_ => _familyCollectorService.GetOpenedFamilies());
                else if (FamilySource == FamilySource.CurrentFamily)
                    OrderedAppend(_ => _familyCollectorService.GetCurrentFamily());
                else
                    throw new ArgumentOutOfRangeException(nameof(FamilySource));
            }));

        /// <summary>
        /// The ResultService is handed to the collector so its messages join those shown at the end
        /// of OrderedAppend.
        /// </summary>
        public ICommand SelectFamiliesFromFilesCommand => new RelayCommand(() =>
            SafeExecute.Execute(() =>
                OrderedAppend(service => _familyCollectorService.GetFamiliesFromFiles(service))));

        public ICommand SelectFamiliesFromFolderCommand => new RelayCommand(() =>
            SafeExecute.Execute(() =>
                OrderedAppend(service => _familyCollectorService.GetFamiliesFromFolder(service))));

        public ICommand SelectFamiliesViewProjectBrowser => new RelayCommand(() =>
            SafeExecute.Execute(() =>
            {
                var mainWindow = Interop.GetCurrentWindow();
                var dialog = new CustomDialog
                    { Title = Language.GetItem("t139") };
                // Categories are gathered before the dialog opens; OK hides the dialog and appends
                // the checked families as new wrappers, and Cancel only hides it. The dialog is
                // shown asynchronously, so this command returns before the user chooses.
                var categories = _familyCollectorService.GetFamiliesForProjectBrwoser();
                var selectFamiliesContext = new ProjectBrowserSelectFamiliesContext(() =>
                    {
                        DialogManager.HideMetroDialogAsync(mainWindow, dialog);
                        OrderedAppend(_ => categories
                            .SelectMany(c => c.Families.Where(f => f.IsChecked))
                            .Select(f => new FamilyWrapper(f.Family)));
                    },
                    () => { DialogManager.HideMetroDialogAsync(mainWindow, dialog); },
                    categories);
                dialog.Content = new ProjectBrowserSelectFamiliesControl { DataContext = selectFamiliesContext };
                DialogManager.ShowMetroDialogAsync(mainWindow, dialog, new MetroDialogSettings { FullHeight = true });
            }));

        /// <summary>
        /// The bound values can hold single wrappers and lists of selected items; both are merged
        /// into one set so each family is removed and reported once.
        /// </summary>
        public ICommand RemoveFamiliesCommand => new RelayCommand<MultiBindingValues>(
            values => SafeExecute.Execute(() =>
            {
                var ff = new HashSet<FamilyWrapper>();
                foreach (var f in values.Values.OfType<FamilyWrapper>())
                {
                    ff.Add(f);
                }

                foreach (var selectedList in values.Values.OfType<IList<object>>())
                {
                    foreach (var wrapper in selectedList.OfType<FamilyWrapper>())
                    {
                        ff.Add(wrapper);
                    }
                }

                // FamiliesRemoved is raised only when at least one wrapper was found.
                if (ff.Any())
                {
                    foreach (var familyWrapper in ff)
                    {
                        Families.Remove(familyWrapper);
                    }

                    FamiliesRemoved?.Invoke(this, ff);
                }
            }));

        public ICommand ClearFamiliesCommand => new RelayCommand(() =>
            SafeExecute.Execute(() =>
            {
                // Raised before Clear because Families itself is passed, and the handler would
                // otherwise see an empty sequence.
                FamiliesRemoved?.Invoke(this, Families);
                Families.Clear();
            }));

        public bool IsEmpty()
        {
            // True only when nothing is listed and nothing is still waiting to be closed.
            return Families.Count == 0 && _familiesToClose.Count == 0;
        }

        public void SaveSettings()
        {
            _userSettingsService.Set(Filter, _ownerContextName + nameof(Filter));
            _userSettingsService.Set(InModelScopeType, _ownerContextName + nameof(InModelScopeType));
            _userSettingsService.Set(FamilySource, _ownerContextName + nameof(FamilySource));
            _userSettingsService.Set(IgnoreNestedFamilies, _ownerContextName + nameof(IgnoreNestedFamilies));
        }

        public void Closing(bool loadBack)
        {
            var mainWindow = (MainWindow)Interop.GetCurrentWindow();
            try
            {
                mainWindow.SetProgressVisibility(true);
                // Listed families from OpenedFamilies are left open, but every entry of
                // _familiesToClose is added without that filter.
                var closeFamilies = Families
                    .Where(f => f.FamilySource != FamilySource.OpenedFamilies)
                    .ToList();
                closeFamilies.AddRange(_familiesToClose);
                mainWindow.SetProgressMaximum(closeFamilies.Count);
                for (var i = 0; i < closeFamilies.Count; i++)
                {
                    var family = closeFamilies[i];
                    // Progress counts from one so the bar reaches its maximum on the last family:
                    // with 3 families the values are 1, 2, 3 against a maximum of 3.
                    mainWindow.SetProgressValue(i + 1);
                    mainWindow.SetProgressFirstText(string.Format(Language.GetItem("t6"), family.Name));
                    // When a placeholder has been created, it is switched to before each family is
                    // handled.
                    if (Interop.PlaceHolderService.PlaceHolderCreated)
                        Interop.PlaceHolderService.SwitchToPlaceHolder();
                    if (loadBack)
                        family.LoadBack();
                    family.Close();
                }
            }
            finally
            {
                // The progress bar is hidden even if loading back or closing a family throws.
                mainWindow.SetProgressVisibility(false);
            }
        }

        private void OnFamiliesRemoved(object sender, IEnumerable<FamilyWrapper> e)
        {
            foreach (var family in e)
            {
                _familiesToClose.Add(family);
            }
        }

        private void OrderedAppend(Func<ResultService, IEnumerable<FamilyWrapper>> getFamiliesAction)
        {
            var resultService = new ResultService();
            var familyCollection = getFamiliesAction.Invoke(resultService).ToList();
            // Walks backwards so RemoveAt does not shift items still to be visited: removing index
            // 3 of 5 leaves indices 0 to 2 unchanged.
            for (var i = familyCollection.Count - 1; i >= 0; i--)
            {
                try
                {
                    var wrapper = familyCollection[i].GetFamilyManagerService();
                    var category = wrapper.GetFamilyCategory();
                    // Families in the divisions category are reported as a warning with the
                    // category name and dropped.
                    if (category.Is(BuiltInCategory.OST_Divisions))
                    {
                        resultService.Add(Language.GetItem("msg33"), category.Name, ResultItemType.Warning);
                        familyCollection.RemoveAt(i);
                    }
                }
                catch (Exception ex)
                {
                    // A family whose error message contains this text is dropped silently; any
                    // other exception is rethrown, ending the whole append before the list
                    // changes.
                    if (ex.Message.Contains("Loaded Family Editing failed"))
                        familyCollection.RemoveAt(i);
                    else
                        throw;
                }
            }

            if (familyCollection.Any())
            {
                // The list is rebuilt from a copy so that the merged result can be re-sorted as a
                // whole.
                var families = Families.ToList();
                var addedFamilies = new List<FamilyWrapper>();
                Families.Clear();
                foreach (var familyWrapper in familyCollection)
                {
                    var added = false;
                    // A family that was removed earlier and is collected again reuses its earlier
                    // wrapper and leaves the close set; the break is needed because the set must
                    // not be changed while it is still being enumerated.
                    foreach (var wrapperToRemove in _familiesToClose)
                    {
                        if (!wrapperToRemove.Equals(familyWrapper)) continue;
                        families.Add(wrapperToRemove);
                        addedFamilies.Add(wrapperToRemove);
                        _familiesToClose.Remove(wrapperToRemove);
                        added = true;
                        break;
                    }

                    if (added) continue;

                    // Otherwise the wrapper is added only if no equal one is listed yet; because
                    // families grows inside this loop, duplicates within one collection are also
                    // filtered.
                    if (families.All(f => !f.Equals(familyWrapper)))
                    {
                        families.Add(familyWrapper);
                        addedFamilies.Add(familyWrapper);
                    }
                }

                // The whole list, old and new entries alike, is re-sorted by Name on every append.
                foreach (var f in families.OrderBy(f => f.Name, new OrdinalStringComparer()))
                {
                    Families.Add(f);
                }

                // Raised whenever something survived filtering, even if every wrapper was already
                // listed and addedFamilies is empty.
                FamiliesAdded?.Invoke(this, addedFamilies);
            }

            // Results are shown even when nothing was added, so warnings about dropped families
            // still reach the user.
            resultService.Show(Interop.GetCurrentWindow(), null, "; ");
        }
    }
}
