/*
 * Drives the main window: it keeps four section providers, sorts them into enabled and disabled
 * lists based on the active Revit document, and builds each section's view model and WPF control
 * only the first time that section is selected. The window's load command runs
 * FillAndSelectPartContext, which fills the two lists and picks a start section from the saved
 * setting or the document kind. Selecting a section shows its control, hides the others, closes
 * the selector and saves the choice. Opening the selector re-checks which sections are enabled.
 * The closing command calls Closing on every section built so far and then restores the spf state.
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
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using dalnoRex.Abstractions;
using dalnoRex.Enums;
using dalnoRex.Models;
using dalnoRex.PartContexts;
using dalnoRex.Views.PartContextControls;
using Language = ModPlusAPI.Language;
using MessageBox = ModPlusAPI.Windows.MessageBox;

namespace dalnoRex.ViewModels
{
    /// <summary>
    /// Контекст главного окна приложения
    /// </summary>
    public class MainContext : ObservableObject
    {
        /// <summary>
        /// Plugin's localized name; Title appends the selected section's display name to it after a
        /// colon.
        /// </summary>
        private readonly string _commonTitle;
        private readonly UIApplication _uiApplication;
        private readonly UserSettingsService _userSettingsService;

        /// <summary>
        /// Master list that both observable lists are filled from; ClosingCommand and
        /// ContextOnExecuted search it, because a provider may sit in either list at any moment.
        /// </summary>
        private readonly List<PartContextProvider> _allPartContextProviders;

        private string _currentRevitDocumentType;
        private bool _isOpenContextSelector;

        /// <summary>
        /// Stays null until FillAndSelectPartContext picks a provider, and remains null if no
        /// provider is enabled.
        /// </summary>
        private PartContextProvider _selectedPartContextProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainContext"/> class.
        /// </summary>
        public MainContext()
        {
            // Settings are keyed by the plugin name; the last selected section is stored under
            // "MainContextPartContextType".
            _userSettingsService = new UserSettingsService(ModPlusConnector.Instance.Name);
            _commonTitle = Language.GetPluginLocalName(ModPlusConnector.Instance);
            _uiApplication = RenbeRia.ModPlus.UiApplication;
            SpfContext = new SpfContext();
            EnabledPartContextProviders = new ObservableCollection<PartContextProvider>();
            DisabledPartContextProviders = new ObservableCollection<PartContextProvider>();
            ContentControls = new ObservableCollection<ContentControl>();
            
            // The capacity of 4 matches the four entries, and their order here is the order they
            // get on the first fill of the enabled and disabled lists.
            _allPartContextProviders = new List<PartContextProvider>(4)
            {
                new PartContextProvider(PartContextType.CreateParametersInProject, Language.GetItem("pcn1"),
                    Language.GetItem("pcd1")),
                new PartContextProvider(PartContextType.CreateParametersInFamilies, Language.GetItem("pcn2"),
                    Language.GetItem("pcd2")),
                new PartContextProvider(PartContextType.EditParametersInProject, Language.GetItem("pcn4"),
                    Language.GetItem("pcd4")),
                new PartContextProvider(PartContextType.EditParametersInFamiles, Language.GetItem("pcn5"),
                    Language.GetItem("pcd5"))
            };

            // When the plugin is not bought, an active trial only shows the days-left message.
            // Otherwise the no-license message is shown and the provider list is emptied, so
            // FillAndSelectPartContext adds nothing and the selection stays null.
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, out var remainingDays))
                {
                    TrialPeriodDaysLeft = remainingDays;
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

        /// <summary>
        /// Примечание к разделу доступности разделов
        /// </summary>
        public string NoteAboutSectionEnabled => Language.GetItem("t202");

        /// <summary>
        /// Контекст для работы со spf-файлами
        /// </summary>
        public SpfContext SpfContext { get; }

        /// <summary>
        /// Контекст раздела "Создание параметров в проекте"
        /// </summary>
        public CreateInProjectContext CreateInProjectContext { get; private set; }

        /// <summary>
        /// Контекст раздела "Создание параметров в семействах"
        /// </summary>
        public CreateInFamiliesContext CreateInFamiliesContext { get; private set; }

        /// <summary>
        /// Контекст раздела "Редактирование параметров семейства в проекте"
        /// </summary>
        public EditInProjectContext EditInProjectContext { get; private set; }

        /// <summary>
        /// Контекст раздела "Редактирование параметров в семействах"
        /// </summary>
        public EditInFamiliesContext EditInFamiliesContext { get; private set; }

        /// <summary>
        /// Название для окна
        /// </summary>
        public string Title => SelectedPartContextProvider != null
            ? _commonTitle + ": " + SelectedPartContextProvider.DisplayName
            : _commonTitle;

        /// <summary>
        /// Видимость сообщения о том, что идет пробный период действия плагина
        /// </summary>
        public bool IsVisibleTrialVersionMessage { get; }

        /// <summary>
        /// Видимость сообщения о том, что пробный период закончен
        /// </summary>
        public bool IsVisibleNoLicenseMessage { get; }

        /// <summary>
        /// Осталось дней пробного периода
        /// </summary>
        public int TrialPeriodDaysLeft { get; }

        /// <summary>
        /// Название текущего типа документа
        /// </summary>
        public string CurrentRevitDocumentType
        {
            get => _currentRevitDocumentType;
            set
            {
                // SetCurrentDocumentType reassigns this text every time the selector opens, so
                // this guard raises a change only when the label really changes.
                if (_currentRevitDocumentType == value)
                    return;
                _currentRevitDocumentType = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Доступные к применению контексты
        /// </summary>
        public ObservableCollection<PartContextProvider> EnabledPartContextProviders { get; }

        /// <summary>
        /// Недоступные к применению контексты
        /// </summary>
        public ObservableCollection<PartContextProvider> DisabledPartContextProviders { get; }

        /// <summary>
        /// Выбранный контекст
        /// </summary>
        public PartContextProvider SelectedPartContextProvider
        {
            get => _selectedPartContextProvider;
            set
            {
                // Picking the already selected provider does nothing, so building and visibility
                // switching do not run again.
                if (_selectedPartContextProvider == value)
                    return;
                _selectedPartContextProvider = value;

                if (value != null)
                {
                    // Building first adds a new control to ContentControls before the loop below
                    // runs, so that control is made visible in the same step; for example, a first
                    // pick of EditParametersInProject adds a control with that name, shows it and
                    // hides the rest.
                    InitPartContextProvider(value);
                    UpdatePartContextProviderProperties(value);

                    foreach (var contentControl in ContentControls)
                    {
                        // This matches on the Name that InitPartContextProvider sets from the enum
                        // value's ToString.
                        contentControl.Visibility = contentControl.Name == value.PartContextType.ToString()
                            ? Visibility.Visible
                            : Visibility.Hidden;
                    }
                }

                OnPropertyChanged();
                // нужно закрыть
                IsOpenContextSelector = false;
                // Only a non-null choice is saved, so a null selection leaves the last saved
                // section in place.
                if (value != null)
                    _userSettingsService.Set(value.PartContextType, "MainContextPartContextType");

                // Title is computed from the selection, so it has to be raised on its own.
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Контролы выбранных разделов
        /// </summary>
        public ObservableCollection<ContentControl> ContentControls { get; }

        /// <summary>
        /// Признак открытия выпадающего списка с категориями
        /// </summary>
        public bool IsOpenContextSelector
        {
            get => _isOpenContextSelector;
            set
            {
                if (_isOpenContextSelector == value)
                    return;
                _isOpenContextSelector = value;
                OnPropertyChanged();
                // Enabling is re-checked on each opening, because the active document or the state
                // of the families sections may have changed since the last check.
                if (value)
                    CheckPartContextEnabling();
            }
        }

        /// <summary>
        /// Команда изменения признака <see cref="IsOpenContextSelector"/> при нажатии на кнопку
        /// </summary>
        public ICommand OpenContextSelectorCommand =>
            new RelayCommand(() => IsOpenContextSelector = true);

        /// <summary>
        /// Команда для события загрузки окна
        /// </summary>
        public ICommand RenderingCommand =>
            new RelayCommand(() =>
            {
                // Any failure while filling or selecting is shown in a message box with the
                // localized "err1" prefix instead of being passed on.
                try
                {
                    FillAndSelectPartContext();
                }
                catch (Exception exception)
                {
                    MessageBox.Show($"{Language.GetItem("err1")}: {exception}");
                }
            });

        /// <summary>
        /// Команда для события закрытия окна
        /// </summary>
        public ICommand ClosingCommand =>
            new RelayCommand(() =>
            {
                try
                {
                    // Only providers whose control was built have a section view model; the
                    // DataContext of each is cast to IPartContext to call Closing.
                    foreach (var contextProvider in _allPartContextProviders
                        .Where(c => c.ContentControl != null))
                    {
                        ((IPartContext)contextProvider.ContentControl.DataContext).Closing();
                    }

                    // This is reached only if every built section's Closing returned without
                    // throwing.
                    SpfContext.RestoreSpf();
                }
                catch (Exception exception)
                {
                    MessageBox.Show($"{Language.GetItem("err2")}: {exception}");
                }
            });

        /// <summary>
        /// Puts each provider into the enabled or disabled list, then chooses the start section.
        /// With no document it uses EditParametersInFamiles, with a family document it follows the
        /// family startup setting, and with a project document it uses the saved value. If the
        /// chosen type is not enabled, it falls back to the first enabled provider, or to null if
        /// the list is empty.
        /// </summary>
        private void FillAndSelectPartContext()
        {
            SafeExecute.Execute(() =>
            {
                foreach (var contextProvider in _allPartContextProviders)
                {
                    if (IsEnabledPartContext(contextProvider.PartContextType))
                        EnabledPartContextProviders.Add(contextProvider);
                    else
                        DisabledPartContextProviders.Add(contextProvider);
                }

                var doc = _uiApplication.ActiveUIDocument?.Document;
                // The saved value is read in every case but is only kept for project documents;
                // the branches below overwrite it otherwise.
                var partContextType = _userSettingsService.Get<PartContextType>("MainContextPartContextType");

                if (doc == null)
                {
                    partContextType = PartContextType.EditParametersInFamiles;
                }
                else if (doc.IsFamilyDocument)
                {
                    // Only two startup values map directly; any other value falls back to editing
                    // in families.
                    partContextType = Interop.CommonSettings.FamilyStartupSection switch
                    {
                        FamilyStartupSection.EditParametersInFamiles => PartContextType.EditParametersInFamiles,
                        FamilyStartupSection.CreateParametersInFamilies => PartContextType.CreateParametersInFamilies,
                        _ => PartContextType.EditParametersInFamiles
                    };
                }

                // Example: in a project document with CreateParametersInProject saved, that
                // provider is enabled and gets selected; in a family document the same saved value
                // is replaced by the startup setting before this lookup.
                SelectedPartContextProvider = EnabledPartContextProviders.FirstOrDefault(p => p.PartContextType == partContextType) ??
                                              EnabledPartContextProviders.FirstOrDefault();
                
                SetCurrentDocumentType();
            });
        }

        /// <summary>
        /// Moves providers whose enabled state has changed between the two lists. Each loop walks
        /// backwards so RemoveAt does not shift indices that are still to be visited. Moved items
        /// are appended at the end, so list order can drift from the initial order.
        /// </summary>
        private void CheckPartContextEnabling()
        {
            for (var i = EnabledPartContextProviders.Count - 1; i >= 0; i--)
            {
                if (IsEnabledPartContext(EnabledPartContextProviders[i].PartContextType))
                    continue;
                DisabledPartContextProviders.Add(EnabledPartContextProviders[i]);
                EnabledPartContextProviders.RemoveAt(i);
            }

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
        /// Chooses one of three localized labels: no open document, family document, or project
        /// document.
        /// </summary>
        private void SetCurrentDocumentType()
        {
            var doc = _uiApplication.ActiveUIDocument?.Document;
            if (doc == null)
                CurrentRevitDocumentType = Language.GetItem("t1");
            else if (doc.IsFamilyDocument)
                CurrentRevitDocumentType = Language.GetItem("t2");
            else
                CurrentRevitDocumentType = Language.GetItem("t3");
        }

        /// <summary>
        /// Builds a section only once; a non-null ContentControl marks it as built. Each branch
        /// creates the view model, subscribes to Executed, calls Initialize, and wraps the matching
        /// view in a ContentControl named after the enum value. Storing the view model in its
        /// property also lets IsEnabledPartContext inspect it. Failures, including the unknown-type
        /// throw, are handled by SafeExecute.
        /// </summary>
        private void InitPartContextProvider(PartContextProvider partContextProvider)
        {
            SafeExecute.Execute(() =>
            {
                if (partContextProvider.ContentControl != null)
                    return;

                switch (partContextProvider.PartContextType)
                {
                    case PartContextType.CreateParametersInProject:
                        CreateInProjectContext = new CreateInProjectContext(this);
                        // The handler is attached before Initialize runs.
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
                        // The families sections also get the shared settings service, unlike the
                        // project sections.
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
                        // An unknown section type throws here, and SafeExecute handles it.
                        throw new ArgumentOutOfRangeException();
                }
            });
        }

        /// <summary>
        /// Refreshes per-selection state of an already built section; at present only the
        /// create-in-project section has something to refresh, namely whether pasting categories
        /// from the clipboard is enabled. It relies on InitPartContextProvider having set
        /// ContentControl; if it did not, the failure goes to SafeExecute.
        /// </summary>
        private void UpdatePartContextProviderProperties(PartContextProvider partContextProvider)
        {
            SafeExecute.Execute(() =>
            {
                switch (partContextProvider.ContentControl.DataContext)
                {
                    case CreateInProjectContext createInProjectContext:
                        createInProjectContext.RiseIsEnabledPasteCategoriesFromClipboard();
                        break;
                }
            });
        }

        /// <summary>
        /// Reacts only to an execution in the create-in-project section: if the edit-in-project
        /// section has already been built, its view model is initialized again. If that section has
        /// not been built yet, nothing happens, because it will initialize itself when first
        /// selected.
        /// </summary>
        private void ContextOnExecuted(object sender, PartContextType e)
        {
            if (e != PartContextType.CreateParametersInProject)
                return;
            var editInProjectContextProvider = _allPartContextProviders
                .FirstOrDefault(p =>
                    p.PartContextType == PartContextType.EditParametersInProject && p.ContentControl != null);
            if (editInProjectContextProvider != null)
            {
                ((EditInProjectContext)editInProjectContextProvider.ContentControl.DataContext).Initialize();
            }
        }

        /// <summary>
        /// Without a document, both project sections are disabled. With a document, the project
        /// sections are enabled only for a non-family document. Creating in families is enabled
        /// unless the edit-in-families view model exists and its FamiliesContext is not empty, and
        /// editing in families follows the mirror rule. As a result, once one families section
        /// holds families, the other one is switched off.
        /// </summary>
        private bool IsEnabledPartContext(PartContextType partContextType)
        {
            
            if (_uiApplication.ActiveUIDocument == null || _uiApplication.ActiveUIDocument.Document == null)
            {
                return partContextType switch
                {
                    PartContextType.CreateParametersInProject => false,
                    PartContextType.CreateParametersInFamilies => EditInFamiliesContext == null || EditInFamiliesContext.FamiliesContext.IsEmpty(),
                    PartContextType.EditParametersInProject => false,
                    PartContextType.EditParametersInFamiles => CreateInFamiliesContext == null || CreateInFamiliesContext.FamiliesContext.IsEmpty(),
                    _ => throw new ArgumentOutOfRangeException(nameof(partContextType), partContextType, null)
                };
            }
            var isFamilyDoc = _uiApplication.ActiveUIDocument.Document.IsFamilyDocument;
            return partContextType switch
            {
                PartContextType.CreateParametersInProject => !isFamilyDoc,
                PartContextType.CreateParametersInFamilies => EditInFamiliesContext == null || EditInFamiliesContext.FamiliesContext.IsEmpty(),
                PartContextType.EditParametersInProject => !isFamilyDoc,
                PartContextType.EditParametersInFamiles => CreateInFamiliesContext == null || CreateInFamiliesContext.FamiliesContext.IsEmpty(),
                _ => throw new ArgumentOutOfRangeException(nameof(partContextType), partContextType, null)
            };
        }
    }
}
