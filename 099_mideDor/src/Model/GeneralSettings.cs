/*
 * Holds the main settings: processing flags, user format settings, the list of named
 * configurations and the one currently selected. Each property setter raises PropertyChanged only
 * when the value actually changes. The CurrentConfiguration setter moves the PropertyChanged
 * subscription from the old configuration to the new one, so edits inside the selected
 * configuration are forwarded through CurrentConfigurationPropertyChanged and keep
 * CurrentConfigurationName in step with its Name. The command properties add, import, export,
 * rename, clone and delete configurations through dialogs. Adding, importing and cloning append to
 * Configurations and then select the new item, while rename and delete stay disabled for the
 * configuration at index 0.
 */
namespace mideDor.Model
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;
    using System.Windows.Input;
    using System.Xml.Serialization;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Services;
    using ModPlusStyle.Controls;
    using ModPlusStyle.Controls.Dialogs;

    /// <summary>
    /// The main settings
    /// </summary>
    public class GeneralSettings : ObservableObject
    {
        /// <summary>
        /// Backing fields for the notifying properties below. The flags start as false unless an
        /// initializer says otherwise.
        /// </summary>
        private bool _processAllOpenedFiles;
        private bool _processAllLinkedFiles;
        private bool _autoReadSheetsOnLoad;
        private SettingsConfiguration _currentConfiguration;
        private UserFormatSettings _userFormatSettings;
        /// <summary>
        /// Starts as true, so a new instance groups sheets by assemblies until the property is set
        /// to false.
        /// </summary>
        private bool _groupAssemblySheets = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralSettings"/> class.
        /// </summary>
        public GeneralSettings()
        {
            // Creates non-null defaults, so code that adds to Configurations or reads
            // UserFormatSettings on a fresh instance does not hit null.
            UserFormatSettings = new UserFormatSettings();
            Configurations = new ObservableCollection<SettingsConfiguration>();
        }

        /// <summary>
        /// Fires when changed any property of the <see cref="CurrentConfiguration"/> property. 
        /// Be careful, when switching the current configuration, if it remains the same property will not be fired
        /// </summary>
        /// <remarks>Need for implementing the update event of binded collections and properties</remarks>
        public event EventHandler<string> CurrentConfigurationPropertyChanged;

        /// <summary>
        /// Gets or sets the user format settings 
        /// </summary>
        public UserFormatSettings UserFormatSettings
        {
            get => _userFormatSettings;
            set
            {
                // Uses object.Equals, so the comparison is by reference unless UserFormatSettings
                // overrides Equals. An equal value raises no notification.
                if (Equals(value, _userFormatSettings))
                    return;
                _userFormatSettings = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Processing of all opened files
        /// </summary>
        public bool ProcessAllOpenedFiles
        {
            get => _processAllOpenedFiles;
            set
            {
                // The same change guard is used by every setter in this class, so bindings are not
                // refreshed when the value has not changed.
                if (_processAllOpenedFiles == value)
                    return;
                _processAllOpenedFiles = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Processing of all linked files
        /// </summary>
        public bool ProcessAllLinkedFiles
        {
            get => _processAllLinkedFiles;
            set
            {
                if (_processAllLinkedFiles == value)
                    return;
                _processAllLinkedFiles = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Auto read sheets from documents
        /// </summary>
        public bool AutoReadSheetsOnLoad
        {
            get => _autoReadSheetsOnLoad;
            set
            {
                if (value == _autoReadSheetsOnLoad)
                    return;
                _autoReadSheetsOnLoad = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Groups sheets by assemblies
        /// </summary>
        public bool GroupAssemblySheets
        {
            get => _groupAssemblySheets;
            set
            {
                if (_groupAssemblySheets == value)
                    return;
                _groupAssemblySheets = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// List of configurations
        /// </summary>
        public ObservableCollection<SettingsConfiguration> Configurations { get; set; }

        /// <summary>
        /// Current configuration
        /// </summary>
        [XmlIgnore]
        public SettingsConfiguration CurrentConfiguration
        {
            get => _currentConfiguration;
            set
            {
                // Reference comparison: assigning the already selected instance does nothing. It
                // raises no notification and does not subscribe the handler a second time, which
                // would otherwise forward every change twice.
                if (ReferenceEquals(_currentConfiguration, value))
                {
                    return;
                }

                // Detaches from the previous configuration so its later edits are no longer
                // reported as changes of the current one.
                if (_currentConfiguration != null)
                {
                    _currentConfiguration.PropertyChanged -= CurrentConfigurationOnPropertyChanged;
                }

                _currentConfiguration = value;
                // The notification is raised before the new configuration is subscribed and before
                // CurrentConfigurationName is updated.
                OnPropertyChanged();

                // Assigning null leaves CurrentConfigurationName holding the previous
                // configuration's name.
                if (_currentConfiguration != null)
                {
                    _currentConfiguration.PropertyChanged += CurrentConfigurationOnPropertyChanged;
                    // CurrentConfigurationName is a plain auto-property, so this assignment raises
                    // no PropertyChanged of its own.
                    CurrentConfigurationName = _currentConfiguration.Name;
                }
            }
        }

        /// <summary>
        /// Current default name of the configuration 
        /// </summary>
        public string CurrentConfigurationName { get; set; }

        /// <summary>
        /// Command for add new configuration
        /// </summary>
        public ICommand AddNewConfiguration
        {
            get
            {
                // A new RelayCommand is built on every get. The command parameter is the window
                // that hosts the input dialog.
                return new RelayCommand<ModPlusWindow>(
                    win =>
                        SafeExecute.ExecuteAsync(
                            async () =>
                            {
                                var name = await DialogManager.ShowInputAsync(
                                    win, 
                                    Language.GetItem("h80"), 
                                    null, 
                                    new MetroDialogSettings 
                                    {
                                        AffirmativeButtonText = ModPlusAPI.Language.GetCommonItem("accept"),
                                        NegativeButtonText = ModPlusAPI.Language.GetCommonItem("cancel")
                                    });
                                // A cancelled or empty input returns null or an empty string, and
                                // nothing is added.
                                if (string.IsNullOrEmpty(name))
                                {
                                    return;
                                }

                                var configuration = new SettingsConfiguration { Name = name };
                                Configurations.Add(configuration);

                                // Selecting through the property subscribes to the new
                                // configuration and copies its Name into CurrentConfigurationName.
                                CurrentConfiguration = configuration;
                            }));
            }
        }

        /// <summary>
        /// Command provides export current configuration in file
        /// </summary>
        public ICommand ExportCurrentConfiguration
        {
            get
            {
                // The second lambda is the can-execute check, so export is disabled while no
                // configuration is selected.
                return new RelayCommand(
                    () => SafeExecute.Execute(
                        () =>
                        {
                            var sfd = new SaveFileDialog();
                            sfd.AddExtension = true;
                            // Suggests the current configuration's name with an .xml extension,
                            // e.g. "Base" becomes "Base.xml".
                            sfd.FileName = $@"{CurrentConfiguration.Name}.xml";
                            sfd.Filter = @"xml|*.xml";
                            sfd.InitialDirectory =
                                System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                            // Cancelling the dialog writes nothing.
                            if (sfd.ShowDialog() != DialogResult.OK)
                                return;
                            // Writes CurrentConfiguration under the key "SettingsConfiguration",
                            // the same key the import command reads back.
                            new UserSettingsService(new ModPlusConnector().Name)
                                .SetToFile(sfd.FileName, CurrentConfiguration, nameof(SettingsConfiguration));
                        }),
                    _ => CurrentConfiguration != null);
            }
        }

        /// <summary>
        /// Command import new configuration
        /// </summary>
        public ICommand ImportNewConfiguration
        {
            get
            {
                // There is no can-execute check here, so import is available even when no
                // configuration is selected.
                return new RelayCommand(
                    () => SafeExecute.Execute(
                        () =>
                        {
                            var ofd = new OpenFileDialog();
                            ofd.CheckFileExists = true;
                            ofd.Multiselect = false;
                            ofd.Filter = @"xml|*.xml";
                            ofd.InitialDirectory =
                                System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                            if (ofd.ShowDialog() != DialogResult.OK)
                                return;
                            // Reads the configuration from the chosen file using the same service
                            // name and key that export writes with.
                            var configuration = new UserSettingsService(new ModPlusConnector().Name)
                                .GetFromFile<SettingsConfiguration>(
                                    ofd.FileName, nameof(SettingsConfiguration));

                            // Makes the name unique by appending " 1", " 2" and so on to the
                            // imported name. For example, importing "Base" when "Base" and "Base
                            // 1" exist tries "Base 1", then settles on "Base 2". The suffix is
                            // always added to the original name, not stacked.
                            var name = configuration.Name;
                            int i = 1;
                            while (Configurations.Any(c => c.Name == name))
                            {
                                name = configuration.Name + $@" {i}";
                                i++;
                            }

                            configuration.Name = name;

                            // The imported configuration is appended at the end and then selected,
                            // which moves the change subscription to it.
                            Configurations.Add(configuration);

                            CurrentConfiguration = configuration;
                        }));
            }
        }

        /// <summary>
        /// Provides rename current configuration
        /// </summary>
        public ICommand RenameCurrentConfiguration
        {
            get
            {
                // Can execute only when a configuration is selected and its index is above 0. The
                // first configuration and one not found in the list (index -1) cannot be renamed.
                return new RelayCommand<ModPlusWindow>(
                    win =>
                    {
                        SafeExecute.ExecuteAsync(async () =>
                        {
                            var name = await DialogManager.ShowInputAsync(
                                win,
                                Language.GetItem("h81"),
                                null,
                                new MetroDialogSettings 
                                { 
                                    DefaultText = CurrentConfiguration.Name,
                                    AffirmativeButtonText = ModPlusAPI.Language.GetCommonItem("accept"),
                                    NegativeButtonText = ModPlusAPI.Language.GetCommonItem("cancel")
                                });
                            // A cancelled or empty input keeps the old name.
                            if (string.IsNullOrEmpty(name))
                            {
                                return;
                            }

                            // If SettingsConfiguration raises PropertyChanged for Name, the
                            // forwarding handler below also updates CurrentConfigurationName.
                            CurrentConfiguration.Name = name;
                        });
                    },
                    _ => CurrentConfiguration != null && Configurations.IndexOf(CurrentConfiguration) > 0);
            }
        }

        /// <summary>
        /// Provides clone current configuration
        /// </summary>
        public ICommand CloneCurrentConfiguration
        {
            get
            {
                return new RelayCommand(
                    () => SafeExecute.Execute(() =>
                    {
                        // Clone belongs to SettingsConfiguration. Only the Name of the copy is
                        // changed here.
                        var configuration = CurrentConfiguration.Clone();
                        // Appends the localized suffix to the name. Cloning the same configuration
                        // twice gives two copies with equal names, since no numbering is applied.
                        configuration.Name = configuration.Name + $@" {Language.GetItem("h82")}";

                        Configurations.Add(configuration);
                        // The clone is appended at the end and becomes the current configuration.
                        CurrentConfiguration = configuration;
                    }),
                    _ => CurrentConfiguration != null);
            }
        }

        /// <summary>
        /// Provides deleting current configuration
        /// </summary>
        public ICommand DeleteCurrentConfiguration
        {
            get
            {
                return new RelayCommand(
                    () => SafeExecute.Execute(() =>
                    {
                        // Asks for confirmation, with the configuration name formatted into the
                        // message. Answering no leaves the list unchanged.
                        if (!ModPlusAPI.Windows.MessageBox.ShowYesNo(string.Format(Language.GetItem("h83"), CurrentConfiguration.Name)))
                            return;

                        // The index is taken before removal. The can-execute check guarantees it
                        // is at least 1, so deletingIndex - 1 is valid and points to the item that
                        // preceded the deleted one. For example, deleting C from [A, B, C, D]
                        // (index 2) selects B.
                        var deletingIndex = Configurations.IndexOf(CurrentConfiguration);
                        Configurations.Remove(CurrentConfiguration);
                        // Selecting through the property unsubscribes the removed configuration,
                        // since it is still the stored current value when the setter runs.
                        CurrentConfiguration = Configurations[deletingIndex - 1];
                    }),
                    _ => CurrentConfiguration != null && Configurations.IndexOf(CurrentConfiguration) > 0);
            }
        }

        /// <summary>
        /// Subscribed only to the current configuration, so every forwarded change comes from
        /// CurrentConfiguration.
        /// </summary>
        private void CurrentConfigurationOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Passes only the property name to listeners, which lets bound collections and
            // properties refresh when the selection stays the same but its contents change.
            CurrentConfigurationPropertyChanged?.Invoke(this, e.PropertyName);
            // Keeps CurrentConfigurationName matching a configuration that is renamed in place.
            if (e.PropertyName == nameof(CurrentConfiguration.Name))
            {
                CurrentConfigurationName = CurrentConfiguration.Name;
            }
        }
    }
}
