namespace ModPlusAPI.Contexts
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Abstractions;
    using ModPlusStyle.Controls;
    using ModPlusStyle.Controls.Dialogs;

    using Exceptions;
    using IO;
    using Microsoft.Win32;
    using Models;
    using Mvvm;
    using Services;
    using Windows.Controls.Internal;
    using Internal;

    /// <summary>
    /// Контекст для работы с настройками плагина и его конфигурациями
    /// <para>Только для файла настроек пользователя</para>
    /// </summary>
    /// <typeparam name="TConfiguration">Тип конфигурации</typeparam>
    [Obsolete("Используйте ConfigurationsContextWithoutOrgSettings<TConfiguration>. В этом контексте нет обработки конфигураций, добавляемых при создании, дублировании и импорте, а после удаления последней конфигурации остается выбранной удаленная")]
    public abstract class BaseConfigurationsContextWithoutOrgSettings<TConfiguration> : ObservableObject
        where TConfiguration : BaseConfiguration, ICloneable<TConfiguration>, new()
    {
        /// <summary>
        /// Kept for export and import, which build their own UserSettingsService from this plugin's
        /// name rather than reusing StorageFile.
        /// </summary>
        private readonly IModPlusPluginGeneral _connector;
        private readonly bool _askNameOnConfigurationCreation;
        private readonly OrdinalStringComparer _ordinalStringComparer;
        private bool _canSave = true;

        // Конфигурация
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TConfiguration _configuration;

        /// <summary>
        /// Инициализация нового экземпляра контекста
        /// <para>Только для файла настроек пользователя</para>
        /// </summary>
        /// <param name="connector">Подключаемый плагин</param>
        /// <param name="parentWindow">Родительское окно для диалогов</param>
        /// <param name="configurationsWithDescription">Конфигурации имеют описание</param>
        /// <param name="askNameOnConfigurationCreation">При создании новой конфигурации спрашивать имя?</param>
        /// <remarks>
        /// После создания нового экземпляра необходимо вызвать методы:
        /// <list type="bullet">
        ///     <item><see cref="OnLoaded"/>;</item>
        ///     <item><see cref="OnClosed"/>.</item>
        /// </list>
        /// </remarks>
        protected BaseConfigurationsContextWithoutOrgSettings(
            IModPlusPluginGeneral connector,
            ModPlusWindow parentWindow,
            bool configurationsWithDescription = false,
            bool askNameOnConfigurationCreation = true)
        {
            // One ordinal comparer is shared by every re-sort, so add, rename, clone and import
            // all order names the same way as the load does.
            _ordinalStringComparer = new OrdinalStringComparer();
            _connector = connector;
            _askNameOnConfigurationCreation = askNameOnConfigurationCreation;
            ParentWindow = parentWindow;
            ConfigurationsWithDescription = configurationsWithDescription;

            UserConfigFileUtils = new UserConfigFileUtils(connector);

            StorageFile = new UserSettingsService(connector.Name);

            Configurations = new ObservableCollection<TConfiguration>();

            // HasConfigurations is computed, so it only reaches bindings through this handler; any
            // add, remove, move or clear raises it.
            Configurations.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasConfigurations));
        }

        /// <summary>
        /// Вызывается при изменении одного из свойств в выбранной конфигурации
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> OnConfigurationPropertyChanged;

        /// <summary>
        /// Вызывается перед изменением конфигурации
        /// </summary>
        public event EventHandler<TConfiguration> OnConfigurationChanging;

        /// <summary>
        /// Родительское окно для диалогов
        /// </summary>
        public ModPlusWindow ParentWindow { get; }

        /// <summary>
        /// Конфигурации имеют описание
        /// </summary>
        public bool ConfigurationsWithDescription { get; }

        /// <summary>
        /// Набор сканариев работы с файлом с настройками
        /// </summary>
        public UserConfigFileUtils UserConfigFileUtils { get; }

        /// <summary>
        /// Файл с настройками
        /// </summary>
        public UserSettingsService StorageFile { get; }

        /// <summary>
        /// Коллекция конфигураций
        /// </summary>
        public ObservableCollection<TConfiguration> Configurations { get; }

        /// <summary>
        /// Для любых целей биндинга
        /// </summary>
        public bool HasConfigurations => Configurations.Count > 0;

        /// <summary>
        /// Выбранная конфигурация
        /// </summary>
        public TConfiguration Configuration
        {
            get => _configuration;
            set
            {
                // Setting the same instance again returns early, which keeps the handler from
                // being subscribed twice and avoids a spurious changing event.
                if (ReferenceEquals(_configuration, value))
                    return;

                if (_configuration is not null)
                {
                    // Subscribers see the outgoing configuration before the switch, while it still
                    // holds its values; the handler is detached so edits to a deselected item stop
                    // being forwarded.
                    OnConfigurationChanging?.Invoke(this, _configuration);
                    _configuration.PropertyChanged -= ConfigurationOnPropertyChanged;
                }

                _configuration = value;
                if (_configuration is not null)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    _configuration.PropertyChanged += ConfigurationOnPropertyChanged;
                }

                // IsConfigurationSelected depends on Configuration, so both notifications must go
                // out together or command availability goes stale.
                OnPropertyChanged(nameof(Configuration));
                OnPropertyChanged(nameof(IsConfigurationSelected));
            }
        }

        /// <summary>
        /// Выбрана ли какая-либо конфигурация
        /// </summary>
        public bool IsConfigurationSelected => Configuration is not null;

        /// <summary>
        /// Вызывается при загрузке
        /// </summary>
        // ReSharper disable once MemberCanBeProtected.Global
        public ICommand OnLoadedCommand => new RelayCommand(LoadInternal);

        /// <summary>
        /// Вызывается при закрытии
        /// </summary>
        // ReSharper disable once MemberCanBeProtected.Global
        public ICommand OnClosedCommand => new RelayCommand(() => SafeExecute.Execute(SaveInternal));

        /// <summary>
        /// Добавить новую конфигурацию
        /// </summary>
        public ICommand AddNewConfigurationCommand => new RelayCommand(() => SafeExecute.ExecuteAsync(async () =>
        {
            // With prompting turned off, an empty base name makes AddNewConfiguration produce a
            // numbered default name.
            if (!_askNameOnConfigurationCreation)
            {
                AddNewConfiguration(string.Empty, string.Empty);
                return;
            }

            if (ConfigurationsWithDescription)
            {
                var customDialog = new CustomDialog
                {
                    Title = Language.GetCommonItem("configurationEnterName")
                };
                ConfigurationNameAndDescriptionContext context = new ConfigurationNameAndDescriptionContext(
                    nameContext =>
                    {
                        SafeExecute.Execute(() =>
                        {
                            // The dialog is hidden without awaiting, so the configuration is added
                            // while the hide animation runs; a blank name closes the dialog and
                            // adds nothing.
                            _ = DialogManager.HideMetroDialogAsync(ParentWindow, customDialog);
                            if (string.IsNullOrWhiteSpace(nameContext.Name))
                                return;

                            AddNewConfiguration(nameContext.Name, nameContext.Description);
                        });
                    },
                    () => _ = DialogManager.HideMetroDialogAsync(ParentWindow, customDialog),
                    string.Empty,
                    string.Empty);
                customDialog.Content = new ConfigurationNameAndDescriptionControl { DataContext = context };
                await DialogManager.ShowMetroDialogAsync(ParentWindow, customDialog);
            }
            else
            {
                var newName = await DialogManager.ShowInputAsync(
                    ParentWindow,
                    Language.GetCommonItem("configurationEnterName"),
                    null,
                    new MetroDialogSettings
                    {
                        AffirmativeButtonText = Language.GetCommonItem("accept"),
                        NegativeButtonText = Language.GetCommonItem("cancel")
                    });
                // A cancelled input returns null and is treated like a blank name, so nothing is
                // added.
                if (string.IsNullOrWhiteSpace(newName))
                    return;

                AddNewConfiguration(newName, string.Empty);
            }
        }));

        /// <summary>
        /// Переименовать выбранную конфигурацию
        /// </summary>
        // ReSharper disable once MemberCanBeProtected.Global
        public ICommand RenameConfigurationCommand => new RelayCommand(() => SafeExecute.ExecuteAsync(async () =>
        {
            // This command reads Configuration.Name without a null check and has no can-execute,
            // so it relies on a configuration being selected.
            if (ConfigurationsWithDescription)
            {
                var customDialog = new CustomDialog { Title = Language.GetCommonItem("configurationEnterNewName") };
                ConfigurationNameAndDescriptionContext context = new ConfigurationNameAndDescriptionContext(
                    nameContext =>
                    {
                        SafeExecute.Execute(() =>
                        {
                            _ = DialogManager.HideMetroDialogAsync(ParentWindow, customDialog);
                            if (string.IsNullOrWhiteSpace(nameContext.Name))
                                return;

                            RenameConfiguration(nameContext.Name, nameContext.Description);
                        });
                    },
                    () => _ = DialogManager.HideMetroDialogAsync(ParentWindow, customDialog),
                    Configuration.Name,
                    Configuration.Description);
                customDialog.Content = new ConfigurationNameAndDescriptionControl { DataContext = context };
                await DialogManager.ShowMetroDialogAsync(ParentWindow, customDialog);
            }
            else
            {
                var newName = await DialogManager.ShowInputAsync(
                    ParentWindow,
                    Language.GetCommonItem("configurationEnterNewName"),
                    null,
                    new MetroDialogSettings
                    {
                        DefaultText = Configuration.Name,
                        AffirmativeButtonText = Language.GetCommonItem("accept"),
                        NegativeButtonText = Language.GetCommonItem("cancel")
                    });
                if (string.IsNullOrWhiteSpace(newName))
                    return;

                RenameConfiguration(newName, string.Empty);
            }
        }));

        /// <summary>
        /// Создать копию выбранной конфигурации
        /// </summary>
        // ReSharper disable once MemberCanBeProtected.Global
        public ICommand CloneConfigurationCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // A " (n)" suffix is removed from the copy's name, so cloning "Walls (2)" gives a name
            // built from "Walls", such as "Walls (3)", and not "Walls (2) (1)".
            var newConfiguration = Configuration.Clone();
            var baseName = GetBaseName(newConfiguration.Name);

            // Add a new configuration to collection
            Configurations.Add(newConfiguration);

            // List can be not sorted! Add а new configuration and after - rename it.

            Configuration = newConfiguration;
            // The copy has to be selected before RenameConfiguration runs, because that method
            // renames Configuration and skips the selected item when checking for duplicates.
            RenameConfiguration(baseName, newConfiguration.Description);
        }));

        /// <summary>
        /// Экспорт выбранной конфигурации в отдельный файл с расширением xml
        /// </summary>
        // ReSharper disable once MemberCanBeProtected.Global
        public ICommand ExportCurrentConfigurationCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                // Characters that are illegal in file names are removed from the suggested name:
                // "A/B" becomes "AB.xml".
                var sfd = new SaveFileDialog
                {
                    Filter = "Xml|*.xml",
                    OverwritePrompt = true,
                    FileName = $"{string.Concat(Configuration.Name.Split(System.IO.Path.GetInvalidFileNameChars()))}.xml"
                };
                if (sfd.ShowDialog() == true)
                {
                    var exportUserSettingsService = new UserSettingsService(_connector.Name);
                    exportUserSettingsService.SetToFile(sfd.FileName, Configuration);
                    FileSystemHelper.OpenExplorerAndSelectFile(sfd.FileName);
                }
            }),
            _ => IsConfigurationSelected);

        /// <summary>
        /// Импорт конфигурации из отдельного файла расширения xml
        /// </summary>
        // ReSharper disable once MemberCanBeProtected.Global
        public ICommand ImportConfigurationCommand => new RelayCommand(() => SafeExecute.ExecuteAsync(async () =>
        {
            var ofd = new OpenFileDialog { Multiselect = false, Filter = "Xml|*.xml" };
            if (ofd.ShowDialog() != true)
                return;

            try
            {
                var settingsService = new UserSettingsService(_connector.Name);
                // The element name passed is the configuration's type name, so only files exported
                // for the same TConfiguration can be read.
                if (!settingsService.TryGetFromFile<TConfiguration>(ofd.FileName, typeof(TConfiguration).Name, out var configuration))
                {
                    _ = await DialogManager.ShowMessageAsync(
                        ParentWindow,
                        Language.GetItem("ModPlusAPI", "msg8"),
                        null);
                    return;
                }

                // As with cloning, the imported item is added, selected and then renamed, so its
                // name never clashes with an existing one.
                var baseName = GetBaseName(configuration.Name);

                // Add a new configuration to collection
                Configurations.Add(configuration);

                // List can be not sorted! Add а new configuration and after - rename it.

                Configuration = configuration;
                RenameConfiguration(baseName, configuration.Description);
            }
            catch (UserException exception)
            {
                _ = await DialogManager.ShowMessageAsync(
                    ParentWindow,
                    Language.GetCommonItem("error"),
                    exception.Message);
            }
        }));

        /// <summary>
        /// Удалить выбранную конфигурацию
        /// </summary>
        // ReSharper disable once MemberCanBeProtected.Global
        public ICommand RemoveCurrentConfigurationCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // The item just before the removed one is chosen. For the item at index 0 or 1 this
            // gives -1 or 0, and the first item is selected instead. If the list is left empty,
            // the selection is cleared.
            var index = Configurations.IndexOf(Configuration) - 1;
            Configurations.Remove(Configuration);

            if (Configurations.Any())
                Configuration = index <= 0 ? Configurations.First() : Configurations[index];
            else
                Configuration = null;
        }));

        /// <summary>
        /// Вызывается при загрузке
        /// </summary>
        public abstract void OnLoaded();

        /// <summary>
        /// Вызывается при закрытии
        /// </summary>
        public abstract void OnClosed();

        /// <summary>
        /// Сохранить конфигурации в <see cref="StorageFile"/> по ключу 'Configurations'
        /// </summary>
        public void SaveConfigurations() => StorageFile.Set(Configurations.ToList(), "Configurations");

        /// <summary>
        /// Добавляет новую конфигурацию в <see cref="Configurations"/> и делает её выбранной ('Configuration')
        /// <para>Если <see cref="Configurations"/> пуст или не содержит конфигураций с именем, равным базовому - 
        /// выше базовое имя не изменяется.</para>
        /// <para>Если в <see cref="Configurations"/> содержится конфигурация с именем, равным базовому - к имени 
        /// добавляется '(1)'. Если же уже содержится конфигурация с именем 'базовое (1)' - к имени добавляется '(2)' и 
        /// так далее...</para>
        /// </summary>
        /// <param name="baseName">Базовое имя новой конфигурации</param>
        /// <param name="description">Описание</param>
        public void AddNewConfiguration(string baseName, string description)
        {
            string newName;

            // The default names start at 1: "<configuration> 1", then 2, 3… Names given by the
            // user get a suffix only on a clash: "X", then "X (1)", "X (2)".
            if (string.IsNullOrEmpty(baseName))
            {
                baseName = Language.GetCommonItem("configuration");
                newName = $"{baseName} 1";
                var counter = 2;
                // Names are compared with ==, which is ordinal and case-sensitive, so "a" and "A"
                // are allowed side by side.
                while (Configurations.Any(c => c.Name == newName))
                {
                    // ReSharper disable once UseStringInterpolation
                    newName = string.Format("{0} {1}", baseName, counter);
                    counter++;
                }
            }
            else
            {
                newName = baseName;
                var counter = 1;
                while (Configurations.Any(c => c.Name == newName))
                {
                    // ReSharper disable once UseStringInterpolation
                    newName = string.Format("{0} ({1})", baseName, counter);
                    counter++;
                }
            }

            var configuration = new TConfiguration
            {
                Name = newName,
                Description = description
            };

            // Add a new configuration to collection
            Configurations.Add(configuration);

            // The new item is selected before the sort; SortInPlace only moves items, so the
            // selection and its event subscription are kept.
            Configuration = configuration;

            SortInPlace(Configurations, _ordinalStringComparer);
        }

        /// <summary>
        /// Переименовать выбранную конфигурацию.
        /// Если новое имя пусто - ему будет присвоено базовое имя
        /// </summary>
        /// <param name="baseName">
        /// Базовое имя конфигурации
        /// <para>Должно совпадать с полем "Имя" в <see cref="Configuration"/>, за исключением следующих случаев:</para>
        /// <list type="bullet">
        ///     <item>
        ///         Базовое имя имеет название, которое уже присутствует, и к нему применили суффикс " (i)" 
        ///         (<see cref="GetBaseName"/>)
        ///     </item>
        ///     <item>
        ///         Базовое имя не указывалось или было пустым при создании/дублировании конфигурации - ему присвоилось 
        ///         базовое имя ("Настройка")
        ///     </item>
        /// </list>
        /// </param>
        /// <param name="description">Описание</param>
        public void RenameConfiguration(string baseName, string description)
        {
            var newName = baseName;

            // An empty name is set exactly as given, with no duplicate check.
            if (!string.IsNullOrEmpty(baseName))
            {
                var counter = 1;
                // The selected item is left out of the duplicate check, so renaming a
                // configuration to its own name keeps it without a suffix.
                while (Configurations.Where(c => c != Configuration).Any(c => c.Name == newName))
                {
                    // ReSharper disable once UseStringInterpolation
                    newName = string.Format("{0} ({1})", baseName, counter);
                    counter++;
                }
            }

            Configuration.Name = newName;
            Configuration.Description = description;

            SortInPlace(Configurations, _ordinalStringComparer);
        }

        /// <summary>
        /// If loading fails, saving is switched off and the window closes, so a partly loaded list
        /// never overwrites the stored configurations.
        /// </summary>
        private void LoadInternal()
        {
            // Execute with exception logging
            SafeExecute.Execute(
                () =>
                {
                    // Load configurations from a file
                    Configurations.Clear();
                    foreach (var configuration in StorageFile.Get<List<TConfiguration>>("Configurations")
                                 .OrderBy(
                                     c => c.Name,
                                     new OrdinalStringComparer()))
                    {
                        Configurations.Add(configuration);
                    }

                    // Sort
                    SortInPlace(Configurations, _ordinalStringComparer);

                    // Select a configuration form a user settings
                    if (Configurations.Any())
                    {
                        // The name of the last selected configuration is restored; if no
                        // configuration has that name, the first one after sorting is used.
                        string savedConfigurationName = UserConfigFileUtils.GetValue("Configuration");

                        TConfiguration configuration = Configurations.FirstOrDefault(
                            c => c.Name == savedConfigurationName);
                        if (configuration is null)
                        {
                            configuration = Configurations.First();
                        }

                        Configuration = configuration;
                    }

                    // The derived class's OnLoaded runs only after the list is filled and a
                    // selection is made.
                    OnLoaded();
                },
                () =>
                {
                    _canSave = false;
                    ParentWindow.Close();
                },
                () => { });
        }

        private void SaveInternal()
        {
            // Execute with exception logging
            SafeExecute.Execute(
                () =>
                {
                    if (_canSave)
                    {
                        // The derived class's OnClosed runs before saving, so changes made there
                        // are included in what is stored.
                        OnClosed();

                        if (Configuration is not null)
                            UserConfigFileUtils.SetValue(Configuration.Name, "Configuration");

                        // Save settings
                        SaveConfigurations();
                    }
                });
        }

        private static string GetBaseName(string name)
        {
            // Remove a number if is specified follows: 'some Name (2)'
            if (string.IsNullOrWhiteSpace(name))
                return name;
            // Only a trailing " (digits)" preceded by whitespace is removed: "Plan (12)" gives
            // "Plan", while "Plan(12)" and "Plan (a)" are returned unchanged.
            var match = Regex.Match(name, @"^(.*)\s\((\d+)\)$");
            // ReSharper disable once ConvertIfStatementToReturnStatement
            if (match.Success)
            {
                return match.Groups[1].Value;
            }

            return name;
        }

        private static void SortInPlace(ObservableCollection<TConfiguration> collection, IComparer<string> comparer)
        {
            if (collection is null) throw new ArgumentNullException(nameof(collection));
            if (comparer is null) throw new ArgumentNullException(nameof(comparer));

            // Moving each item into place one by one, rather than clearing and refilling, keeps
            // item identity and the current selection. Duplicate references would break IndexOf.
            var sorted = collection
                .OrderBy(c => c.Name, comparer)
                .ToList();

            for (int i = 0; i < sorted.Count; i++)
            {
                var item = sorted[i];
                var currentIndex = collection.IndexOf(item);
                if (currentIndex != i)
                {
                    collection.Move(currentIndex, i);
                }
            }
        }

        private void ConfigurationOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender passed on is the configuration itself, not this context.
            OnConfigurationPropertyChanged?.Invoke(sender, e);
        }
    }
}
