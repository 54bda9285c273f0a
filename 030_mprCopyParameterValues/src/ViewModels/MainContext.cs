/*
 * Backs the main window: it lists the process variants from the factory, loads and saves XML
 * configurations of the selected variant's rule set in a configuration directory, and runs the
 * copy through CopyParametersValuesService. Choosing a variant refills the configuration list from
 * files named with that variant's prefix. Choosing a configuration replaces the variant's rules
 * with the stored ones. The directory is the user's data folder, or an organization folder when
 * one is configured and exists, and editing is turned off when that folder cannot be written.
 * Saving and loading configurations both depend on the full-version check made once in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Enums;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using mprCopyParameterValues.Abstractions;
using mprCopyParameterValues.Models;
using mprCopyParameterValues.Services;
using mprCopyParameterValues.ViewModels.ProcessVariants;
using MessageBox = ModPlusAPI.Windows.MessageBox;

namespace mprCopyParameterValues.ViewModels
{
    /// <summary>
    /// MainWindow context
    /// </summary>
    public class MainContext : ObservableObject
    {
        private readonly CopyParametersValuesService _copyParametersValuesService;
        private IProcessVariant _selectedProcessVariant;
        /// <summary>
        /// Written directly by the save-as-new command so that the property setter's loading step
        /// is skipped.
        /// </summary>
        private LoadableConfiguration _selectedLoadableConfiguration;
        private readonly string _configDirectory;
        /// <summary>
        /// Read once here; checked by both save commands and before a configuration is loaded.
        /// </summary>
        private readonly bool _isFullVersion;
        private bool _isVisibleRestrictMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainContext"/> class.
        /// </summary>
        /// <param name="processVariantsFactory"></param>
        /// <param name="copyParametersValuesService"></param>
        public MainContext(
            ProcessVariantsFactory processVariantsFactory,
            CopyParametersValuesService copyParametersValuesService)
        {
            _copyParametersValuesService = copyParametersValuesService;
            // The factory's variants are copied into a new list that does not change after
            // construction.
            ProcessVariants = new List<IProcessVariant>(processVariantsFactory.GetVariants());
            LoadableConfigurations = new ObservableCollection<LoadableConfiguration>();
            _isFullVersion = Registration.IsFunctionBought(new ModPlusConnector());

            // Default directory under the user's data folder; CreateDirectory does nothing when it
            // already exists.
            _configDirectory = Path.Combine(Constants.UserDataDirectory, "CopyParameterConfigurations");
            Directory.CreateDirectory(_configDirectory);

            // Check organization settings
            if (OrganizationConfigFile.Exists)
            {
                // Проверяем наличие директории для хранения настроек
                var organizationConfigurationDirectory = OrganizationConfigFile.GetValue(new ModPlusConnector().Name, "ConfigurationDirectory");
                // True only when the organization config names a directory that exists at this
                // moment.
                UseOrganizationConfigurationFile = Directory.Exists(organizationConfigurationDirectory);
                try
                {
                    if (UseOrganizationConfigurationFile)
                    {
                        // Assigned before the write test, so if the test throws, the configuration
                        // list and the open-folder command still use the organization directory
                        // and only editing is turned off.
                        _configDirectory = organizationConfigurationDirectory;

                        // Для дальнейших действий проверяем прав на запись
                        string testFile = Path.Combine(organizationConfigurationDirectory, Path.GetRandomFileName());
                        File.WriteAllText(testFile, "text");
                        File.Delete(testFile);

                        IsEnabledEditConfigurations = true;
                    }
                    else
                    {
                        // The organization file names no existing directory, so the user directory
                        // stays in use and editing is allowed.
                        IsEnabledEditConfigurations = true;
                    }
                }
                catch
                {
                    // Отключаем работу с вариантами
                    IsEnabledEditConfigurations = false;
                }
            }
            else
            {
                IsEnabledEditConfigurations = true;
            }

            // Defaults to true when nothing is stored; the IsVisibleRestrictMessage setter writes
            // changes back under the same key.
            _isVisibleRestrictMessage = new UserConfigFileUtils(new ModPlusConnector()).GetValue(true, "IsVisibleRestrictMessage");
        }

        /// <summary>
        /// Используется директория конфигураций организации
        /// </summary>
        public bool UseOrganizationConfigurationFile { get; }

        /// <summary>
        /// Доступно редактирование конфигураций
        /// </summary>
        public bool IsEnabledEditConfigurations { get; }

        /// <summary>
        /// Отображать сообщение об отсутствии доступа на запись
        /// </summary>
        public bool IsVisibleMessageAboutNoAccess => UseOrganizationConfigurationFile && !IsEnabledEditConfigurations;

        /// <summary>
        /// Коллекция вариантов
        /// </summary>
        public List<IProcessVariant> ProcessVariants { get; }

        /// <summary>
        /// Выбранный вариант
        /// </summary>
        public IProcessVariant SelectedProcessVariant
        {
            get => _selectedProcessVariant;
            set
            {
                // Selecting the same variant again is ignored, so the configuration list is not
                // reread from disk.
                if (_selectedProcessVariant == value)
                    return;
                _selectedProcessVariant = value;
                OnPropertyChanged(nameof(SelectedProcessVariant));
                OnPropertyChanged(nameof(IsVisibleRuleControl));
                OnPropertyChanged(nameof(IsVisibleVariantControls));
                // Rereads the folder for the new variant synchronously, inside the setter.
                FillLoadableConfigurations();
            }
        }

        /// <summary>
        /// Необходимо отображать контрол с основными параметрами варианта
        /// </summary>
        public bool IsVisibleRuleControl => SelectedProcessVariant != null;

        /// <summary>
        /// Отображать элементы управления конфигурациями
        /// </summary>
        public bool IsVisibleVariantControls => SelectedProcessVariant != null && IsEnabledEditConfigurations;

        /// <summary>
        /// Коллекция вариантов
        /// </summary>
        public ObservableCollection<LoadableConfiguration> LoadableConfigurations { get; }

        /// <summary>
        /// Выбранный вариант
        /// </summary>
        public LoadableConfiguration SelectedLoadableConfiguration
        {
            get => _selectedLoadableConfiguration;
            set
            {
                if (_selectedLoadableConfiguration == value)
                    return;
                _selectedLoadableConfiguration = value;
                OnPropertyChanged(nameof(SelectedLoadableConfiguration));
                // Selecting a configuration at once overwrites the current variant's rules with
                // the stored ones; selecting null changes nothing else.
                LoadFromSelectedConfiguration();
            }
        }

        /// <summary>
        /// Команда обработки элементов
        /// </summary>
        public ICommand ProcessCommand
        {
            get
            {
                return new RelayCommand<ModPlusWindow>(win =>
                {
                    try
                    {
                        // The checks run in this order and stop at the first failure with a
                        // message, leaving the window open: no rules, a SourceToTargets variant
                        // with no sample source element, no processed elements, a HostToChildren
                        // variant with no additional elements.
                        if (!SelectedProcessVariant.RuleSet.CopyRules.Any())
                        {
                            DialogManager.ShowMessageAsync(win, Language.GetItem("err4"), null);
                            return;
                        }

                        if (SelectedProcessVariant is SourceToTargetsCopyProcessVariant && SelectedProcessVariant.RuleSet.SampleSourceElement is null)
                        {
                            DialogManager.ShowMessageAsync(win, Language.GetItem("err5"), null);
                            return;
                        }

                        if (!SelectedProcessVariant.RuleSet.ProcessedElements.Any())
                        {
                            DialogManager.ShowMessageAsync(win, Language.GetItem("err6"), null);
                            return;
                        }

                        if (SelectedProcessVariant is HostToChildrenCopyProcessVariant &&
                            !SelectedProcessVariant.RuleSet.AdditionalElements.Any())
                        {
                            DialogManager.ShowMessageAsync(win, Language.GetItem("err7"), null);
                            return;
                        }

                        // The window is closed before copying starts; an exception from either
                        // step is shown in an ExceptionBox.
                        win.Close();

                        _copyParametersValuesService.Copy(SelectedProcessVariant);
                    }
                    catch (Exception exception)
                    {
                        ExceptionBox.Show(exception);
                    }
                });
            }
        }

        /// <summary>
        /// Команда сохранения текущей конфигурации в новый вариант
        /// </summary>
        public ICommand SaveAsNewConfigurationCommand => new RelayCommand<ModPlusWindow>(win =>
        {
            SafeExecute.ExecuteAsync(async () =>
            {
                if (!_isFullVersion)
                {
                    await DialogManager.ShowMessageAsync(win, Language.GetItem("full"), string.Empty);
                    return;
                }

                // Names come from the list for the current variant only, so the same name may
                // still exist under another variant's prefix.
                var usedNames = LoadableConfigurations.Select(c => c.Name).ToList();
                string name = await DialogManager.ShowInputAsync(
                    win,
                    Language.GetItem("h46"),
                    string.Empty,
                    new MetroDialogSettings
                    {
                        AffirmativeButtonText = Language.GetCommonItem("accept"),
                        NegativeButtonText = Language.GetCommonItem("cancel")
                    },
                    new SaveableConfigurationNameValidation(usedNames));
                // The input is checked again after the dialog returns: a null name or a rejected
                // one (blank, containing invalid file-name characters, or equal to a used name
                // ignoring case) returns without saving.
                if (!SaveableConfigurationNameValidation.IsValid(name, usedNames, out _)) return;

                var configuration = SaveCurrentAsNewConfiguration(name);
                LoadableConfigurations.Add(configuration);
                // Setting the field and raising the notification, rather than using the setter,
                // shows the new entry as selected without reloading rules that are already
                // current.
                _selectedLoadableConfiguration = configuration;
                OnPropertyChanged(nameof(SelectedLoadableConfiguration));
            });
        });

        /// <summary>
        /// Команда сохранения текущей конфигурации в выбранный вариант
        /// </summary>
        public ICommand SaveCurrentConfigurationCommand
        {
            get
            {
                // The command can run only while a configuration is selected.
                return new RelayCommand<ModPlusWindow>(
                    win =>
                    {
                        SafeExecute.ExecuteAsync(async () =>
                        {
                            if (!_isFullVersion)
                            {
                                await DialogManager.ShowMessageAsync(win, Language.GetItem("full"), string.Empty);
                                return;
                            }

                            // Overwrites the selected configuration's file and keeps its name.
                            SaveCurrentConfiguration();
                            win.ShowNotification(Language.GetCommonItem("saved"), NotificationPosition.BottomCenter, 700);
                        });
                    }, _ => SelectedLoadableConfiguration != null);
            }
        }

        /// <summary>
        /// Команда открытия папки с конфигурациями
        /// </summary>
        public ICommand OpenConfigurationsFolder
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        SafeExecute.Execute(
                            () =>
                            {
                                // UseShellExecute lets the shell open the directory path in its
                                // file browser; errors are handled by SafeExecute.
                                System.Diagnostics.Process.Start(
                                    new System.Diagnostics.ProcessStartInfo(_configDirectory) { UseShellExecute = true });
                            });
                    });
            }
        }

        /// <summary>
        /// Display restriction message
        /// </summary>
        public bool IsVisibleRestrictMessage
        {
            get => _isVisibleRestrictMessage;
            set
            {
                if (_isVisibleRestrictMessage == value)
                    return;
                _isVisibleRestrictMessage = value;
                OnPropertyChanged(nameof(IsVisibleRestrictMessage));
                // Each change is persisted to the user config file at once.
                new UserConfigFileUtils(new ModPlusConnector()).SetValue(value, "IsVisibleRestrictMessage");
            }
        }

        /// <summary>
        /// Command for hide restriction message
        /// </summary>
        public ICommand HideRestrictMessageCommand => new RelayCommand(() =>
        {
            IsVisibleRestrictMessage = false;
        });

        private void FillLoadableConfigurations()
        {
            // The previous variant's entries are dropped first.
            LoadableConfigurations.Clear();

            // For prefix SC this matches files such as SC_Walls.xml at the top level only. A file
            // is listed only when its root element equals the variant's XmlNodeName and has a Name
            // attribute, and the shown name comes from that attribute, not from the file name.
            foreach (var file in Directory.GetFiles(_configDirectory, SelectedProcessVariant.FilePrefix + "_*.xml", SearchOption.TopDirectoryOnly))
            {
                // The file is opened read-only and shared for reading while it is read. A
                // malformed or locked file throws out of this method and out of the variant setter
                // that called it.
                using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
                var xElement = XElement.Load(stream);
                if (xElement.Name.LocalName == SelectedProcessVariant.XmlNodeName &&
                    xElement.Attribute("Name") is { } name)
                {
                    LoadableConfigurations.Add(new LoadableConfiguration(name.Value, file, xElement));
                }
            }
        }

        private LoadableConfiguration SaveCurrentAsNewConfiguration(string name)
        {
            // Example: prefix HC and name Doors give HC_Doors.xml in the configuration directory;
            // FileMode.Create replaces a file that already has that name.
            string file = Path.Combine(_configDirectory, SelectedProcessVariant.FilePrefix + "_" + name + ".xml");

            // The root carries the variant's node name and a Name attribute, which is the shape
            // FillLoadableConfigurations accepts when it rereads the folder.
            var xElement = new XElement(SelectedProcessVariant.XmlNodeName);
            xElement.SetAttributeValue("Name", name);
            xElement.Add(SelectedProcessVariant.RuleSet.GetAsXElement());

            using (var stream = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                xElement.Save(stream);
            }

            return new LoadableConfiguration(name, file, xElement);
        }

        private void SaveCurrentConfiguration()
        {
            var xElement = new XElement(SelectedProcessVariant.XmlNodeName);
            xElement.SetAttributeValue("Name", SelectedLoadableConfiguration.Name);
            xElement.Add(SelectedProcessVariant.RuleSet.GetAsXElement());

            using (var stream = new FileStream(SelectedLoadableConfiguration.File, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                xElement.Save(stream);
            }

            // Keeps the cached XML in step with the file, so selecting this configuration again
            // loads what was just saved.
            SelectedLoadableConfiguration.XElement = xElement;
        }

        private void LoadFromSelectedConfiguration()
        {
            if (SelectedLoadableConfiguration == null) return;

            if (!_isFullVersion)
            {
                MessageBox.Show(Language.GetItem("full"), MessageBoxIcon.Alert);
                // Clearing the selection runs the setter again, which calls this method and
                // returns at the null check above.
                SelectedLoadableConfiguration = null;
                return;
            }

            // A stored element without a CopyRuleSet child leaves the current rules unchanged.
            if (SelectedLoadableConfiguration.XElement.Element("CopyRuleSet") is { } ruleSetXml)
                SelectedProcessVariant.RuleSet.SetFromXElement(ruleSetXml);
        }
    }
}
