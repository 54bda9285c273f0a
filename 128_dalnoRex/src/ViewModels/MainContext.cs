/*
 * Runs the main plugin window. It builds four part providers, sorts them into enabled and disabled
 * lists based on the active Revit document and the state of the family part contexts, and creates
 * each part's view model and ContentControl the first time that part is selected. RenderingCommand
 * must run first: it fills the lists, picks the part to start with and sets the document type
 * text. Selecting a provider shows only the control whose Name matches its PartContextType, saves
 * the choice and closes the selector, and reopening the selector sorts the lists again. Without a
 * purchase or an active trial, the provider list is emptied, so no part can be selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Interop;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using dalnoRex.Abstractions;
using dalnoRex.Enums;
using dalnoRex.PartContexts;
using dalnoRex.Views.PartContextControls;
using Application = System.Windows.Application;
using MessageBox = ModPlusAPI.Windows.MessageBox;

namespace dalnoRex.ViewModels
{
    /// <summary>
    /// Виомодель для окна MainWindow
    /// </summary>
    public class MainContext : ObservableObject
    {
        /// <summary>
        /// Localized plugin name, used as the whole Title or as its prefix.
        /// </summary>
        private readonly string _commonTitle;
        private readonly UIApplication _uiApplication;
        private readonly UserSettingsService _userSettingsService;
        /// <summary>
        /// The providers in a fixed order, which sets the order they are added to the enabled and
        /// disabled lists in FillAndSelectPartContext. Cleared in the constructor when there is no
        /// license.
        /// </summary>
        private readonly List<PartContextProvider> _allPartContextProviders;
        /// <summary>
        /// Localized text naming the kind of active document, written by SetCurrentDocumentType.
        /// </summary>
        private string _currentRevitDocumentType;
        private bool _isOpenContextSelector;
        private PartContextProvider _selectedPartContextProvider;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="MainContext"/>
        /// </summary>
        public MainContext()
        {
            // Settings are kept per plugin name, and the last selected part type is stored under
            // the key "MainContextPartContextType".
            _userSettingsService = new UserSettingsService(ModPlusConnector.Instance.Name);
            _commonTitle = Language.GetPluginLocalName(ModPlusConnector.Instance);
            _uiApplication = ModPlus.UiApplication;

            SpfContext = new SpfContext();

            EnabledPartContextProviders = new ObservableCollection<PartContextProvider>();
            DisabledPartContextProviders = new ObservableCollection<PartContextProvider>();
            ContentControls = new ObservableCollection<ContentControl>();

            // Each provider starts with a null ContentControl; InitPartContextProvider fills it on
            // first selection.
            _allPartContextProviders =
            [
                new PartContextProvider(PartContextType.CreateParametersInProject, Language.GetItem("pcn1"), Language.GetItem("pcd1")),
                new PartContextProvider(PartContextType.CreateParametersInFamilies, Language.GetItem("pcn2"), Language.GetItem("pcd2")),
                new PartContextProvider(PartContextType.EditParametersInProject, Language.GetItem("pcn4"), Language.GetItem("pcd4")),
                new PartContextProvider(PartContextType.EditParametersInFamiles, Language.GetItem("pcn5"), Language.GetItem("pcd5"))
            ];

            // With a trial, the trial message shows the days left and all parts stay available.
            // With no trial, the no-license message shows and the providers are cleared, so
            // FillAndSelectPartContext adds nothing and the selection stays null.
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, out var testDays))
                {
                    TrialPeriodDaysLeft = testDays;
                    IsVisibleTrialVersionMessage = true;
                }
                else
                {
                    IsVisibleTrialVersionMessage = false;
                    IsVisibleNoLicenseMessage = true;
                    _allPartContextProviders.Clear();
                }
            }
        }

        public string NoteAboutSectionEnabled => Language.GetItem("t202");

        public SpfContext SpfContext { get; }

        /// <summary>
        /// Each of these stays null until its part is first selected; IsEnabledPartContext reads
        /// the two family contexts to decide which family part is allowed.
        /// </summary>
        public CreateInProjectContext CreateInProjectContext { get; private set; }
        public CreateInFamiliesContext CreateInFamiliesContext { get; private set; }
        public EditInProjectContext EditInProjectContext { get; private set; }
        public EditInFamiliesContext EditInFamiliesContext { get; private set; }

        /// <summary>
        /// Gives for example "Name: DisplayName" once a part is chosen; the
        /// SelectedPartContextProvider setter raises the change for this property.
        /// </summary>
        public string Title => SelectedPartContextProvider is null
                                                    ? _commonTitle
                                                    : $"{_commonTitle}: {SelectedPartContextProvider.DisplayName}";

        /// <summary>
        /// These three are set only in the constructor, so they raise no change notification.
        /// </summary>
        public bool IsVisibleTrialVersionMessage { get; }

        public bool IsVisibleNoLicenseMessage { get; }

        public int TrialPeriodDaysLeft { get; }

        public string CurrentRevitDocumentType
        {
            get => _currentRevitDocumentType;
            set
            {
                // Change is raised only when the text actually differs.
                if (_currentRevitDocumentType == value)
                    return;
                _currentRevitDocumentType = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<PartContextProvider> EnabledPartContextProviders { get; }
        public ObservableCollection<PartContextProvider> DisabledPartContextProviders { get; }

        public PartContextProvider SelectedPartContextProvider
        {
            get => _selectedPartContextProvider;
            set
            {
                // PartContextProvider declares no Equals, so this compares references; picking the
                // same provider again returns here without closing the selector.
                if (Equals(_selectedPartContextProvider, value))
                    return;
                _selectedPartContextProvider = value;
                if (value != null)
                {
                    // The context must be created first because it adds the ContentControl to
                    // ContentControls, which the loop below needs in order to make it visible.
                    InitPartContextProvider(value);
                    // Runs on every selection, not only on the first one.
                    UpdatePartContextProviderProperties(value);

                    foreach (var contentControl in ContentControls)
                    {
                        // Controls are named after PartContextType.ToString(), so selecting
                        // EditParametersInProject shows that control and collapses all the others.
                        contentControl.Visibility = contentControl.Name == value.PartContextType.ToString()
                                                        ? Visibility.Visible
                                                        : Visibility.Collapsed;
                    }
                }

                OnPropertyChanged();
                // A null value skips all part setup but still closes the selector and updates
                // Title; only a non-null choice is saved.
                IsOpenContextSelector = false;
                if (value != null)
                    _userSettingsService.Set(value.PartContextType, "MainContextPartContextType");

                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Коллекция всех ContentControl, содержащих в DataContext все контексты каждой части
        /// </summary>
        public ObservableCollection<ContentControl> ContentControls { get; }

        /// <summary>
        /// Setter for the selector popup's open state.
        /// </summary>
        public bool IsOpenContextSelector
        {
            get => _isOpenContextSelector;
            set
            {
                if (_isOpenContextSelector == value) return;
                _isOpenContextSelector = value;
                OnPropertyChanged();

                // Lists are re-sorted only when the selector opens, because the active document or
                // the family contexts may have changed since the last check.
                if (value)
                    CheckPartContextEnabling();
            }
        }

        /// <summary>
        /// A new command object is created each time the property is read.
        /// </summary>
        public ICommand OpenContextSelectorCommand => new RelayCommand(() => IsOpenContextSelector = true);

        public ICommand RenderingCommand =>
            new RelayCommand(() =>
            {
                try
                {
                    // Errors that escape are shown as a message with the localized "err1" text and
                    // the full exception.
                    FillAndSelectPartContext();
                }
                catch (Exception exception)
                {
                    MessageBox.Show($"{Language.GetItem("err1")}: {exception}");
                }
            });

        public ICommand ClosingCommand =>
            new RelayCommand(() =>
            {
                try
                {
                    // Providers with a null ContentControl were never selected and have no context
                    // to close. Each DataContext is cast to IPartContext.
                    foreach (var partContextProvider in _allPartContextProviders.Where(c => c.ContentControl is not null))
                    {
                        ((IPartContext)partContextProvider.ContentControl!.DataContext).Closing();
                    }

                    // Runs after all the part contexts have closed.
                    SpfContext.RestoreSpf();

                }
                catch (Exception exception)
                {
                    MessageBox.Show($"{Language.GetItem("err2")}: {exception}");
                }
            });

        /// <summary>
        /// Adds providers to the two lists without clearing them first, then sets the starting
        /// selection.
        /// </summary>
        private void FillAndSelectPartContext()
        {
            SafeExecute.Execute(() =>
            {
                foreach (var partContextProvider in _allPartContextProviders)
                {
                    if (IsEnabledPartContext(partContextProvider.PartContextType))
                        EnabledPartContextProviders.Add(partContextProvider);
                    else
                        DisabledPartContextProviders.Add(partContextProvider);
                }

                var activeDocument = _uiApplication.ActiveUIDocument?.Document;
                // The saved type only counts for a project document; it is replaced when there is
                // no document or when the document is a family.
                var partContextType = _userSettingsService.Get<PartContextType>("MainContextPartContextType");

                if (activeDocument is null)
                {
                    partContextType = PartContextType.EditParametersInFamiles;
                }
                else if (activeDocument.IsFamilyDocument)
                {
                    // Any FamilyStartupSection value other than the two listed falls back to
                    // EditParametersInFamiles.
                    partContextType = CommonSettings.FamilyStartupSection switch
                    {
                        FamilyStartupSection.EditParametersInFamiles => PartContextType.EditParametersInFamiles,
                        FamilyStartupSection.CreateParametersInFamilies => PartContextType.CreateParametersInFamilies,
                        _ => PartContextType.EditParametersInFamiles
                    };
                }

                // If the wanted part is disabled, the first enabled one is used. With no document
                // the type is EditParametersInFamiles, which is enabled while
                // CreateInFamiliesContext is still null. If nothing is enabled, the result is
                // null.
                SelectedPartContextProvider =
                    EnabledPartContextProviders.FirstOrDefault(p => p.PartContextType == partContextType)
                    ?? EnabledPartContextProviders.FirstOrDefault();

                // Runs after the selection so the header text matches the current document.
                SetCurrentDocumentType();
            });
        }

        private void CheckPartContextEnabling()
        {
            // Walks backward so that RemoveAt does not shift items that have not been checked yet.
            // Moved items are added at the end, so the order of the lists can drift from the order
            // in _allPartContextProviders.
            for (var i = EnabledPartContextProviders.Count - 1; i >= 0; i--)
            {
                if (IsEnabledPartContext(EnabledPartContextProviders[i].PartContextType))
                    continue;
                DisabledPartContextProviders.Add(EnabledPartContextProviders[i]);
                EnabledPartContextProviders.RemoveAt(i);
            }

            // Runs after the first loop; items just moved here are checked again but stay, because
            // the result for them is the same.
            for (var i = DisabledPartContextProviders.Count - 1; i >= 0; i--)
            {
                if (!IsEnabledPartContext(DisabledPartContextProviders[i].PartContextType))
                    continue;
                EnabledPartContextProviders.Add(DisabledPartContextProviders[i]);
                DisabledPartContextProviders.RemoveAt(i);
            }

            SetCurrentDocumentType();
        }

        /// <summary>
        /// Uses "t1" when there is no document, "t2" for a family document and "t3" for a project
        /// document.
        /// </summary>
        private void SetCurrentDocumentType()
        {
            var activeDocument = _uiApplication.ActiveUIDocument?.Document;
            if (activeDocument is null)
                CurrentRevitDocumentType = Language.GetItem("t1");
            else if (activeDocument.IsFamilyDocument)
                CurrentRevitDocumentType = Language.GetItem("t2");
            else
                CurrentRevitDocumentType = Language.GetItem("t3");
        }

        /// <summary>
        /// Returns at once when the control already exists, so each part's context and control are
        /// built only once.
        /// </summary>
        private void InitPartContextProvider(PartContextProvider partContextProvider)
        {
            SafeExecute.Execute(() =>
            {
                if (partContextProvider.ContentControl is not null)
                    return;

                switch (partContextProvider.PartContextType)
                {
                    // Each case follows the same order: create the context, subscribe to Executed,
                    // call Initialize, then wrap it in a named ContentControl and add that control
                    // to ContentControls.
                    case PartContextType.CreateParametersInProject:
                        CreateInProjectContext = new CreateInProjectContext(this);
                        CreateInProjectContext.Executed += ContextOnExecuted;
                        CreateInProjectContext.Initialize();
                        partContextProvider.ContentControl = new ContentControl
                        {
                            Name = partContextProvider.PartContextType.ToString(),
                            Content = new CreateInProjectControl(),
                            DataContext = CreateInProjectContext
                        };
                        ContentControls.Add(partContextProvider.ContentControl);
                        break;
                    case PartContextType.CreateParametersInFamilies:
                        // The family parts also get the settings service; the project parts get
                        // only this view model.
                        CreateInFamiliesContext = new CreateInFamiliesContext(this, _userSettingsService);
                        CreateInFamiliesContext.Executed += ContextOnExecuted;
                        CreateInFamiliesContext.Initialize();
                        partContextProvider.ContentControl = new ContentControl
                        {
                            Name = partContextProvider.PartContextType.ToString(),
                            Content = new CreateInFamiliesControl(),
                            DataContext = CreateInFamiliesContext
                        };
                        ContentControls.Add(partContextProvider.ContentControl);
                        break;
                    case PartContextType.EditParametersInProject:
                        EditInProjectContext = new EditInProjectContext(this);
                        EditInProjectContext.Executed += ContextOnExecuted;
                        EditInProjectContext.Initialize();
                        partContextProvider.ContentControl = new ContentControl
                        {
                            Name = partContextProvider.PartContextType.ToString(),
                            Content = new EditInProjectControl(),
                            DataContext = EditInProjectContext
                        };
                        ContentControls.Add(partContextProvider.ContentControl);
                        break;
                    case PartContextType.EditParametersInFamiles:
                        EditInFamiliesContext = new EditInFamiliesContext(this, _userSettingsService);
                        EditInFamiliesContext.Executed += ContextOnExecuted;
                        EditInFamiliesContext.Initialize();
                        partContextProvider.ContentControl = new ContentControl
                        {
                            Name = partContextProvider.PartContextType.ToString(),
                            Content = new EditInFamiliesControl(),
                            DataContext = EditInFamiliesContext
                        };
                        ContentControls.Add(partContextProvider.ContentControl);
                        break;
                    default:
                        // Reached only for a PartContextType value outside the four handled here.
                        throw new ArgumentOutOfRangeException();
                }
            });
        }

        /// <summary>
        /// Relies on ContentControl already being set by InitPartContextProvider. Only the
        /// create-in-project part has a step to refresh, its paste-from-clipboard availability.
        /// </summary>
        private void UpdatePartContextProviderProperties(PartContextProvider partContextProvider)
        {
            SafeExecute.Execute(() =>
            {
                if (((FrameworkElement)partContextProvider.ContentControl!)
                    .DataContext is CreateInProjectContext createInProjectContext)
                {
                    createInProjectContext.RiseIsEnabledPasteCategoriesFromClipboard();
                }
            });
        }

        /// <summary>
        /// When the create-in-project part reports that it ran, the edit-in-project part is
        /// initialized again, but only if it was already created. Other part types are ignored.
        /// </summary>
        private void ContextOnExecuted(object sender, PartContextType e)
        {
            if (e == PartContextType.CreateParametersInProject)
            {
                var editInProjectContextProvider = _allPartContextProviders.FirstOrDefault(p =>
                    p.PartContextType == PartContextType.EditParametersInProject &&
                    p.ContentControl != null);

                if (editInProjectContextProvider is not null)
                {
                    ((EditInProjectContext)((FrameworkElement)editInProjectContextProvider.ContentControl!).DataContext)
                        .Initialize();
                }
            }
        }

        /// <summary>
        /// The two family parts exclude each other: each one is enabled unless the other's context
        /// exists and its FamiliesContext is not empty. For example, once EditInFamiliesContext has
        /// families loaded, CreateParametersInFamilies is disabled.
        /// </summary>
        private bool IsEnabledPartContext(PartContextType partContextType)
        {
            // With no document, both project parts are disabled.
            if (_uiApplication.ActiveUIDocument is null || _uiApplication.ActiveUIDocument.Document is null)
            {
                switch (partContextType)
                {
                    case PartContextType.CreateParametersInProject:
                        return false;
                    case PartContextType.CreateParametersInFamilies:
                        return EditInFamiliesContext is null
                               || EditInFamiliesContext.FamiliesContext.IsEmpty();
                    case PartContextType.EditParametersInProject:
                        return false;
                    case PartContextType.EditParametersInFamiles:
                        return CreateInFamiliesContext is null
                               || CreateInFamiliesContext.FamiliesContext.IsEmpty();
                    default:
                        throw new ArgumentOutOfRangeException(nameof(partContextType), partContextType, null);
                }
            }

            // With a document open, the project parts are allowed only in a project document; the
            // family rules do not depend on the kind of document.
            var isFamilyDocument = _uiApplication.ActiveUIDocument.Document.IsFamilyDocument;

            switch (partContextType)
            {
                case PartContextType.CreateParametersInProject:
                    return !isFamilyDocument;
                case PartContextType.CreateParametersInFamilies:
                    return EditInFamiliesContext is null
                           || EditInFamiliesContext.FamiliesContext.IsEmpty();
                case PartContextType.EditParametersInProject:
                    return !isFamilyDocument;
                case PartContextType.EditParametersInFamiles:
                    return CreateInFamiliesContext is null
                           || CreateInFamiliesContext.FamiliesContext.IsEmpty();
                default:
                    throw new ArgumentOutOfRangeException(nameof(partContextType), partContextType, null);
            }
        }
    }
}
