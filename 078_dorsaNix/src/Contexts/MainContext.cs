/*
 * Acts as the root view model of the main window. It works out the licence state, builds the tab
 * subcontexts, and keeps a list of named configurations that it loads from and saves to the
 * organisation settings storage. Selecting a configuration, either through the setter or by
 * loading, clears the flat lists in the subcontexts and reinitialises parameters, numbering,
 * checks and room-area sources for the new one. A tab change decides which subcontext has a
 * selection monitor and refreshes that tab's flats context. Activating a view in a different Revit
 * document re-reads room parameters and element names. The subcontexts must exist before any
 * configuration is assigned, because the change handler calls into them.
 */
namespace dorsaNix.Contexts
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Events;
    using Microsoft.Win32;
    using RenbeRia;
    using RenbeRia.Models;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.IO;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Services;
    using ModPlusStyle.Controls.Dialogs;
    using Models;
    using Parts;
    using Services;
    using Utils;
    using View;

    internal class MainContext : ObservableObject
    {
        /// <summary>
        /// Per-user key/value store that holds the side-menu flag and the id of the last chosen
        /// configuration.
        /// </summary>
        private readonly UserConfigFileUtils _userConfigFileUtils;
        /// <summary>
        /// Stays false until LoadConfigurations has finished filling Configurations.
        /// SaveConfigurations does nothing while it is false, so a failed or pending load never
        /// writes an empty or partial list over the stored configurations.
        /// </summary>
        private bool _canSave;
        /// <summary>
        /// Hash code of the document from the last handled ViewActivated event. It is null until
        /// the first event, so the first activation always triggers a refill.
        /// </summary>
        private int? _currentDocumentHashCode;

        public MainContext(MainWindow mainWindow)
        {
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
            var trialDaysLeft = 0;
            // A bought function and an active trial both unlock the full version. Only the trial
            // shows the days-left message, and with neither the no-licence message is shown.
            if (Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                IsFullVersion = true;
            }
            else if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, ref trialDaysLeft))
            {
                IsFullVersion = true;
                TrialPeriodDaysLeft = trialDaysLeft;
                IsVisibleTrialVersionMessage = true;
            }
            else
            {
                IsFullVersion = false;
                IsVisibleNoLicenseMessage = true;
            }

            MainWindow = mainWindow;
            // trialDaysLeft stays 0 unless TestPeriodIsOn filled it through the ref argument.
            TrialPeriodDaysLeft = trialDaysLeft;

            // subcontexts
            ParametersPartContext = new ParametersPartContext(this);
            InitialCheckPartContext = new InitialCheckPartContext(this);
            LockedFlatsContext = new LockedFlatsContext(this);
            FlatsCollectorContext = new FlatsCollectorContext(this);
            SourcesContext = new SourcesContext(this);
            FlatsComputeContext = new FlatsComputeContext(this);
            FlatEditorContext = new FlatEditorContext(this);
            NumerateContext = new NumerateContext(this);
            ClassificationContext = new ClassificationContext(this);

            // Before the selected config file switches, the current list is saved to the old file,
            // but only if one was selected. After the switch, the list is reloaded from the new
            // file.
            StorageFile = new OrgSettingsService(ModPlusConnector.Instance);
            StorageFile.SelectedConfigFileChanging += (_, _) =>
            {
                if (StorageFile.SelectedConfigFile != null)
                    SaveConfigurations();
            };
            StorageFile.SelectedConfigFileChanged += (_, _) =>
            {
                LoadConfigurations();
            };

            // When ModPlus.UiApplication is null, no ViewActivated handler is attached, so
            // document switches will not refresh the parameter lists.
            var uiApplication = ModPlus.UiApplication;
            if (uiApplication != null)
            {
                uiApplication.ViewActivated += UiApplicationOnViewActivated;
            }

            // The list must exist before FillRoomParameters, which clears and refills this same
            // instance.
            RoomCategoryParameterNamesItems = new List<CategoryParameterNamesItem>();

            FillRoomParameters();
        }

        public MainWindow MainWindow { get; }

        public bool IsFullVersion { get; }

        public bool IsVisibleTrialVersionMessage { get; }

        public bool IsVisibleNoLicenseMessage { get; }

        public bool IsVisibleLicenseMessagesSeparator => IsVisibleNoLicenseMessage || IsVisibleTrialVersionMessage;

        public int TrialPeriodDaysLeft { get; }

        private int selectedTabIndex;

        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set
            {
                // Setting the same index is ignored, so the tab actions below run only on a real
                // change.
                if (selectedTabIndex == value)
                    return;
                selectedTabIndex = value;
                OnPropertyChanged();
                RunActionOnTabIndexChanged();
            }
        }

        public bool IsOpenSideMenu
        {
            // Stored in the user config file; true is the default when nothing has been saved yet.
            get => _userConfigFileUtils.GetValue(true, "IsOpenSideMenu");
            set
            {
                _userConfigFileUtils.SetValue(value, "IsOpenSideMenu");
                OnPropertyChanged();
            }
        }

        public ICommand SwitchSideMenuCommand => new RelayCommand(() => SafeExecute.Execute(() => IsOpenSideMenu = !IsOpenSideMenu));

        public OrgSettingsService StorageFile { get; }

        public ObservableCollection<Configuration> Configurations { get; } = new();

        public Configuration Configuration
        {
            get => App.Configuration;
            set
            {
                // The settings handler moves from the old configuration to the new one, so only
                // the active configuration's settings changes reach SettingsOnPropertyChanged.
                if (App.Configuration != null)
                    App.Configuration.Settings.PropertyChanged -= SettingsOnPropertyChanged;

                App.Configuration = value;

                if (App.Configuration != null)
                    App.Configuration.Settings.PropertyChanged += SettingsOnPropertyChanged;

                // Only a non-null choice is persisted, so removing the last configuration leaves
                // the previous id in the user config.
                if (value != null)
                    _userConfigFileUtils.SetValue(value.Id.ToString(), "Configuration");
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasConfiguration));
                // OnConfigurationChanged runs last, after bindings are notified, and rebuilds the
                // subcontext state for the new value.
                OnConfigurationChanged();
            }
        }

        public bool HasConfiguration => Configuration != null;

        public ICommand AddConfigurationCommand => new RelayCommand(() => SafeExecute.ExecuteAsync(async () =>
        {
            var name = await DialogManager.ShowInputAsync(MainWindow, Language.GetCommonItem("configurationEnterName"), string.Empty, new MetroDialogSettings
            {
                AffirmativeButtonText = Language.GetCommonItem("accept"),
                NegativeButtonText = Language.GetCommonItem("cancel")
            });

            // A cancelled dialog or a blank name adds nothing.
            if (string.IsNullOrEmpty(name))
                return;

            var newConfiguration = new Configuration { Name = name };
            newConfiguration.Initialization();
            Configurations.Add(newConfiguration);
            Configuration = newConfiguration;
        }));

        public ICommand CloneCurrentConfigurationCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            var clone = Configuration.Clone();
            // The clone gets the suffix " copy" and becomes the selected configuration; names are
            // not checked for duplicates here.
            clone.Name += " copy";
            Configurations.Add(clone);
            Configuration = clone;
        }), _ => Configuration != null);

        public ICommand RemoveConfigurationCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // Selects the item that moves into the removed slot, or else the new last item.
            // Removing B at index 1 of [A,B,C] selects C. Removing C at index 2 leaves a count of
            // 2, so B is chosen. Removing the only item sets null.
            var index = Configurations.IndexOf(Configuration);
            Configurations.Remove(Configuration);
            Configuration = index < Configurations.Count ? Configurations[index] : Configurations.LastOrDefault();
        }), _ => Configuration != null);

        public ICommand RenameConfigurationCommand => new RelayCommand(() => SafeExecute.ExecuteAsync(async () =>
        {
            var name = await DialogManager.ShowInputAsync(MainWindow, Language.GetCommonItem("configurationEnterNewName"), string.Empty, new MetroDialogSettings
            {
                DefaultText = Configuration.Name,
                AffirmativeButtonText = Language.GetCommonItem("accept"),
                NegativeButtonText = Language.GetCommonItem("cancel")
            });

            // An empty result, including cancel, keeps the old name.
            if (!string.IsNullOrEmpty(name))
                Configuration.Name = name;
        }), _ => Configuration != null);

        public ICommand ExportCurrentConfigurationCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // Invalid file-name characters are dropped from the suggested name, so a configuration
            // named A/B is offered as AB.xml.
            var sfd = new SaveFileDialog
            {
                Filter = "xml|*.xml",
                OverwritePrompt = true,
                FileName = $"{string.Concat(Configuration.Name.Split(Path.GetInvalidFileNameChars()))}.xml"
            };
            if (sfd.ShowDialog() == true)
            {
                new UserSettingsService(ModPlusConnector.Instance.Name).SetToFile(sfd.FileName, Configuration, null);
                FileSystemHelper.OpenExplorerAndSelectFile(sfd.FileName);
            }
        }), _ => Configuration != null);

        public ICommand ImportConfigurationCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            var ofd = new OpenFileDialog
            {
                Multiselect = false,
                Filter = "xml|*.xml"
            };
            if (ofd.ShowDialog() == true)
            {
                var configuration = new UserSettingsService(ModPlusConnector.Instance.Name)
                    .GetFromFile<Configuration>(ofd.FileName, "Configuration");
                var name = configuration.Name;
                var i = 1;
                // A clashing name gets the first free numeric suffix: importing A when A and A 1
                // exist yields A 2. The suffix is always added to the imported name, never
                // stacked.
                while (Configurations.Any(c => c.Name == name))
                {
                    name = $"{configuration.Name} {i}";
                    i++;
                }

                configuration.Name = name;
                // Imported configurations are initialised before they are added, just like new and
                // loaded ones.
                configuration.Initialization();
                Configurations.Add(configuration);
                Configuration = configuration;
            }
        }));

        // == SubContexts ==

        public ParametersPartContext ParametersPartContext { get; }

        public InitialCheckPartContext InitialCheckPartContext { get; }

        public SourcesContext SourcesContext { get; }

        public LockedFlatsContext LockedFlatsContext { get; }

        public FlatsCollectorContext FlatsCollectorContext { get; }

        public FlatsComputeContext FlatsComputeContext { get; }

        public FlatEditorContext FlatEditorContext { get; }

        public NumerateContext NumerateContext { get; }

        public ClassificationContext ClassificationContext { get; }

        /// <summary>
        /// Counter that RegisterFlatsChange raises each time the flats structure changes.
        /// </summary>
        public int FlatsStructureVersion { get; private set; }

        public List<CategoryParameterNamesItem> RoomCategoryParameterNamesItems { get; }

        public List<RoomAreaSourceParameter> RoomAreaSourceParameters { get; private set; } = new();

        public RoomAreaSourceParameter SelectedRoomAreaSourceParameter
        {
            get
            {
                // Returns null when there is no configuration or no area settings, or when the
                // wanted identifier is not in RoomAreaSourceParameters. The built-in flag maps to
                // the fixed identifier ROOM_AREA; otherwise the stored identifier is used.
                var computeAreaSettings = Configuration?.Settings.ComputeAreaSettings;
                if (computeAreaSettings is null)
                    return null;

                var identifier = computeAreaSettings.IsBuiltInRoomAreaParameter
                    ? "ROOM_AREA"
                    : computeAreaSettings.RoomAreaParameterIdentifier;

                return RoomAreaSourceParameters.FirstOrDefault(p => p.Identifier == identifier);
            }

            set
            {
                // Writes only the identifier and name; IsBuiltInRoomAreaParameter is left as it
                // is.
                if (value is null || Configuration?.Settings.ComputeAreaSettings is null)
                    return;

                Configuration.Settings.ComputeAreaSettings.RoomAreaParameterIdentifier = value.Identifier;
                Configuration.Settings.ComputeAreaSettings.RoomAreaParameterName = value.Name;
                OnPropertyChanged();
            }
        }

        public ICommand OnClosingCommand => new RelayCommand(() =>
        {
            // Closing order: the parameters part finishes first, then the configuration list is
            // saved, then the registered view-activation actions are dropped.
            ParametersPartContext.OnClosing();
            SaveConfigurations();
            RevitInterop.ViewActivatedActions.Clear();
        });

        /// <summary>
        /// The constructor does not load configurations; this call fills the list and selects one.
        /// </summary>
        public void Initialization() => SafeExecute.Execute(LoadConfigurations);

        public void RunActionOnTabIndexChanged() => SafeExecute.Execute(() =>
        {
            // All four selection monitors are dropped first, so afterwards at most one, the
            // selected tab's, is active. Tab 3 runs the initial checks instead, and tabs with no
            // case here only get the refresh.
            UnsubscribeContexts();
            if (SelectedTabIndex == 3)
                InitialCheckPartContext.CheckAll();
            else if (SelectedTabIndex == 5)
                FlatsCollectorContext.SubscribeSelectionMonitor();
            else if (SelectedTabIndex == 6)
                FlatsComputeContext.SubscribeSelectionMonitor();
            else if (SelectedTabIndex == 7)
                FlatEditorContext.SubscribeSelectionMonitor();
            else if (SelectedTabIndex == 9)
                ClassificationContext.SubscribeSelectionMonitor();
            RefreshActiveFlatsContext();
        });

        public void RegisterFlatsChange(bool structureChanged, params FlatsPartContext[] actualContexts)
        {
            if (structureChanged)
            {
                // Example: with version 3, each context passed in gets MarkActualIfWas(3) and the
                // counter becomes 4, while contexts not passed in get no call. The refresh below
                // runs whether or not the structure changed.
                var actualVersion = FlatsStructureVersion;
                FlatsStructureVersion++;
                foreach (var flatsPartContext in actualContexts)
                {
                    flatsPartContext.MarkActualIfWas(actualVersion);
                }
            }

            RefreshActiveFlatsContext();
        }

        public void RefreshActiveFlatsContext()
        {
            // Maps tabs 4 to 9 to their flats context; any other tab gives null and nothing is
            // refreshed. The cast on one arm gives the switch expression its common type,
            // FlatsPartContext.
            var actualContext = SelectedTabIndex switch
            {
                4 => LockedFlatsContext,
                5 => FlatsCollectorContext,
                6 => FlatsComputeContext,
                7 => (FlatsPartContext)FlatEditorContext,
                8 => NumerateContext,
                9 => ClassificationContext,
                _ => null
            };

            actualContext?.RefreshData();
        }

        private void OnConfigurationChanged() => SafeExecute.Execute(() =>
        {
            // Flat lists are cleared even when the new configuration is null; reinitialisation
            // happens only for a real configuration.
            ClearContexts();
            if (Configuration is null)
                return;
            ParametersPartContext.Initialization();
            NumerateContext.Initialization();
            InitialCheckPartContext.CheckAll();
            FillRoomAreaSourceParameters();
        });

        private void SettingsOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) => SafeExecute.Execute(() =>
        {
            // Only the room-number setting is watched; any other settings change is ignored here.
            if (e.PropertyName == nameof(Settings.UseBuiltinParameterForRoomNumber))
                ParametersPartContext.ChangeNumerateParameterIsEnabled();
        });

        private void LoadConfigurations() => SafeExecute.Execute(() =>
        {
            Configurations.Clear();
            // Configurations are ordered by name with OrdinalStringComparer, and each is
            // initialised before it is added.
            foreach (var configuration in StorageFile.Load<List<Configuration>>("Configurations")
                         .OrderBy(c => c.Name, new OrdinalStringComparer()))
            {
                configuration.Initialization();
                Configurations.Add(configuration);
            }

            // Keeps the previously active configuration if its Id is in the reloaded list.
            // Otherwise it falls back to the first item, or to null for an empty list. This
            // assignment also triggers OnConfigurationChanged.
            Configuration = Configurations.FirstOrDefault(c =>
                    c.Id == App.Configuration?.Id)
                            ?? Configurations.FirstOrDefault();
            _canSave = true;
        }, () =>
        {
            // This delegate resets _canSave, so nothing is saved later, and closes the main
            // window; the third delegate is empty.
            _canSave = false;
            MainWindow.Close();
        }, () =>
        {
            // Nothing to do
        });

        private void SaveConfigurations() => SafeExecute.Execute(() =>
        {
            if (!_canSave)
                return;

            // The whole list is stored under one key, Configurations, which is the key
            // LoadConfigurations reads.
            StorageFile.Save(Configurations.ToList(), "Configurations");
        });

        private void ClearContexts()
        {
            FlatEditorContext.Reset();
            FlatsCollectorContext.ProblemRooms.Clear();
            FlatsCollectorContext.Flats.Clear();
            FlatsComputeContext.Flats.Clear();
            LockedFlatsContext.Flats.Clear();
            RefreshActiveFlatsContext();
        }

        private void UnsubscribeContexts()
        {
            FlatsCollectorContext.UnsubscribeSelectionMonitor();
            FlatsComputeContext.UnsubscribeSelectionMonitor();
            FlatEditorContext.UnsubscribeSelectionMonitor();
            ClassificationContext.UnsubscribeSelectionMonitor();
        }

        private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            // Activating another view of the same document is ignored. Only a change of document,
            // compared by hash code, refills element names, room parameters and area sources.
            if (_currentDocumentHashCode.HasValue)
            {
                if (_currentDocumentHashCode.Value == e.Document.GetHashCode())
                {
                    return;
                }
            }

            _currentDocumentHashCode = e.Document.GetHashCode();

            SafeExecute.Execute(() =>
            {
                SourcesContext?.FillCurrentModelElementNames();
            });
            SafeExecute.Execute(FillRoomParameters);
            SafeExecute.Execute(FillRoomAreaSourceParameters);
        }

        private void FillRoomParameters()
        {
            RoomCategoryParameterNamesItems.Clear();

            // Only instances of the Rooms category are searched for parameter names.
            var builtInCategories = new List<RevitBuiltInCategory>
            {
                new RevitBuiltInCategory(BuiltInCategory.OST_Rooms)
            };
            
            foreach (var categoryParameterNamesItem in ElementApplyFilter
                         .SearchParameterNamesFromInstancesInCurrentDocument(builtInCategories))
            {
                RoomCategoryParameterNamesItems.Add(categoryParameterNamesItem);
            }

            // The list instance is reused, so the change is raised by name to make bindings
            // re-read it.
            OnPropertyChanged(nameof(RoomCategoryParameterNamesItems));
        }

        private void FillRoomAreaSourceParameters()
        {
            var sourceParameters = ElementSelectorService
                .GetRoomAreaSourceParameters(RevitInterop.Document).ToList();

            var selectedRoomAreaSourceParameter = Configuration?.Settings.ComputeAreaSettings;
            // When the configuration uses a custom area parameter that the current document lacks,
            // an entry is built from the stored identifier and display name. This lets the saved
            // choice still resolve in SelectedRoomAreaSourceParameter.
            if(selectedRoomAreaSourceParameter is {IsBuiltInRoomAreaParameter: false} && 
               sourceParameters.All(p => p.Identifier != selectedRoomAreaSourceParameter.RoomAreaParameterIdentifier))
            {
                sourceParameters.Add(new RoomAreaSourceParameter(
                    selectedRoomAreaSourceParameter.RoomAreaParameterIdentifier,
                    selectedRoomAreaSourceParameter.RoomAreaParameterDisplayName, true));
            }

            // The list is replaced rather than edited, and both it and the derived selection are
            // re-notified.
            RoomAreaSourceParameters = sourceParameters;
            OnPropertyChanged(nameof(RoomAreaSourceParameters));
            OnPropertyChanged(nameof(SelectedRoomAreaSourceParameter));
        }
    }
}
