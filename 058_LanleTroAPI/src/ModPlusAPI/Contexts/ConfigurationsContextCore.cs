/*
 * Keeps a named list of configurations for a window, loads it from storage when the window loads
 * and writes it back on close or before the storage source changes. Derived types supply the
 * storage through LoadFromStorage and SaveToStorage and react through the abstract hooks. The
 * Configuration setter is the hub: it moves property-change forwarding to the new selection,
 * raises the changing and changed events, and records the selected name unless that is suppressed.
 * Private flags fix the call order: LoadWindow must run LoadConfigurations before anything is
 * saved, and once CloseWindow has run, every later load, reload or save is ignored. The commands
 * run dialogs and file pickers through SafeExecute and end in the public add and rename methods.
 */
#nullable enable
namespace ModPlusAPI.Contexts
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Abstractions;
    using Exceptions;
    using Internal;
    using IO;
    using Models;
    using Models.Interfaces;
    using ModPlusStyle.Controls;
    using ModPlusStyle.Controls.Dialogs;
    using Mvvm;
    using Services;
    using Windows.Controls.Internal;
    using Microsoft.Win32;

    /// <summary>Configurations context core</summary>
    /// <typeparam name="TConfiguration">The type of the configurations</typeparam>
    public abstract class ConfigurationsContextCore<TConfiguration> 
        : ObservableObject
        where TConfiguration : BaseConfiguration, ICloneable<TConfiguration>, new()
    {
        private protected const string ConfigurationsStorageKey = "Configurations";
        /// <summary>
        /// Resolves to "Configuration", so the same string is both the property name raised on
        /// selection change and the user config key that holds the selected configuration's name.
        /// </summary>
        private protected const string SelectedConfigurationKey = nameof(Configuration);

        private readonly IModPlusPluginGeneral _connector;
        /// <summary>
        /// When false, the add command skips every dialog and creates a configuration with a
        /// generated default name.
        /// </summary>
        private readonly bool _askNameOnConfigurationCreation;
        /// <summary>
        /// Shared by LoadConfigurations and SortInPlace so both produce the same ordinal order.
        /// </summary>
        private readonly OrdinalStringComparer _ordinalStringComparer;
        /// <summary>
        /// Set only after OnLoaded succeeds; it gates reloads and the OnClosed call.
        /// </summary>
        private bool _isWindowInitialized;
        /// <summary>
        /// True only after LoadConfigurations finishes, so a half-loaded list is never saved on
        /// close or before a source change.
        /// </summary>
        private bool _canSave;
        /// <summary>
        /// SaveConfigurations does nothing until a load has completed, so storage cannot be
        /// overwritten with an empty list after a failed load.
        /// </summary>
        private bool _areConfigurationsLoaded;
        /// <summary>
        /// Once set, loading, reloading, saving before a source change and closing again all become
        /// no-ops.
        /// </summary>
        private bool _isClosed;
        /// <summary>
        /// While true, the Configuration setter does not persist the selected name, so clearing or
        /// restoring the selection during load and save keeps the stored name.
        /// </summary>
        private bool _suppressSelectionSaving;
        private TConfiguration? _configuration;

        private protected ConfigurationsContextCore(
            IModPlusPluginGeneral connector,
            ModPlusWindow parentWindow,
            bool configurationsWithDescription,
            bool askNameOnConfigurationCreation)
        {
            _connector = connector;
            _askNameOnConfigurationCreation = askNameOnConfigurationCreation;
            _ordinalStringComparer = new OrdinalStringComparer();
            ParentWindow = parentWindow;
            ConfigurationsWithDescription = configurationsWithDescription;
            UserConfigFileUtils = new UserConfigFileUtils(connector);
            Configurations = new ObservableCollection<TConfiguration>();
            // Every item added to the list, whether loaded, added, cloned or imported, passes
            // through PrepareConfiguration in this handler.
            Configurations.CollectionChanged += ConfigurationsOnCollectionChanged;
            OnLoadedCommand = new RelayCommand(LoadWindow);
            OnClosedCommand = new RelayCommand(CloseWindow);
            // The async commands are started and not awaited; SafeExecute.ExecuteAsync receives
            // whatever they throw.
            AddNewConfigurationCommand = new RelayCommand(() => SafeExecute.ExecuteAsync(AddNewConfigurationAsync));
            RenameConfigurationCommand = new RelayCommand(() => SafeExecute.ExecuteAsync(RenameConfigurationAsync));
            CloneConfigurationCommand = new RelayCommand(() => SafeExecute.Execute(CloneConfiguration));
            // Only this command has a can-execute rule; the other commands check for a selection
            // inside their handlers.
            ExportCurrentConfigurationCommand = new RelayCommand(() => SafeExecute.Execute(ExportCurrentConfiguration), _ => IsConfigurationSelected);
            ImportConfigurationCommand = new RelayCommand(() => SafeExecute.ExecuteAsync(ImportConfigurationAsync));
            RemoveCurrentConfigurationCommand = new RelayCommand(() => SafeExecute.Execute(RemoveCurrentConfiguration));
        }

        /// <summary>Occurs after changing the value of one of the properties in the current configuration (for save)</summary>
        public event EventHandler<PropertyChangedEventArgs>? OnConfigurationPropertyChanged;

        /// <summary>Occurs before changing the current configuration</summary>
        public event EventHandler<TConfiguration>? OnConfigurationChanging;
        
        /// <summary>Occurs after changing the current configuration</summary>
        public event EventHandler<TConfiguration>? OnConfigurationChanged;

        /// <summary>Parent window</summary>
        public ModPlusWindow ParentWindow { get; }

        /// <summary>Shows that the configurations should be with the description property</summary>
        public bool ConfigurationsWithDescription { get; }

        /// <summary>Settings utils</summary>
        public UserConfigFileUtils UserConfigFileUtils { get; }

        /// <summary>Collection of configurations</summary>
        public ObservableCollection<TConfiguration> Configurations { get; }

        /// <summary>Shows able is configurations or not</summary>
        public bool HasConfigurations => Configurations.Count > 0;

        /// <summary>Current configuration</summary>
        public TConfiguration? Configuration
        {
            get => _configuration;
            set
            {
                // Assigning the same instance raises no events and writes nothing.
                if (ReferenceEquals(_configuration, value))
                    return;

                if (_configuration is not null)
                {
                    // Subscribers see the outgoing configuration before it is unhooked and
                    // replaced.
                    OnConfigurationChanging?.Invoke(this, _configuration);
                    _configuration.PropertyChanged -= ConfigurationOnPropertyChanged;
                }

                _configuration = value;
                if (_configuration is not null)
                    _configuration.PropertyChanged += ConfigurationOnPropertyChanged;

                OnPropertyChanged(SelectedConfigurationKey);
                OnPropertyChanged(nameof(IsConfigurationSelected));
                // Clearing the selection never erases the stored name; only a non-null selection
                // is recorded.
                if (_configuration is not null && !_suppressSelectionSaving)
                    SetSavedConfigurationName(_configuration.Name);
                // Also raised when the selection is cleared, in which case the argument is null
                // despite the non-nullable type.
                OnConfigurationChanged?.Invoke(this, _configuration!);
            }
        }

        /// <summary>Shows that the current configuration is selected and not null</summary>
        public bool IsConfigurationSelected => Configuration is not null;

        /// <summary>On window loaded</summary>
        public ICommand OnLoadedCommand { get; }

        /// <summary>On window closed</summary>
        public ICommand OnClosedCommand { get; }

        /// <summary>Adds a new configuration</summary>
        public ICommand AddNewConfigurationCommand { get; }

        /// <summary>Rename the current configuration</summary>
        public ICommand RenameConfigurationCommand { get; }

        /// <summary>Clones the current configuration</summary>
        public ICommand CloneConfigurationCommand { get; }

        /// <summary>Export the current configuration to external xml file</summary>
        public ICommand ExportCurrentConfigurationCommand { get; }
        
        /// <summary>Import the configuration from an external xml file using the settings service</summary>
        public ICommand ImportConfigurationCommand { get; }

        /// <summary>Removes the current configuration</summary>
        public ICommand RemoveCurrentConfigurationCommand { get; }

        #region Methods

        /// <summary>On window loaded</summary>
        public abstract void OnLoaded();

        /// <summary>On window closed</summary>
        public abstract void OnClosed();

        /// <summary>May be used to initialize the configuration</summary>
        /// <param name="configuration">The target configuration</param>
        public abstract void PrepareConfiguration(TConfiguration configuration);

        /// <summary>On configurations loaded from the settings to prepare the current context</summary>
        public abstract void OnConfigurationsLoaded();

        /// <summary>On configurations saving to prepare before saving</summary>
        public abstract void OnConfigurationsSaving();

        /// <summary>Save the configurations</summary>
        public void SaveConfigurations()
        {
            if (!_areConfigurationsLoaded)
                return;

            // Passes a snapshot list to the storage, not the observable collection itself.
            SaveToStorage(Configurations.ToList());
        }

        /// <summary>Adds a new configuration</summary>
        /// <param name="baseName">The base name of the configuration (the default name will be generated if it is null or empty)</param>
        /// <param name="description">The configuration description</param>
        public void AddNewConfiguration(string? baseName, string? description)
        {
            // Default names are numbered from 1: if "configuration 1" and "configuration 2" exist,
            // the loop yields "configuration 3". The comparison is case-sensitive and the base
            // word comes from the localized common item.
            if (string.IsNullOrEmpty(baseName))
            {
                baseName = Language.GetCommonItem("configuration");
                string name = baseName + " 1";
                int i = 2;
                while (Configurations.Any(c => c.Name == name))
                {
                    name = $"{baseName} {i}";
                    i++;
                }

                baseName = name;
            }
            else
            {
                // User-given names get a bracketed suffix only on collision: if "A" and "A (1)"
                // exist, the result is "A (2)".
                string name = baseName;
                int i = 1;
                while (Configurations.Any(c => c.Name == name))
                {
                    name = $"{baseName} ({i})";
                    i++;
                }

                baseName = name;
            }
            
            var configuration = new TConfiguration
            {
                Name = baseName,
                Description = description
            };
            // Adding runs PrepareConfiguration through the collection handler before the new item
            // is selected.
            Configurations.Add(configuration);
            Configuration = configuration;
            // Sorting moves the items without replacing them, so the new selection stays in place.
            SortInPlace();
        }

        /// <summary>Rename the current configuration</summary>
        /// <param name="baseName">The base name of the configuration</param>
        /// <param name="description">The configuration description</param>
        public void RenameConfiguration(string? baseName, string? description)
        {
            if (Configuration is null)
                return;

            // The current configuration is left out of the uniqueness check, so keeping its own
            // name adds no suffix.
            string? name = baseName;
            if (!string.IsNullOrEmpty(baseName))
            {
                int i = 1;
                while (Configurations.Where(c => c != Configuration).Any(c => c.Name == name))
                {
                    name = $"{baseName} ({i})";
                    i++;
                }
            }

            Configuration.Name = name!;
            Configuration.Description = description;
            // Renaming keeps the same instance, so the setter never fires; the new name has to be
            // stored here to keep the saved selection pointing at it.
            SetSavedConfigurationName(name);
            SortInPlace();
        }

        private protected abstract IEnumerable<TConfiguration>? LoadFromStorage();

        private protected abstract void SaveToStorage(List<TConfiguration> configurations);

        private protected virtual string? GetSavedConfigurationName()
        {
            return UserConfigFileUtils.GetValue(SelectedConfigurationKey);
        }

        /// <summary>
        /// By default the selected name is kept in the user config file under
        /// SelectedConfigurationKey; derived types may store it elsewhere.
        /// </summary>
        private protected virtual void SetSavedConfigurationName(string? name)
        {
            UserConfigFileUtils.SetValue(name, SelectedConfigurationKey);
        }

        /// <summary>
        /// Called last in CloseWindow, even when saving or OnClosed failed.
        /// </summary>
        private protected virtual void ReleaseStorage()
        {
        }

        /// <summary>
        /// Derived types call this before the storage source changes and ReloadAfterSourceChange
        /// afterwards. Clearing the selection lets OnConfigurationChanging subscribers see the old
        /// configuration before the list is written, and suppression keeps its name stored for the
        /// reload.
        /// </summary>
        private protected void SaveBeforeSourceChange()
        {
            if (!_canSave || _isClosed)
                return;

            SafeExecute.Execute(() =>
            {
                OnConfigurationsSaving();
                _suppressSelectionSaving = true;
                try
                {
                    Configuration = default;
                }
                finally
                {
                    _suppressSelectionSaving = false;
                }

                SaveConfigurations();
            });
        }

        private protected void ReloadAfterSourceChange()
        {
            if (!_isWindowInitialized || _isClosed)
                return;

            // A failed reload closes the parent window.
            SafeExecute.Execute(LoadConfigurations, () => ParentWindow.Close());
        }

        private void LoadWindow()
        {
            // Guards against the load command firing more than once.
            if (_isWindowInitialized || _isClosed)
                return;

            SafeExecute.Execute(() =>
            {
                // OnLoaded runs before the flag is set, so if it throws, the window closes and
                // OnClosed is later skipped.
                OnLoaded();
                _isWindowInitialized = true;
                LoadConfigurations();
            }, () => ParentWindow.Close());
        }

        private void CloseWindow()
        {
            if (_isClosed)
                return;

            // Set before saving so that a repeated close, or a reload triggered during saving,
            // does nothing.
            _isClosed = true;

            if (_canSave)
            {
                SafeExecute.Execute(() =>
                {
                    OnConfigurationsSaving();
                    // Records the final selection explicitly, because selection changes made while
                    // saving was suppressed were not stored.
                    if (Configuration is not null)
                        SetSavedConfigurationName(Configuration.Name);
                    SaveConfigurations();
                });
            }

            // OnClosed runs only when OnLoaded completed.
            if (_isWindowInitialized)
                SafeExecute.Execute(OnClosed);

            SafeExecute.Execute(ReleaseStorage);
        }

        private void LoadConfigurations()
        {
            // Saving is disabled before the list is cleared, so an exception in the middle leaves
            // both flags false and nothing partial is written.
            _canSave = false;
            _areConfigurationsLoaded = false;
            _suppressSelectionSaving = true;
            try
            {
                // Clearing the selection first unhooks the old configuration's PropertyChanged
                // before the list is emptied.
                Configuration = default;
                Configurations.Clear();
                // A null result from storage is treated as an empty list.
                var loaded = LoadFromStorage() ?? Array.Empty<TConfiguration>();
                foreach (var configuration in loaded.OrderBy(c => c.Name, _ordinalStringComparer))
                {
                    Configurations.Add(configuration);
                }

                if (Configurations.Count > 0)
                {
                    var name = GetSavedConfigurationName();
                    // Falls back to the first item when the saved name is missing or no longer
                    // matches: saved "B" with items "A" and "C" selects "A".
                    var selectConfiguration = Configurations.FirstOrDefault(c => c.Name == name) ?? Configurations[0];
                    Configuration = selectConfiguration;
                }
            }
            finally
            {
                _suppressSelectionSaving = false;
            }

            // Only reached when loading succeeded; the hook below may change the selection, and
            // such changes are now persisted.
            _areConfigurationsLoaded = true;
            OnConfigurationsLoaded();

            // If OnConfigurationsLoaded cleared the selection while items remain, the first one is
            // selected again.
            if (Configuration is null && Configurations.Count > 0)
                Configuration = Configurations[0];

            _canSave = true;
        }

        private async Task AddNewConfigurationAsync()
        {
            if (!_askNameOnConfigurationCreation)
            {
                // An empty base name takes the numbered default-name path of AddNewConfiguration.
                AddNewConfiguration(string.Empty, string.Empty);
                return;
            }

            if (ConfigurationsWithDescription)
            {
                // Captured by both callbacks before it is assigned; they can only run after the
                // dialog is shown, by which time it holds the dialog.
                CustomDialog? customDialog = null;
                var context = new ConfigurationNameAndDescriptionContext(
                    result =>
                    {
                        SafeExecute.Execute(() =>
                        {
                            // Hiding is not awaited; the configuration is added while the dialog
                            // closes.
                            _ = ParentWindow.HideMetroDialogAsync(customDialog);
                            // A blank name cancels silently.
                            if (string.IsNullOrWhiteSpace(result.Name))
                                return;

                            AddNewConfiguration(result.Name, result.Description);
                        });
                    },
                    () => _ = ParentWindow.HideMetroDialogAsync(customDialog),
                    string.Empty,
                    string.Empty
                );

                customDialog = new CustomDialog
                {
                    Title = Language.GetCommonItem("configurationEnterName"),
                    Content = new ConfigurationNameAndDescriptionControl { DataContext = context }
                };
                await ParentWindow.ShowMetroDialogAsync(customDialog);
            }
            else
            {
                var result = await DialogManager.ShowInputAsync(
                    ParentWindow,
                    Language.GetCommonItem("configurationEnterName"),
                    settings: new MetroDialogSettings
                    {
                        AffirmativeButtonText = Language.GetCommonItem("accept"),
                        NegativeButtonText = Language.GetCommonItem("cancel")
                    });

                // Cancelling or entering only whitespace adds nothing.
                if (string.IsNullOrWhiteSpace(result))
                    return;

                AddNewConfiguration(result, string.Empty);
            }
        }

        private async Task RenameConfigurationAsync()
        {
            // Captured so the rename can be skipped if the selection changes while the dialog is
            // open.
            var configuration = Configuration;
            if (configuration is null)
                return;

            if (ConfigurationsWithDescription)
            {
                CustomDialog? customDialog = null;
                var context = new ConfigurationNameAndDescriptionContext(
                    result =>
                    {
                        SafeExecute.Execute(() =>
                        {
                            _ = ParentWindow.HideMetroDialogAsync(customDialog);
                            // The rename is dropped when the name is blank or another
                            // configuration was selected meanwhile, because RenameConfiguration
                            // always works on the current selection.
                            if (string.IsNullOrWhiteSpace(result.Name) ||
                                !ReferenceEquals(Configuration, configuration))
                                return;

                            RenameConfiguration(result.Name, result.Description);
                        });
                    },
                    () => _ = ParentWindow.HideMetroDialogAsync(customDialog),
                    configuration.Name,
                    configuration.Description
                );

                customDialog = new CustomDialog
                {
                    Title = Language.GetCommonItem("configurationEnterNewName"),
                    Content = new ConfigurationNameAndDescriptionControl { DataContext = context }
                };
                await ParentWindow.ShowMetroDialogAsync(customDialog);
            }
            else
            {
                var result = await DialogManager.ShowInputAsync(
                    ParentWindow,
                    Language.GetCommonItem("configurationEnterNewName"),
                    settings: new MetroDialogSettings
                    {
                        DefaultText = configuration.Name,
                        AffirmativeButtonText = Language.GetCommonItem("accept"),
                        NegativeButtonText = Language.GetCommonItem("cancel")
                    });

                if (string.IsNullOrWhiteSpace(result) || !ReferenceEquals(Configuration, configuration))
                    return;

                RenameConfiguration(result, string.Empty);
            }
        }

        private void CloneConfiguration()
        {
            if (Configuration is null)
                return;

            var newConfiguration = Configuration.Clone();
            // The bracketed suffix is stripped first: cloning "A (1)" when "A" also exists gives
            // "A (2)", and when "A" is absent gives "A".
            var newName = GetBaseName(newConfiguration.Name);
            // The clone is added and selected before renaming, so RenameConfiguration leaves it
            // out of the uniqueness check and then sorts and stores its name.
            Configurations.Add(newConfiguration);
            Configuration = newConfiguration;
            RenameConfiguration(newName, newConfiguration.Description);
        }

        private void ExportCurrentConfiguration()
        {
            if (Configuration is null)
                return;

            var sfd = new SaveFileDialog
            {
                Filter = "Xml|*.xml",
                OverwritePrompt = true,
                FileName = $"{string.Concat(Configuration.Name.Split(System.IO.Path.GetInvalidFileNameChars()))}.xml"
            };
            if (sfd.ShowDialog() != true)
                return;

            // The exported file is written through the settings service under the connector's
            // name.
            new UserSettingsService(_connector.Name).SetToFile(sfd.FileName, Configuration);

            FileSystemHelper.OpenExplorerAndSelectFile(sfd.FileName);
        }
        
        private async Task ImportConfigurationAsync()
        {
            var ofd = new OpenFileDialog
            {
                Multiselect = false,
                Filter = "Xml|*.xml"
            };
            if (ofd.ShowDialog() != true)
                return;

            try
            {
                // The file is read through the same settings service, which is also given the
                // configuration type's name; a false result shows a message and imports nothing.
                if (!new UserSettingsService(_connector.Name)
                        .TryGetFromFile<TConfiguration>(ofd.FileName, typeof(TConfiguration).Name, out var configuration))
                {
                    await DialogManager.ShowMessageAsync(ParentWindow, Language.GetItem("ModPlusAPI", "msg8"));
                    return;
                }

                // Imported configurations are renamed like clones, so an imported "A (3)" becomes
                // "A" or the next free "A (n)".
                var importedName = GetBaseName(configuration.Name);
                Configurations.Add(configuration);
                Configuration = configuration;
                RenameConfiguration(importedName, configuration.Description);
            }
            catch (UserException exception)
            {
                // Only UserException is reported in a dialog; other exceptions reach
                // SafeExecute.ExecuteAsync.
                await DialogManager.ShowMessageAsync(ParentWindow, Language.GetCommonItem("error"), exception.Message);
            }
        }

        private void RemoveCurrentConfiguration()
        {
            if (Configuration is null)
                return;

            // The index is taken before removal so the previous neighbour can be selected:
            // removing index 2 selects the item now at index 1, and removing index 0 selects the
            // new first item.
            var index = Configurations.IndexOf(Configuration);
            Configurations.Remove(Configuration);
            Configuration = Configurations.Count == 0 ? default : Configurations[Math.Max(0, index - 1)];
        }

        private void ConfigurationsOnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(HasConfigurations));
            // Only Add and Replace re-run preparation; Move from SortInPlace and Reset from Clear
            // do not prepare items again.
            if (e.Action is not NotifyCollectionChangedAction.Add and not NotifyCollectionChangedAction.Replace ||
                e.NewItems is null)
                return;

            foreach (TConfiguration configuration in e.NewItems)
            {
                PrepareConfiguration(configuration);
            }
        }

        private void ConfigurationOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // The sender passed on is the configuration that changed, not this context.
            OnConfigurationPropertyChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Strips one trailing " (n)" suffix: "Plan (3)" gives "Plan", while "Plan(3)" is unchanged
        /// because a whitespace character must come before the bracket. Null or blank input is
        /// returned as is.
        /// </summary>
        private static string? GetBaseName(string? name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return name;

            var match = Regex.Match(name!, @"^(.*)\s\((\d+)\)$");
            return match.Success ? match.Groups[1].Value : name!;
        }

        /// <summary>
        /// Sorts with Move instead of clearing and re-adding, so items keep their identity, the
        /// selection survives and PrepareConfiguration is not triggered again. For example, C, A, B
        /// becomes A, C, B at i = 0 and A, B, C at i = 1.
        /// </summary>
        private void SortInPlace()
        {
            var ordered = Configurations.OrderBy(c => c.Name, _ordinalStringComparer).ToList();
            for (var i = 0; i < ordered.Count; i++)
            {
                var currentIndex = Configurations.IndexOf(ordered[i]);
                if (currentIndex != i)
                    Configurations.Move(currentIndex, i);
            }
        }

        #endregion
    }
}
