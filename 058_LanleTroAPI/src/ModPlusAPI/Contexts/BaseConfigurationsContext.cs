/*
 * Keeps an observable list of configurations that is loaded from and saved to an organization
 * settings store under the key "Configurations", and tracks one selected configuration whose name
 * is remembered in the user config file. Loading runs from the window load command and again after
 * the store switches to another file. Saving runs from the close command and just before the store
 * switches files, if a file was already selected. The add, rename, clone, import, export and
 * remove commands pass through AddNewConfiguration and RenameConfiguration, which make names
 * unique with numeric suffixes and re-sort the list by name. Subclasses supply OnLoaded and
 * OnClosed, which run inside the load and save steps.
 */
namespace ModPlusAPI.Contexts {
#pragma warning disable CS0618 // Тип стал устаревшим
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Abstractions;
    using Exceptions;
    using IO;
    using Microsoft.Win32;
    using Models;
    using Mvvm;
    using ModPlusStyle.Controls;
    using ModPlusStyle.Controls.Dialogs;
    using Services;
    using Windows.Controls.Internal;

    /// <summary>
    /// Базовый контекст окна с конфигурациями
    /// </summary>
    /// <typeparam name="TConfiguration">Тип конфигурации</typeparam>
    [Obsolete(
        "Используйте ConfigurationsContext<TConfiguration>. " +
        "В этом контексте OnClosed и OnLoaded вызываются также при смене источника конфигураций, а не только при закрытии и открытии окна")]
    public abstract class BaseConfigurationsContext<TConfiguration>
        : ObservableObject
            where TConfiguration : BaseConfiguration, ICloneable<TConfiguration>, new()
    {
        /// <summary>
        /// Gives its Name to the settings service used by export and import, and is also passed to
        /// the user config helper and the storage service built in the constructor.
        /// </summary>
        private readonly IModPlusPluginGeneral _connector;
        /// <summary>
        /// When false, the add command shows no dialog and AddNewConfiguration receives an empty
        /// name, which produces an auto-numbered name.
        /// </summary>
        private readonly bool _askNameOnConfigurationCreation;

        /// <summary>
        /// Инициализирует новый экземпляр класса
        /// </summary>
        /// <param name="connector">Инсталлятор</param>
        /// <param name="parentWindow">Ссылка на родительское окно</param>
        /// <param name="configurationsWithDescription">
        /// Конфигурации имеют свойство Description, поэтому при добавлении и переименовании конфигурации необходимо вводить также описание
        /// </param>
        /// <param name="askNameOnConfigurationCreation">Спрашивать название конфигурации при её создании</param>
        protected BaseConfigurationsContext(
            IModPlusPluginGeneral connector,
            ModPlusWindow parentWindow,
            bool configurationsWithDescription = false,
            bool askNameOnConfigurationCreation = true)
        {
            _connector = connector;
            _askNameOnConfigurationCreation = askNameOnConfigurationCreation;
            ParentWindow = parentWindow;
            ConfigurationsWithDescription = configurationsWithDescription;
            UserConfigFileUtils = new UserConfigFileUtils(connector);
            StorageFile = new OrgSettingsService(connector);
            // Writes the current list into the file being left before the switch happens; when no
            // file was selected yet, there is nothing to save into.
            StorageFile.SelectedConfigFileChanging += (_, _) => {
                if (StorageFile.SelectedConfigFile is not null)
                    SaveInternal();
            };
            // After the switch, the list and selection are rebuilt from the new file, and OnLoaded
            // runs again.
            StorageFile.SelectedConfigFileChanged += (_, _) => {
                LoadInternal();
            };
            Configurations = new ObservableCollection<TConfiguration>();
            // Any add, remove, move or clear re-raises HasConfigurations so bindings to it are
            // re-evaluated.
            Configurations.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasConfigurations));
        }

        /// <summary>
        /// Событие вызывается при изменении свойства у свойства <see cref="Configuration"/>
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs>? OnConfigurationPropertyChanged;

        /// <summary>
        /// Событие вызывается перед изменением конфигурации
        /// </summary>
        public event EventHandler<TConfiguration>? OnConfigurationChanging;

        /// <summary>
        /// Ссылка на окно
        /// </summary>
        public ModPlusWindow ParentWindow { get; }

        /// <summary>
        /// Конфигурации имеют свойство Description, поэтому при добавлении и переименовании конфигурации необходимо вводить также описание
        /// </summary>
        public bool ConfigurationsWithDescription { get; }

        /// <summary>
        /// Вспомогательные методы для чтения/записи файла конфигурации юзера
        /// </summary>
        public UserConfigFileUtils UserConfigFileUtils { get; }

        /// <summary>
        /// Дополнительно используемый файл
        /// </summary>
        public OrgSettingsService StorageFile { get; }

        /// <summary>
        /// Коллекция конфигураций
        /// </summary>
        public ObservableCollection<TConfiguration> Configurations { get; }

        /// <summary>
        /// Количество конфигураций в коллекции больше 0
        /// </summary>
        public bool HasConfigurations => Configurations.Count > 0;

        /// <summary>
        /// Null means no configuration is selected.
        /// </summary>
        private TConfiguration? _configuration;

        /// <summary>
        /// Выбранная конфигурация
        /// </summary>
        public TConfiguration? Configuration
        {
            get => _configuration;
            set
            {
                // Reassigning the current value returns early, so no events fire and the handler
                // is not attached twice.
                if (_configuration == value)
                    return;
                if (_configuration is not null)
                {
                    // Subscribers get the outgoing configuration while it is still selected and
                    // before its handler is detached.
                    OnConfigurationChanging?.Invoke(this, _configuration);
                    _configuration.PropertyChanged -= ConfigurationOnPropertyChanged;
                }

                _configuration = value;
                if (_configuration is not null)
                {
                    // Only the selected configuration is listened to, so
                    // OnConfigurationPropertyChanged reports edits to the selection alone.
                    _configuration.PropertyChanged += ConfigurationOnPropertyChanged;
                }

                // The selection and IsConfigurationSelected both derive from the field, so both
                // are raised.
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsConfigurationSelected));
            }
        }

        /// <summary>
        /// Конфигурация выбрана
        /// </summary>
        public bool IsConfigurationSelected => Configuration is not null;

        /// <summary>
        /// Вызывается при открытии окна
        /// </summary>
        public ICommand OnLoadedCommand =>
            new RelayCommand(LoadInternal);

        /// <summary>
        /// Вызывается при закрытии окна
        /// </summary>
        public ICommand OnClosedCommand =>
            new RelayCommand(() => SafeExecute.Execute(SaveInternal));

        /// <summary>
        /// Отображает окно с вводом имени новой конфигурации
        /// </summary>
        public ICommand AddNewConfigurationCommand =>
            new RelayCommand(() => SafeExecute.ExecuteAsync(async () =>
            {
                // Three paths: a name-and-description dialog, a plain name input, or no prompt
                // with an automatic name.
                if (_askNameOnConfigurationCreation)
                {
                    if (ConfigurationsWithDescription)
                    {
                        CustomDialog customDialog = new()
                        {
                            Title = Language.GetCommonItem("configurationEnterName")
                        };
                        var context = new Contexts.Internal.ConfigurationNameAndDescriptionContext(
                            context => SafeExecute.Execute(() =>
                            {
                                // Hiding is not awaited; the dialog starts closing while the
                                // entered name is checked and added.
                                DialogManager.HideMetroDialogAsync(ParentWindow, customDialog);
                                // A blank name closes the dialog without adding anything.
                                if (string.IsNullOrWhiteSpace(context.Name))
                                    return;
                                AddNewConfiguration(context.Name, context.Description);
                            }),
                            () => DialogManager.HideMetroDialogAsync(ParentWindow, customDialog),
                            string.Empty,
                            string.Empty);
                        customDialog.Content = new ConfigurationNameAndDescriptionControl { DataContext = context };
                        await DialogManager.ShowMetroDialogAsync(ParentWindow, customDialog);
                    }
                    else
                    {
                        // A null or whitespace answer, which covers cancelling or an empty entry,
                        // leaves the list unchanged.
                        var answer = await DialogManager.ShowInputAsync(
                            ParentWindow,
                            Language.GetCommonItem("configurationEnterName"),
                            null,
                            new MetroDialogSettings
                            {
                                AffirmativeButtonText = Language.GetCommonItem("accept"),
                                NegativeButtonText = Language.GetCommonItem("cancel")
                            });
                        if (string.IsNullOrWhiteSpace(answer))
                            return;
                        AddNewConfiguration(answer, string.Empty);
                    }
                }
                else
                {
                    // An empty name makes AddNewConfiguration pick the next free numbered default
                    // name.
                    AddNewConfiguration(string.Empty, string.Empty);
                }
            }));

        /// <summary>
        /// Отображает окно с вводом имени конфигурации для переименования
        /// </summary>
        public ICommand RenameConfigurationCommand =>
            new RelayCommand(() => SafeExecute.ExecuteAsync(async () =>
            {
                // The dialog and the input box are prefilled with the selected configuration's
                // name and description.
                if (ConfigurationsWithDescription)
                {
                    CustomDialog customDialog = new()
                    {
                        Title = Language.GetCommonItem("configurationEnterNewName")
                    };
                    var context = new Contexts.Internal.ConfigurationNameAndDescriptionContext(
                        context => SafeExecute.Execute(() =>
                        {
                            // As with adding, the dialog is hidden first and a blank name keeps
                            // the old name.
                            DialogManager.HideMetroDialogAsync(ParentWindow, customDialog);
                            if (string.IsNullOrWhiteSpace(context.Name))
                                return;
                            RenameConfiguration(context.Name, context.Description);
                        }),
                        () => DialogManager.HideMetroDialogAsync(ParentWindow, customDialog),
                        Configuration.Name,
                        Configuration.Description);
                    customDialog.Content = new ConfigurationNameAndDescriptionControl { DataContext = context };
                    await DialogManager.ShowMetroDialogAsync(ParentWindow, customDialog);
                }
                else
                {
                    var answer = await DialogManager.ShowInputAsync(
                        ParentWindow,
                        Language.GetCommonItem("configurationEnterNewName"),
                        null,
                        new MetroDialogSettings
                        {
                            DefaultText = Configuration.Name,
                            AffirmativeButtonText = Language.GetCommonItem("accept"),
                            NegativeButtonText = Language.GetCommonItem("cancel")
                        });
                    if (string.IsNullOrWhiteSpace(answer))
                        return;
                    // Without descriptions, the description is overwritten with an empty string.
                    RenameConfiguration(answer, string.Empty);
                }
            }));

        /// <summary>
        /// Создает копию выбранной конфигурации и добавляет ее в конец коллекции
        /// </summary>
        public ICommand CloneConfigurationCommand =>
            new RelayCommand(() => SafeExecute.Execute(() => {
                // The suffix is stripped so the copy gets the first free suffix. With "A" and "A
                // (1)" in the list, cloning "A (1)" gives base "A"; "A" and "A (1)" are taken by
                // others, so the copy becomes "A (2)".
                var newConfiguration = Configuration.Clone();
                var baseName = GetBaseName(newConfiguration.Name);
                // The copy must be added and selected before renaming, because RenameConfiguration
                // edits the selected item and excludes only it from the duplicate check.
                Configurations.Add(newConfiguration);
                Configuration = newConfiguration;
                RenameConfiguration(baseName, newConfiguration.Description);
            }));
        
        /// <summary>
        /// Экспорт текущей конфигурации
        /// </summary>
        public ICommand ExportCurrentConfigurationCommand =>
            new RelayCommand(
                () => SafeExecute.Execute(() =>
                {
                    // Splitting on invalid file name characters and concatenating the pieces drops
                    // them, so a name "a/b" suggests "ab.xml".
                    SaveFileDialog sfd = new SaveFileDialog() {
                        Filter = "Xml|*.xml",
                        OverwritePrompt = true,
                        FileName = $"{string.Concat(Configuration.Name.Split(Path.GetInvalidFileNameChars()))}.xml"
                    };
                    if (sfd.ShowDialog() == true)
                    {
                        // Writes the selected configuration to the chosen path, then opens the
                        // file manager with that file selected.
                        new UserSettingsService(_connector.Name).SetToFile(sfd.FileName, Configuration);
                        FileSystemHelper.OpenExplorerAndSelectFile(sfd.FileName);
                    }
                }),
                _ => IsConfigurationSelected);
        
        /// <summary>
        /// Импорт конфигурации
        /// </summary>
        public ICommand ImportConfigurationCommand =>
            new RelayCommand(() => SafeExecute.ExecuteAsync(
                async () =>
                {
                    OpenFileDialog ofd = new OpenFileDialog {
                        Multiselect = false,
                        Filter = "Xml|*.xml"
                    };
                    if (ofd.ShowDialog() != true)
                        return;
                    try
                    {
                        // Reads a configuration stored under the configuration type's name; on
                        // failure a message is shown and nothing is added.
                        if (!new UserSettingsService(_connector.Name).TryGetFromFile(ofd.FileName,
                                typeof(TConfiguration).Name, out TConfiguration? configuration))
                        {
                            await DialogManager.ShowMessageAsync(ParentWindow,
                                Language.GetItem("ModPlusAPI", "msg8"), null);
                            return;
                        }
                        // Imported items follow the same path as clones: strip the suffix, add,
                        // select, then rename to a unique name.
                        var baseName = GetBaseName(configuration.Name);
                        Configurations.Add(configuration);
                        Configuration = configuration;
                        RenameConfiguration(baseName, configuration.Description);
                    }
                    catch (UserException userException)
                    {
                        // Only UserException is shown to the user here; other exceptions are left
                        // to SafeExecute.
                        await DialogManager.ShowMessageAsync(ParentWindow,
                            Language.GetCommonItem("error"),
                            userException.Message);
                    }
                }));

        /// <summary>
        /// Удалить выбранную конфигурацию
        /// </summary>
        public ICommand RemoveCurrentConfigurationCommand =>
            new RelayCommand(() => SafeExecute.Execute(
                () => {
                    // Index of the item just before the removed one. Removing index 3 gives 2, so
                    // the former predecessor is selected. Removing index 0 or 1 gives -1 or 0, and
                    // the first item is selected.
                    var currentConfigurationIndex = 
                        Configurations.IndexOf(Configuration) - 1;
                    Configurations.Remove(Configuration);
                    // When the last item is removed, Configuration is set to null.
                    if (Configurations.Any())
                    {
                        Configuration = currentConfigurationIndex <= 0 ? Configurations.First() : Configurations[currentConfigurationIndex];
                    }
                    else
                    {
                        Configuration = null;
                    }
                }));

        /// <summary>
        /// Сохраняет конфигурации в файл
        /// </summary>
        public void SaveConfigurations() => StorageFile.Save(Configurations.ToList(), "Configurations");

        /// <summary>
        /// Добавить новую конфигурацию в коллекцию и выбрать ее
        /// </summary>
        /// <param name="baseName">Название конфигурации</param>
        /// <param name="description">Описание конфигурации</param>
        public void AddNewConfiguration(string baseName, string description)
        {
            string name;

            // An empty name becomes the localized default word plus a number starting at 1. If "X
            // 1" and "X 2" exist, the result is "X 3".
            if (string.IsNullOrEmpty(baseName))
            {
                baseName = Language.GetCommonItem("configuration");
                name = $"{baseName} 1";
                int i = 2;
                while (Configurations.Any(c => c.Name == name))
                {
                    name = $"{baseName} {i}";
                    i++;
                }
            }
            else
            {
                // A given name is used as is if free; otherwise " (1)", " (2)" and so on are
                // appended until no other item has it.
                name = baseName;
                int i = 1;
                while (Configurations.Any(c => c.Name == name))
                {
                    name = $"{baseName} ({i})";
                    i++;
                }
            }

            // Built through the parameterless constructor required by the type constraint.
            var newConfiguration = new TConfiguration
            {
                Name = name,
                Description = description
            };
            Configurations.Add(newConfiguration);
            // Selection happens before sorting; SortInPlace only moves the same instances, so the
            // selection stays valid.
            Configuration = newConfiguration;
            SortInPlace(Configurations, _ordinalStringComparer);
        }

        /// <summary>
        /// Переименовать выбранную конфигурацию
        /// </summary>
        /// <param name="baseName">Название конфигурации</param>
        /// <param name="description">Описание конфигурации</param>
        public void RenameConfiguration(string baseName, string description)
        {
            // An empty name is applied without the duplicate check.
            var name = baseName;
            if (!string.IsNullOrEmpty(baseName))
            {
                int i = 1;
                // The selected item is excluded, so keeping its own name is not a collision;
                // "Plan" renamed to "Plan" while another "Plan" exists becomes "Plan (1)".
                while (Configurations.Where(c => c != Configuration).Any(c => c.Name == name))
                {
                    name = $"{baseName} ({i})";
                    i++;
                }
            }

            Configuration.Name = name;
            Configuration.Description = description;
            // The name changed, so the item may need a new position.
            SortInPlace(Configurations, _ordinalStringComparer);
        }

        private void LoadInternal() => SafeExecute.Execute(
            () => {
                // Clearing first makes a reload after a file switch replace the list rather than
                // append to it.
                Configurations.Clear();
                foreach (var configuration in StorageFile.Load<List<TConfiguration>>("Configurations")
                             .OrderBy(c => c.Name, new OrdinalStringComparer()))
                {
                    Configurations.Add(configuration);
                }

                SortInPlace(Configurations, _ordinalStringComparer);

                if (Configurations.Any())
                {
                    // Restores the selection saved by SaveInternal under the key "Configuration";
                    // a missing or unknown name falls back to the first item.
                    var savedConfigurationName = UserConfigFileUtils.GetValue("Configuration");
                    var configuration =
                        Configurations.FirstOrDefault(c => c.Name == savedConfigurationName);
                    if (configuration is null)
                    {
                        configuration = Configurations.First();
                    }

                    Configuration = configuration;
                }

                // OnLoaded runs after the list and selection are in place, so the subclass sees
                // the selected configuration.
                OnLoaded();
            },
            () => {
                // If loading fails, saving is turned off before the window closes, so the close
                // command does not overwrite the stored list with what failed to load.
                _canSave = false;
                ParentWindow.Close();
            },
            () => { });

        /// <summary>
        /// Never set back to true here, so once loading fails no later save writes anything for
        /// this instance.
        /// </summary>
        private bool _canSave = true;

        private void SaveInternal() => SafeExecute.Execute(
            () => {
                if (_canSave)
                {
                    // OnClosed runs before the selected name and the list are written, so changes
                    // it makes to the configurations are saved too.
                    OnClosed();
                    // This value is what LoadInternal reads to restore the selection.
                    if (Configuration is not null)
                        UserConfigFileUtils.SetValue(Configuration.Name, "Configuration");
                    SaveConfigurations();
                }
            });

        /// <summary>
        /// Действия, выполняемые при открытии окна
        /// </summary>
        public abstract void OnLoaded();

        /// <summary>
        /// Действия, выполняемые при закрытии окна
        /// </summary>
        public abstract void OnClosed();

        /// <summary>
        /// Strips one trailing " (digits)" suffix: "Plan (3)" becomes "Plan". "Plan(3)" has no
        /// whitespace before the bracket and is returned unchanged, as are null and whitespace-only
        /// names.
        /// </summary>
        private static string GetBaseName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return name;

            // Шаблон для поиска суффикса вида " (число)"
            var match = Regex.Match(name, @"^(.*)\s\((\d+)\)$");

            if (match.Success)
            {
                // Возвращаем только base name
                return match.Groups[1].Value;
            }

            return name;
        }
        
        /// <summary>
        /// Сортировка коллекции с использованием указанного компаратора
        /// </summary>
        private static void SortInPlace(
            ObservableCollection<TConfiguration> collection,
            IComparer<string> comparer)
        {
            if (collection is null) throw new ArgumentNullException(nameof(collection));
            if (comparer is null) throw new ArgumentNullException(nameof(comparer));

            // Computes the target order as a separate list by name; OrderBy is stable, so equal
            // names keep their relative order.
            var sorted = collection
                .OrderBy(c => c.Name, comparer)
                .ToList();

            // Each position is filled in turn by moving the wanted item there, so earlier
            // positions stay settled and bindings see moves, not a reset. [C, A, B]: i=0 moves A
            // from 1 to 0 giving [A, C, B]; i=1 moves B from 2 to 1 giving [A, B, C]; i=2 needs
            // nothing.
            for (var i = 0; i < sorted.Count; i++)
            {
                var item = sorted[i];
                var currentIndex = collection.IndexOf(item);
                if (currentIndex != i)
                {
                    collection.Move(currentIndex, i);
                }
            }
        }

        /// <summary>
        /// One comparer instance serves every SortInPlace call in this context.
        /// </summary>
        private readonly OrdinalStringComparer _ordinalStringComparer = new();

        /// <summary>
        /// Passes the configuration itself as sender, so subscribers know which object changed.
        /// </summary>
        private void ConfigurationOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            OnConfigurationPropertyChanged?.Invoke(sender, e);
        }
    }
#pragma warning restore CS0618 // Тип стал устаревшим
}
