/*
 * Backs the configuration settings window. It loads configurations from the selected storage file
 * into Configurations and lets the user add, clone, rename, remove, export and import them through
 * commands. It writes them back when the window closes and before the storage file is switched.
 * OnLoadedCommand has to run first, because it stores the window that the dialogs and the
 * load-failure handler use. When the function is not bought, only one configuration is shown, and
 * the rest wait in a side list that is saved back together with the shown ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using mprFilterSelection.Enums;
using mprFilterSelection.Models;
using mprFilterSelection.UI;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls.Dialogs;

namespace mprFilterSelection.Contexts
{
    internal class SettingsContext : BaseContext
    {
        /// <summary>
        /// Id of the configuration to select after each load; if no loaded configuration has this
        /// Id, the selection is null.
        /// </summary>
        private readonly Guid _configurationIdForSelect;
        /// <summary>
        /// Configurations held back from the list when the function is not bought, kept so that
        /// saving does not drop them from the file.
        /// </summary>
        private readonly List<Configuration> _notLoadedConfigurations;
        private SettingsWindow _settingsWindow;
        /// <summary>
        /// Cleared when a load fails, so that closing the window does not overwrite the stored file
        /// with the emptied list.
        /// </summary>
        private bool _canSave = true;

        public SettingsContext(Guid configurationIdForSelect)
        {
            _configurationIdForSelect = configurationIdForSelect;
            _notLoadedConfigurations = new List<Configuration>();
            ViewTypes = Enum.GetValues(typeof(ViewType)).OfType<ViewType>().ToList();
            
            // Saves the current list before the storage file changes, so that edits go to the file
            // they were loaded from; if no file was selected yet, there is nothing to save.
            StorageFile.SelectedConfigFileChanging += (_, _) =>
            {
                if (StorageFile.SelectedConfigFile is not null)
                    SaveConfigurations();
            };
            StorageFile.SelectedConfigFileChanged += (_, _) => LoadConfigurations();
            
            // IsVisibleConfigurationContent is computed from Configuration, so its change has to
            // be announced whenever Configuration changes.
            PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == "Configuration")
                    OnPropertyChanged(nameof(IsVisibleConfigurationContent));
            };
        }

        public ICommand OnLoadedCommand
        {
            get
            {
                return new RelayCommand<SettingsWindow>(win =>
                {
                    // The window is kept for the dialogs and for the failure handler in
                    // LoadConfigurations, so it is stored before loading.
                    _settingsWindow = win;
                    LoadConfigurations();
                });
            }
        }

        public ICommand OnClosingCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    SafeExecute.Execute(SaveConfigurations);
                });
            }
        }

        public List<ViewType> ViewTypes { get; }
        public bool IsVisibleConfigurationContent => Configuration is not null;

        public ICommand AddConfigurationCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    SafeExecute.ExecuteAsync(async () =>
                    {
                        // Only one configuration may be added when the function is not bought; in
                        // that case the t1 message is shown instead of the input dialog.
                        if (!Registration.IsFunctionBought(ModPlusConnector.Instance) && Configurations.Count == 1)
                        {
                            await _settingsWindow.ShowMessageAsync(Language.GetItem("t1"), null);
                            return;
                        }

                        var name = await _settingsWindow.ShowInputAsync(
                            Language.GetCommonItem("configurationEnterName"),
                            string.Empty,
                            new MetroDialogSettings
                            {
                                AffirmativeButtonText = Language.GetCommonItem("accept"),
                                NegativeButtonText = Language.GetCommonItem("cancel")
                            });
                        // A cancelled dialog or an empty name adds nothing.
                        if (string.IsNullOrEmpty(name))
                            return;

                        var configuration = new Configuration { Name = name };
                        Configurations.Add(configuration);
                        Configuration = configuration;
                    });
                });
            }
        }

        public ICommand CloneCurrentConfigurationCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        SafeExecute.Execute(() =>
                        {
                            if (!Registration.IsFunctionBought(ModPlusConnector.Instance) && Configurations.Count >= 1)
                            {
                                _ = _settingsWindow.ShowMessageAsync(Language.GetItem("t1"), null);
                                return;
                            }
                        
                            // The clone is added and selected, so later edits apply to the copy.
                            var c = Configuration.Clone();
                            Configurations.Add(c);
                            Configuration = c;
                        });
                    },
                    _ => Configuration is not null);
            }
        }

        public ICommand RemoveConfigurationCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        SafeExecute.Execute(() =>
                        {
                            // The index is taken before removal so that the next item slides into
                            // it: with [A, B, C], removing B (index 1) selects C; removing C
                            // (index 2) leaves 2 items, so the last one, B, is selected; removing
                            // the only item selects null and hides the content.
                            var index = Configurations.IndexOf(Configuration);
                            Configurations.Remove(Configuration);
                            Configuration = index < Configurations.Count
                                ? Configurations[index]
                                : Configurations.LastOrDefault();
                        });
                    },
                    _ => Configuration is not null);
            }
        }

        public ICommand RenameConfigurationCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        SafeExecute.ExecuteAsync(async () =>
                        {
                            var name = await _settingsWindow.ShowInputAsync(
                                ModPlusAPI.Language.GetCommonItem("configurationEnterNewName"),
                                string.Empty,
                                new MetroDialogSettings
                                {
                                    DefaultText = Configuration.Name,
                                    AffirmativeButtonText = ModPlusAPI.Language.GetCommonItem("accept"),
                                    NegativeButtonText = ModPlusAPI.Language.GetCommonItem("cancel")
                                });
                            // Keeps the old name when the dialog is cancelled or left empty.
                            if (!string.IsNullOrEmpty(name))
                                Configuration.Name = name;
                        });
                    },
                    _ => Configuration is not null);
            }
        }

        public ICommand ExportCurrentConfigurationCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        SafeExecute.Execute(() =>
                        {
                            // Characters that are invalid in file names are removed by splitting
                            // on them and joining the pieces, so a name such as "A:B" is suggested
                            // as "AB.xml".
                            var saveDialog = new SaveFileDialog
                            {
                                Filter = "xml|*.xml",
                                OverwritePrompt = true,
                                FileName = $"{string.Concat(Configuration.Name.Split(Path.GetInvalidFileNameChars()))}.xml"
                            };
                            var dialogResult = saveDialog.ShowDialog();
                            if (dialogResult == true)
                            {
                                // The configuration is written under the same "Configuration" key
                                // that the import reads, so exported files can be imported again.
                                var us = new ModPlusAPI.Services.UserSettingsService(ModPlusConnector.Instance.Name);
                                us.SetToFile(saveDialog.FileName, Configuration);

                                FileSystemHelper.OpenExplorerAndSelectFile(saveDialog.FileName);
                            }
                        });
                    },
                    _ => Configuration is not null);
            }
        }

        public ICommand ImportConfigurationCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    SafeExecute.Execute(() =>
                    {
                        if (!Registration.IsFunctionBought(ModPlusConnector.Instance) && Configurations.Count >= 1)
                        {
                            _ = _settingsWindow.ShowMessageAsync(Language.GetItem("t1"), null);
                            return;
                        }
                        
                        var dlg = new OpenFileDialog
                        {
                            Multiselect = false,
                            Filter = "xml|*.xml"
                        };
                        var dialogResult = dlg.ShowDialog();
                        if (dialogResult == true)
                        {
                            var us = new ModPlusAPI.Services.UserSettingsService(ModPlusConnector.Instance.Name);
                            var configuration = us.GetFromFile<Configuration>(dlg.FileName, "Configuration");

                            // A clashing name gets a number suffix built from the original name:
                            // if "X" and "X 1" exist, "X" is tried, then "X 1", and "X 2" is used.
                            var name = configuration.Name;
                            var i = 1;
                            while (Configurations.Any(c => c.Name == name))
                            {
                                name = $"{configuration.Name} {i}";
                                i++;
                            }

                            configuration.Name = name;
                            Configurations.Add(configuration);
                            Configuration = configuration;
                        }
                    });
                });
            }
        }
        
        private void LoadConfigurations()
        {
            SafeExecute.Execute(
                () =>
                {
                    // Both lists are cleared first, so that reloading after a storage-file switch
                    // does not mix in the old file's configurations.
                    Configurations.Clear();
                    _notLoadedConfigurations.Clear();

                    var isFunctionBought = ModPlusAPI.Registration.IsFunctionBought(ModPlusConnector.Instance);
                    // Sorted by name before the limit is applied: with B, A and C stored and the
                    // function not bought, A is shown and B and C are held back.
                    foreach (var configuration in StorageFile.Load<List<Configuration>>("Configurations").OrderBy(c => c.Name, new OrdinalStringComparer()))
                    {
                        // Hidden here and restored in SaveConfigurations, so each load is matched
                        // by a restore before the data is written.
                        configuration.HideNotAllowedFilters();
                        if (!isFunctionBought && Configurations.Count >= 1)
                            _notLoadedConfigurations.Add(configuration);
                        else
                            Configurations.Add(configuration);
                    }
                    
                    Configuration = Configurations.FirstOrDefault(c => c.Id == _configurationIdForSelect);
                },
                () =>
                {
                    // The second delegate handles a failed load: it turns off saving and closes
                    // the window, so the cleared list never replaces the stored data.
                    _canSave = false;
                    _settingsWindow.Close();
                });
        }

        private void SaveConfigurations()
        {
            if (_canSave)
            {
                // Shown configurations come first, then the held-back ones, so the saved file
                // again contains every configuration that was loaded.
                var configurations = Configurations.ToList();
                configurations.AddRange(_notLoadedConfigurations);
                foreach (var configuration in configurations)
                {
                    configuration.RestoreNotAllowedFilters();
                }
                
                StorageFile.Save(configurations, "Configurations");
            }
        }
    }
}
