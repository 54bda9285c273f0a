/*
 * Holds the state of the main window: a name-sorted list of configurations made of ordered
 * conditions, plus the document's floor, ceiling and wall type names and parameter lists that
 * those configurations are matched against. LoadAll fills the type and parameter lists from
 * DataCache first. It then reads the configurations from StorageFile and relinks each stored type
 * name either to a document entry or to a not-found placeholder, and SaveAll writes them back.
 * Commands edit configurations and conditions. The execute commands collect rooms by a
 * SelectionMethod and pass them, with CurrentConfiguration, to FinishingService or
 * DataTransferService. Loading runs when the window loads, after the storage file switches and
 * when a view of another document is activated, with a save before the file switch when a file was
 * selected and before each document change.
 */
namespace renreRa.ViewModels {
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using Models;
    using Services;
    using RenbeRia.Models;
    using RenbeRia;
    using ModPlusStyle.Controls;
    using ModPlusStyle.Controls.Dialogs;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using System.Xml.Serialization;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.IO;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Services;
    using ModPlusAPI.Windows;
    using Views;
    using Autodesk.Revit.DB;
    using Enums;
    using Factories;
    using Helpers;
    using SelectionFilters;

    /// <inheritdoc />
    public class MainViewModel : ObservableObject {
        /// <summary>
        /// Backing field for CurrentConfiguration; only the property setter should assign it,
        /// because the setter also moves the change handlers from the old item to the new one.
        /// </summary>
        private ConfigurationItem _currentConfiguration;
        /// <summary>
        /// Per-user settings store that keeps the name of the current configuration under the key
        /// CurrentConfiguration, so LoadAll can select it again.
        /// </summary>
        private readonly UserConfigFileUtils _userConfigFileUtils;
        /// <summary>
        /// Window received by OnLoadedCommand; pick and execute commands hide it and show it again
        /// afterwards, so it must be set before any of them runs.
        /// </summary>
        private MainWindow _mainWindow;
        private bool _isFamilyDocument;
        /// <summary>
        /// Source of document type names and parameter lists used by LoadAll, by new conditions and
        /// by configuration initialization.
        /// </summary>
        private readonly DataCache _dataCache;
        private ObservableCollection<TypeNameItem> _floorTypeNames;
        private readonly UIApplication _uiApplication;
        /// <summary>
        /// Rooms selected in the document when the view model was built; they are read once and
        /// reused unchanged by the PreSelectionRooms selection method.
        /// </summary>
        private readonly IList<RoomWrapper> _preSelectedRooms;
        /// <summary>
        /// Hash code of the last seen document; UiApplicationOnViewActivated compares it with the
        /// activated document's hash to tell a change of document from a change of view within the
        /// same one.
        /// </summary>
        private int _docHash;
        private ObservableCollection<TypeNameItem> _ceilingTypeNames;
        private ObservableCollection<ConfigurationItem> _configurations;
        /// <summary>
        /// Cleared only in the second delegate that LoadAll passes to SafeExecute.Execute, which
        /// also closes the window; while false, SaveAll writes nothing.
        /// </summary>
        private bool _canSave = true;
        private bool _isEnabledExecute = true;
        /// <summary>
        /// Condition chosen when the remove popup was toggled; RemoveConditionCommand removes this
        /// one and resets the field to null.
        /// </summary>
        private ConditionItem _conditionToRemove;
        private ObservableCollection<TypeNameItem> _wallTypeNames;
        private bool _isOpenRemoveConditionPopup;

        /// <summary>Initializes a new instance of the <see cref="MainViewModel"/> class.</summary>
        public MainViewModel() {
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
            _uiApplication = RenbeRia.ModPlus.UiApplication;
            // Subscribed here and unsubscribed in OnClosingCommand; the handler saves and reloads
            // everything when a view of a different document becomes active.
            _uiApplication.ViewActivated += UiApplicationOnViewActivated;
            _dataCache = new DataCache();
            // Both the pre-selected rooms and the document hash are taken from the active document
            // at construction time.
            _preSelectedRooms = RevitDataFactory.GetPreSelectedRoomWrappers(_uiApplication.ActiveUIDocument.Document);
            _docHash = _uiApplication.ActiveUIDocument.Document.GetHashCode();
            Configurations = new ObservableCollection<ConfigurationItem>();
            StorageFile = new OrgSettingsService(ModPlusConnector.Instance);
            // Before the storage file switches, configurations are saved to the old file, but only
            // when one was selected; after the switch everything is reloaded from the new file.
            StorageFile.SelectedConfigFileChanging += (_, _) => {
                if (StorageFile.SelectedConfigFile != null)
                    SaveAll();
            };

            StorageFile.SelectedConfigFileChanged += (_, _) => {
                LoadAll();
            };
            
            // The pre-selected rooms command is shown only when at least one room was
            // pre-selected, and its header appends the room count in parentheses, for example (3)
            // for three rooms.
            if (_preSelectedRooms != null && _preSelectedRooms.Any()) {
                IsVisibleCreateFloorsByPreSelectedRoomsCommand = true;
                CreateFloorsByPreSelectedRoomsCommandHeader = $"{Language.GetItem("t24")} ({_preSelectedRooms.Count})";
            }
            else {
                IsVisibleCreateFloorsByPreSelectedRoomsCommand = false;
                CreateFloorsByPreSelectedRoomsCommandHeader = string.Empty;
            }

            // License state: a bought function leaves both messages hidden and TrialPeriodDaysLeft
            // at 0; otherwise an active trial shows the trial message with the days left, and an
            // ended trial shows the no-license message.
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance)) {
                var daysLeft = 0;
                if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, ref daysLeft)) {
                    TrialPeriodDaysLeft = daysLeft;
                    IsVisibleTrialVersionMessage = true;
                }
                else {
                    IsVisibleTrialVersionMessage = false;
                    IsVisibleNoLicenseMessage = true;
                }
            }
        }

        /// <summary>
        /// Settings file that holds the configuration list under the key Configurations; its
        /// changing and changed events drive SaveAll and LoadAll.
        /// </summary>
        public OrgSettingsService StorageFile { get; }

        /// <summary>Отображать сообщение о пробной версии</summary>
        public bool IsVisibleTrialVersionMessage { get; }

        /// <summary>Отображать сообщение об отсутствии лицензии</summary>
        public bool IsVisibleNoLicenseMessage { get; }

        /// <summary>Количество дней, оставшихся до окончания пробного периода</summary>
        public int TrialPeriodDaysLeft { get; }

        /// <summary>Текущая конфигурация</summary>
        public ConfigurationItem CurrentConfiguration {
            get => _currentConfiguration;
            // Handlers move from the old configuration to the new one, so
            // ValidateCurrentConfiguration reruns whenever the current item's properties or its
            // condition list change; a null value disables execution at once.
            set {
                if (_currentConfiguration != null) {
                    _currentConfiguration.PropertyChanged -= CurrentConfigurationOnPropertyChanged;
                    _currentConfiguration.Conditions.CollectionChanged -= ConditionsOnCollectionChanged;
                }

                _currentConfiguration = value;
                
                if (_currentConfiguration != null) {
                    _currentConfiguration.PropertyChanged += CurrentConfigurationOnPropertyChanged;
                    _currentConfiguration.Conditions.CollectionChanged += ConditionsOnCollectionChanged;
                }
                else {
                    IsEnabledExecute = false;
                }
                
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsVisibleConfigurationContent));
                // The chosen name is written to user settings immediately, as an empty string when
                // nothing is selected, so LoadAll can restore the selection later.
                _userConfigFileUtils.SetValue(value?.Name ?? string.Empty, "CurrentConfiguration");

                ValidateCurrentConfiguration();
            }
        }

        /// <summary>Отображать ли содержимое конфигурации</summary>
        public bool IsVisibleConfigurationContent => CurrentConfiguration != null;

        /// <summary>Отображать ли создание потолков</summary>
        public bool IsVisibleCreationCeilings => false;

        /// <summary>Конфигурации</summary>
        public ObservableCollection<ConfigurationItem> Configurations {
            get => _configurations;
            // Equality here is by reference, so only assigning another collection raises the
            // change; the sorting code in this class therefore builds a new ordered collection and
            // assigns it.
            set {
                if (Equals(value, _configurations)) return;
                _configurations = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Имена типов полов документа</summary>
        public ObservableCollection<TypeNameItem> FloorTypeNames {
            // Rebuilt by each LoadAll; InitializeConfigurationItem appends placeholders marked
            // IsNotFound for stored floor types the document lacks, and these are shared by all
            // conditions.
            get => _floorTypeNames;
            set {
                if (Equals(value, _floorTypeNames)) return;
                _floorTypeNames = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Имена типов потолков документа</summary>
        public ObservableCollection<TypeNameItem> CeilingTypeNames {
            get => _ceilingTypeNames;
            set {
                if (Equals(value, _ceilingTypeNames)) return;
                _ceilingTypeNames = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Имена типов стен документа.
        /// Для элементов из связей ссылка на неё ищется по имени файла и имени типа, поэтому его тоже нужно добавлять в элемент
        /// </summary>
        public ObservableCollection<TypeNameItem> WallTypeNames {
            // Besides document wall types, this list also receives not-found placeholders for
            // stored baseboard types added by InitializeConfigurationItem.
            get => _wallTypeNames;
            set {
                if (Equals(value, _wallTypeNames)) return;
                _wallTypeNames = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Помещения</summary>
        [XmlIgnore]
        public List<CategoryParameterNamesItem> FromCategoryParameterNamesItems { get; private set; }

        /// <summary>Полы</summary>
        [XmlIgnore]
        public List<CategoryParameterNamesItem> ToCategoryFloorParameterNamesItems { get; private set; }

        /// <summary>Полы - текст или текст-число</summary>
        [XmlIgnore]
        public List<CategoryParameterNamesItem> ToCategoryFloorParameterAsStringNamesItems { get; private set; }

        /// <summary>Полы - текст или текст-число или число</summary>
        [XmlIgnore]
        public List<CategoryParameterNamesItem> ToCategoryFloorParameterAsStringOrNumberNamesItems { get; private set; }

        /// <summary>Потолки</summary>
        [XmlIgnore]
        public List<CategoryParameterNamesItem> ToCategoryCeilingParameterNamesItems { get; private set; }

        /// <summary>Потолки - текст или текст-число</summary>
        [XmlIgnore]
        public List<CategoryParameterNamesItem> ToCategoryCeilingParameterAsStringNamesItems { get; private set; }

        /// <summary>Потолки - текст или текст-число или число</summary>
        [XmlIgnore]
        public List<CategoryParameterNamesItem> ToCategoryCeilingParameterAsStringOrNumberNamesItems { get; private set; }

        /// <summary>Стены</summary>
        [XmlIgnore]
        public List<CategoryParameterNamesItem> ToCategoryWallParameterNamesItems { get; private set; }

        /// <summary>Стены - текст или текст-число</summary>
        [XmlIgnore]
        public List<CategoryParameterNamesItem> ToCategoryWallParameterAsStringNamesItems { get; private set; }

        /// <summary>Стены - текст или текст-число или число</summary>
        [XmlIgnore]
        public List<CategoryParameterNamesItem> ToCategoryWallParameterAsStringOrNumberNamesItems { get; private set; }

        /// <summary>Команды выполнения доступны</summary>
        public bool IsEnabledExecute {
            get => _isEnabledExecute;
            // Set by ValidateCurrentConfiguration and by the CurrentConfiguration setter; after
            // validation it is true only while a configuration with at least one condition is
            // current.
            set {
                if (_isEnabledExecute == value) return;
                _isEnabledExecute = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Документ является семейством</summary>
        public bool IsFamilyDocument {
            get => _isFamilyDocument;
            // Set by LoadAll; when true, LoadAll stops before reading type names, parameters and
            // configurations.
            set {
                if (value == _isFamilyDocument) return;
                _isFamilyDocument = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Имеются заранее выбранные помещения</summary>
        public bool IsVisibleCreateFloorsByPreSelectedRoomsCommand { get; }

        /// <summary>Заголовок для команды создания полов и потолков по выбраннным заранее помещениям</summary>
        public string CreateFloorsByPreSelectedRoomsCommandHeader { get; }

        /// <summary>Команда: При запуске окна</summary>
        public ICommand OnLoadedCommand {
            get {
                // Each get returns a new command. The window is stored before LoadAll runs,
                // because LoadAll's second delegate closes it through _mainWindow.
                return new RelayCommand<MainWindow>(
                    win => {
                        _mainWindow = win;
                        LoadAll();
                    });
            }
        }

        /// <summary>Команда: При закрытии окна</summary>
        public ICommand OnClosingCommand {
            get {
                // The cleanup and save are handed to RenbeRia.RenbeRiaEvent.Run; the ViewActivated
                // handler is removed first, so a later view change cannot reload this closing view
                // model.
                return new RelayCommand(
                    () => RenbeRia.RenbeRiaEvent.Run(()
                        => SafeExecute.Execute(() => {
                            RenbeRia.ModPlus.UiApplication.ViewActivated -= UiApplicationOnViewActivated;
                            // Before saving, invalid copy and value rules and unnamed type items
                            // are pruned from every condition of every configuration.
                            foreach (var condition1 in Configurations) {
                                foreach (var condition in condition1.Conditions) {
                                    // The loops run backwards so that RemoveAt does not shift
                                    // items still to be checked; with three rules where the last
                                    // two are invalid, index 2 and then index 1 are removed and
                                    // index 0 stays.
                                    for (var i = condition.FloorTypeParameterCopyRules.Count - 1; i >= 0; i--) {
                                        if (!condition.FloorTypeParameterCopyRules[i].Valid)
                                            condition.FloorTypeParameterCopyRules.RemoveAt(i);
                                    }

                                    // This loop stops at index 1, so the first floor type item is
                                    // kept even when its name is null; for items [null, A, null]
                                    // only index 2 is removed, leaving [null, A].
                                    for (var i = condition.FloorTypeItems.Count - 1; i > 0; i--) {
                                        if (condition.FloorTypeItems[i].FloorTypeName == null)
                                            condition.FloorTypeItems.RemoveAt(i);
                                    }

                                    for (var i = condition.CeilingTypeParameterCopyRules.Count - 1; i >= 0; i--) {
                                        if (!condition.CeilingTypeParameterCopyRules[i].Valid)
                                            condition.CeilingTypeParameterCopyRules.RemoveAt(i);
                                    }

                                    // Same bound as the floor loop: the first ceiling type item is
                                    // always kept.
                                    for (var i = condition.CeilingTypeItems.Count - 1; i > 0; i--) {
                                        if (condition.CeilingTypeItems[i].CeilingTypeName == null)
                                            condition.CeilingTypeItems.RemoveAt(i);
                                    }

                                    for (var i = condition.WallTypeParameterCopyRules.Count - 1; i >= 0; i--) {
                                        if (!condition.WallTypeParameterCopyRules[i].Valid)
                                            condition.WallTypeParameterCopyRules.RemoveAt(i);
                                    }

                                    // The four value rule lists are pruned in one pass with the
                                    // same Valid check.
                                    foreach (var parameterValueRules in new[] {
                                        condition.FloorTypeParameterValueRules,
                                        condition.CeilingTypeParameterValueRules,
                                        condition.WallTypeParameterValueRules,
                                        condition.BaseboardTypeParameterValueRules
                                    }) {
                                        for (var i = parameterValueRules.Count - 1; i >= 0; i--) {
                                            if (!parameterValueRules[i].Valid)
                                                parameterValueRules.RemoveAt(i);
                                        }
                                    }
                                }
                            }

                            // Runs after pruning, so only the kept rules and items are written.
                            SaveAll();
                        })));
            }
        }

        /// <summary>Команда: Добавить новую конфигурацию</summary>
        public ICommand AddConfigurationCommand {
            get {
                return new RelayCommand<ModPlusWindow>(
                    window => SafeExecute.ExecuteAsync(async () => {
                        // Запрашиваем и проверяем имя новой конфигурации
                        var configurationName = await DialogManager.ShowInputAsync(
                            window,
                            Language.GetCommonItem("configurationEnterName"),
                            string.Empty,
                            new MetroDialogSettings {
                                AffirmativeButtonText = Language.GetCommonItem("accept"),
                                NegativeButtonText = Language.GetCommonItem("cancel")
                            });
                        // An empty or cancelled input ends the command with nothing added.
                        if (string.IsNullOrEmpty(configurationName)) return;

                        // Создаём новую конфигурацию и добавляем её
                        var newConfiguration = new ConfigurationItem {
                            Name = configurationName
                        };
                        // Each data transfer group starts with one blank copy rule, the same
                        // minimum that InitializeConfigurationItem restores on load.
                        newConfiguration.FloorDataTransferParameterCopyRules.Add(new ParameterCopyRule());
                        newConfiguration.WallDataTransferParameterCopyRules.Add(new ParameterCopyRule());
                        newConfiguration.BaseboardDataTransferParameterCopyRules.Add(new ParameterCopyRule());
                        newConfiguration.CeilingDataTransferParameterCopyRules.Add(new ParameterCopyRule());
                        Configurations.Add(newConfiguration);
                        // The list is rebuilt in name order with OrdinalStringComparer and
                        // reassigned, which raises the Configurations change for bound views.
                        var newCollection = new ObservableCollection<ConfigurationItem>();
                        foreach (var configuration in Configurations.OrderBy(c => c.Name, new OrdinalStringComparer())) {
                            newCollection.Add(configuration);
                        }

                        Configurations = newCollection;
                        // Set after the reassignment, so the selected item belongs to the new
                        // collection; the setter also stores its name and validates it.
                        CurrentConfiguration = newConfiguration;
                    }));
            }
        }

        /// <summary>Команда: Клонировать текущую конфигурацию</summary>
        public ICommand CloneCurrentConfigurationCommand {
            get {
                // Enabled only while a configuration is current, which the Clone call relies on.
                return new RelayCommand(
                    () => SafeExecute.ExecuteAsync(
                        () => {
                            // Создаём новую конфигурацию и добавляем её
                            var newConfiguration = CurrentConfiguration.Clone();
                            // The clone gets the original name plus a suffix, so cloning Main
                            // gives Main copy.
                            newConfiguration.Name += " copy";
                            Configurations.Add(newConfiguration);
                            var newCollection = new ObservableCollection<ConfigurationItem>();
                            foreach (var configuration in Configurations.OrderBy(c => c.Name,
                                new OrdinalStringComparer())) {
                                newCollection.Add(configuration);
                            }

                            Configurations = newCollection;
                            CurrentConfiguration = newConfiguration;
                            return Task.CompletedTask;
                        }),
                    _ => CurrentConfiguration != null);
            }
        }
        
        /// <summary>Команда: удалить текущую конфигурацию</summary>
        public ICommand RemoveConfigurationCommand {
            get {
                return new RelayCommand(
                    () => SafeExecute.Execute(() => {
                        // The item that moves into the removed item's index becomes current, or
                        // the last item when the removed one was last: removing B from A, B, C
                        // selects C, removing C selects B, and removing the only item sets null.
                        var currentIndex = Configurations.IndexOf(CurrentConfiguration);
                        Configurations.Remove(CurrentConfiguration);
                        CurrentConfiguration = (currentIndex < Configurations.Count)
                            ? Configurations[currentIndex]
                            : Configurations.LastOrDefault();
                    }),
                    _ => CurrentConfiguration != null);
            }
        }

        /// <summary>Команда: Переименовать текущую конфигурацию</summary>
        public ICommand RenameConfigurationCommand {
            get {
                return new RelayCommand<ModPlusWindow>(
                    window => SafeExecute.ExecuteAsync(async () => {
                        // Запрашиваем и проверяем новое имя конфигурации
                        var configurationName = await DialogManager.ShowInputAsync(
                            window,
                            Language.GetCommonItem("configurationEnterNewName"),
                            string.Empty,
                            new MetroDialogSettings {
                                DefaultText = CurrentConfiguration.Name,
                                AffirmativeButtonText = Language.GetCommonItem("accept"),
                                NegativeButtonText = Language.GetCommonItem("cancel")
                            });
                        // Only a non-empty name renames; the list is then re-sorted so the item
                        // moves to its new place.
                        if (!string.IsNullOrEmpty(configurationName)) {
                            // Переименовываем конфигурацию
                            CurrentConfiguration.Name = configurationName;
                            var newCollection = new ObservableCollection<ConfigurationItem>();
                            foreach (var configuration in Configurations.OrderBy(c => c.Name, new OrdinalStringComparer())) {
                                newCollection.Add(configuration);
                            }

                            Configurations = newCollection;
                        }
                    }),
                    _ => CurrentConfiguration != null);
            }
        }

        /// <summary>Команда: экспорт текущей конфигурации</summary>
        public ICommand ExportCurrentConfigurationCommand {
            get {
                // Enabled only when the current configuration has at least one condition.
                return new RelayCommand(
                    () => SafeExecute.Execute(() => {
                        var sfd = new Microsoft.Win32.SaveFileDialog {
                            Filter = "Xml|*.xml",
                            OverwritePrompt = true,
                            FileName = $"{string.Concat(CurrentConfiguration.Name.Split(System.IO.Path.GetInvalidFileNameChars()))}.xml"
                        };
                        var dialogResult = sfd.ShowDialog();
                        // ShowDialog returns a nullable bool; only an explicit true writes the
                        // file and then calls FileSystemHelper.OpenExplorerAndSelectFile with its
                        // path.
                        if (dialogResult.HasValue && dialogResult.Value) {
                            new UserSettingsService(ModPlusConnector.Instance.Name).SetToFile(
                                sfd.FileName,
                                CurrentConfiguration);
                            FileSystemHelper.OpenExplorerAndSelectFile(sfd.FileName);
                        }
                    }),
                    _ => CurrentConfiguration != null && CurrentConfiguration.Conditions.Any());
            }
        }
        
        /// <summary>Команда: импорт конфигурации из файла</summary>
        public ICommand ImportConfigurationCommand {
            get {
                return new RelayCommand(
                    () => SafeExecute.Execute(() => {
                        var ofd = new Microsoft.Win32.OpenFileDialog {
                            Multiselect = false,
                            Filter = "Xml|*.xml"
                        };
                        var dialogResult = ofd.ShowDialog();
                        if (dialogResult.HasValue && dialogResult.Value) {
                            // The file is read as a ConfigurationItem stored under the element
                            // name ConfigurationItem.
                            var configurationItem = new UserSettingsService(ModPlusConnector.Instance.Name)
                                .GetFromFile<ConfigurationItem>(ofd.FileName, "ConfigurationItem");
                            var configurationName = configurationItem.Name;
                            // A number is appended until the name is unused: importing Base when
                            // Base and Base 1 already exist tries Base 1, then Base 2, and keeps
                            // Base 2.
                            var i = 1;
                            while (Configurations.Any(c => c.Name == configurationName)) {
                                configurationName = $"{configurationItem.Name} {i}";
                                i++;
                            }

                            configurationItem.Name = configurationName;
                            // InitializeConfigurationItem relinks the stored type names to this
                            // document and appends the item to Configurations, so the re-sort
                            // below includes it.
                            InitializeConfigurationItem(configurationItem);
                            var newCollection = new ObservableCollection<ConfigurationItem>();
                            foreach (var configuration in Configurations.OrderBy(c => c.Name,
                                new OrdinalStringComparer())) {
                                newCollection.Add(configuration);
                            }

                            Configurations = newCollection;

                            CurrentConfiguration = configurationItem;
                            ValidateCurrentConfiguration();
                        }
                    }));
            }
        }
        
        /// <summary>Окно вопроса об удалении условия открыто</summary>
        public bool IsOpenRemoveConditionPopup {
            get => _isOpenRemoveConditionPopup;
            set {
                if (_isOpenRemoveConditionPopup == value) return;
                _isOpenRemoveConditionPopup = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>Команда: переключить IsOpenRemoveConditionPopup</summary>
        public ICommand SwitchIsOpenRemoveConditionPopupCommand {
            get {
                // The condition is stored whether the popup opens or closes;
                // RemoveConditionCommand acts on whatever was stored last.
                return new RelayCommand<ConditionItem>(
                    condition => SafeExecute.Execute(() => {
                        _conditionToRemove = condition;
                        IsOpenRemoveConditionPopup = !IsOpenRemoveConditionPopup;
                    }));
            }
        }

        /// <summary>Команда: удалить условие</summary>
        public ICommand RemoveConditionCommand {
            get {
                return new RelayCommand(
                    () => SafeExecute.Execute(() => {
                        // The popup closes first, even when there is nothing to remove.
                        IsOpenRemoveConditionPopup = false;
                        if (_conditionToRemove == null) return;
                        // Removing raises CollectionChanged on the current conditions, so
                        // validation reruns and execution is disabled once the list is empty.
                        CurrentConfiguration.Conditions.Remove(_conditionToRemove);
                        _conditionToRemove = null;

                        // Move flags are recomputed because a different condition may now be first
                        // or last.
                        UpdateMoveButtons(CurrentConfiguration);
                    }));
            }
        }

        /// <summary>Команда: Отодвинуть условие выше</summary>
        public ICommand MoveUpCommand {
            get {
                return new RelayCommand<ConditionItem>(
                    condition => SafeExecute.Execute(() => {
                        var i = CurrentConfiguration.Conditions.IndexOf(condition);
                        // Index 0 has nothing above it, and a condition not in the list gives -1;
                        // both leave the order unchanged.
                        if (i <= 0) return;
                        CurrentConfiguration.Conditions.Move(i, i - 1);

                        UpdateMoveButtons(CurrentConfiguration);
                    }));
            }
        }

        /// <summary>Команда: Отодвинуть условие ниже</summary>
        public ICommand MoveDownCommand {
            get {
                return new RelayCommand<ConditionItem>(
                    condition => SafeExecute.Execute(() => {
                        var i = CurrentConfiguration.Conditions.IndexOf(condition);
                        // The last condition cannot move further down.
                        if (i >= CurrentConfiguration.Conditions.Count - 1) return;
                        CurrentConfiguration.Conditions.Move(i, i + 1);

                        UpdateMoveButtons(CurrentConfiguration);
                    }));
            }
        }

        /// <summary>Команда: Добавить новое условие</summary>
        public ICommand AddNewConditionCommand {
            get {
                return new RelayCommand(
                    () => SafeExecute.Execute(() => {
                        // A new condition starts with one empty floor type item, one empty ceiling
                        // type item and one wall base item, so each group shows a row.
                        var item = new ConditionItem();
                        item.FloorTypeItems.Add(new FloorTypeItem());
                        item.CeilingTypeItems.Add(new CeilingTypeItem());
                        // The base list is built from clones of the cache's wall and column type
                        // names, links included, rather than from the cached entries themselves.
                        var wallTypeBaseItem = new WallTypeBaseItem {
                            BaseWallTypeNames = new ObservableCollection<TypeNameItem>(_dataCache
                                .GetWallTypeAndColumnsNamesWithLinks(_uiApplication.ActiveUIDocument.Document)
                                .Select(x => x.Clone())),
                            LinkBaseTypeNameItem = Language.GetItem("t62")
                        };
                        // One finishing layer is added and offered the document's wall and stacked
                        // wall type names.
                        wallTypeBaseItem.AddLayer(_dataCache.GetWallAndStackedWallTypeNames(_uiApplication.ActiveUIDocument.Document));
                        item.WallTypeBaseItems.Add(wallTypeBaseItem);
                        // Adding to the current conditions triggers validation through
                        // ConditionsOnCollectionChanged.
                        CurrentConfiguration.Conditions.Add(item);

                        UpdateMoveButtons(CurrentConfiguration);
                    }));
            }
        }
        
        /// <summary>Команда: создать</summary>
        public ICommand CreateCommand {
            get {
                // Room gathering and creation are handed to RenbeRia.RenbeRiaEvent.Run; the
                // command is enabled only while CanExecuteCreateCommand holds.
                return new RelayCommand<SelectionMethod>(
                    selectionMethod => RenbeRia.RenbeRiaEvent.Run(
                        () => {
                            try {
                                // For PickRooms the window is already hidden here, and cancelling
                                // the pick throws OperationCanceledException, which the empty
                                // catch below ignores.
                                var rooms = GetRoomsByIndex(selectionMethod);

                                // With no rooms, a message is shown instead and the window is not
                                // hidden.
                                if (rooms.Any()) {
                                    _mainWindow.Hide();
                                    new FinishingService(rooms).Create(_dataCache, CurrentConfiguration);
                                }
                                else {
                                    MessageBox.Show(Language.GetItem("msg1"), MessageBoxIcon.Alert);
                                }
                            }
                            catch (Autodesk.Revit.Exceptions.OperationCanceledException) {
                            }
                            catch (Exception e) {
                                ExceptionBox.ShowInExceptionBox(e);
                            }
                            finally {
                                // Runs after success, cancel and error alike, so the window always
                                // comes back.
                                RenbeRia.ModPlus.ShowModeless(_mainWindow);
                            }
                        }),
                    _ => CanExecuteCreateCommand());
            }
        }
        
        /// <summary>Команда: Выбрать базовую стену/основу семейства</summary>
        public ICommand PickBaseCommand {
            get {
                // Both pick commands share PickBase and differ only in whether the pick targets
                // linked elements.
                return new RelayCommand<WallTypeBaseItem>(
                    wallTypeBaseItem => PickBase(wallTypeBaseItem, false));
            }
        }

        /// <summary>Команда: Выбрать стену/основу семейства в связи</summary>
        public ICommand PickBaseInLinkCommand {
            get {
                return new RelayCommand<WallTypeBaseItem>(
                    wallTypeBaseItem => PickBase(wallTypeBaseItem, true));
            }
        }

        /// <summary>Есть ли коллекция RevitLinkInstance</summary>
        /// <returns>True - есть, False - нет</returns>
        public bool HasLoadedLinks() {
            // A link instance counts only when GetLinkDocument returns a document, which the Revit
            // API does only for loaded links; with no instances the result is false.
            return RevitDataFactory
                .GetRevitLinkInstances(_uiApplication.ActiveUIDocument.Document)
                .Any(l => l.GetLinkDocument() != null);
        }
        
        
        /// <summary>Команда: Обновить параметры</summary>
        public ICommand UpdateParametersCommand {
            get {
                // Unlike the create command, this command has no can-execute check; the update
                // runs only when some condition shows a floor, ceiling, wall or baseboard group,
                // and otherwise rooms are gathered and the window is shown again with nothing
                // updated.
                return new RelayCommand<SelectionMethod>(
                    selectionMethod => RenbeRia.RenbeRiaEvent.Run(
                        () => {
                            try {
                                var rooms = GetRoomsByIndex(selectionMethod);
                                
                                if (CurrentConfiguration.Conditions.Any(c =>
                                    c.FloorGroupBoxVisible || c.CeilingGroupBoxVisible || c.WallGroupBoxVisible || c.BaseboardGroupBoxVisible)) {
                                    new FinishingService(rooms).UpdateParameters(CurrentConfiguration);
                                }
                            }
                            catch (Autodesk.Revit.Exceptions.OperationCanceledException) {
                            }
                            catch (Exception e) {
                                ExceptionBox.ShowInExceptionBox(e);
                            }
                            finally {
                                RenbeRia.ModPlus.ShowModeless(_mainWindow);
                            }
                        }));
            }
        }
        
        /// <summary>Команда: Передать данные помещений</summary>
        public ICommand DataTransferCommand {
            get {
                return new RelayCommand<SelectionMethod>(
                    selectionMethod => RenbeRia.RenbeRiaEvent.Run(
                        () => {
                            try {
                                // Data transfer works on the rooms themselves, so the Room of each
                                // wrapper is taken.
                                var rooms = GetRoomsByIndex(selectionMethod).Select(r => r.Room).ToList();

                                new DataTransferService().TransferData(
                                    CurrentConfiguration,
                                    rooms);
                            }
                            catch (Autodesk.Revit.Exceptions.OperationCanceledException) {
                            }
                            catch (Exception e) {
                                ExceptionBox.ShowInExceptionBox(e);
                            }
                            finally {
                                RenbeRia.ModPlus.ShowModeless(_mainWindow);
                            }
                        }),
                    _ => CanExecuteDataTransferCommand());
            }
        }
        
        /// <summary>Is valid copy rules for data transfer</summary>
        /// <returns>True if valid</returns>
        private bool CanExecuteDataTransferCommand() {
            // Every visible data transfer group needs at least one rule with both From and To
            // filled in; a visible floor group whose only rule has From set and To blank blocks
            // the command even when the wall group is complete.
            var currentConfiguration = CurrentConfiguration;
            if (currentConfiguration is null) return false;
            // With all four groups hidden there is nothing to transfer, so the command is
            // disabled.
            var allGroupBoxInvisible = !currentConfiguration.FloorDataTransferGroupBoxVisible
                && !currentConfiguration.WallDataTransferGroupBoxVisible
                && !currentConfiguration.BaseboardDataTransferGroupBoxVisible
                && !currentConfiguration.CeilingDataTransferGroupBoxVisible;
            if (allGroupBoxInvisible) return false;

            if (currentConfiguration.FloorDataTransferGroupBoxVisible && !HasValidRules(currentConfiguration.FloorDataTransferParameterCopyRules)) return false;
            if (currentConfiguration.WallDataTransferGroupBoxVisible && !HasValidRules(currentConfiguration.WallDataTransferParameterCopyRules)) return false;
            if (currentConfiguration.BaseboardDataTransferGroupBoxVisible && !HasValidRules(currentConfiguration.BaseboardDataTransferParameterCopyRules)) return false;
            if (currentConfiguration.CeilingDataTransferGroupBoxVisible && !HasValidRules(currentConfiguration.CeilingDataTransferParameterCopyRules)) return false;
            return true;
        }
        
        /// <summary>
        /// Creation needs a current configuration, at least one condition showing a floor, wall or
        /// baseboard group, and every condition valid; an empty condition list fails the first
        /// test. Ceiling group visibility is not part of this check.
        /// </summary>
        private bool CanExecuteCreateCommand() {
            var currentConfiguration = CurrentConfiguration;
            if (currentConfiguration is null) return false;
            var conditions = currentConfiguration.Conditions;
            return conditions.Any(c => c.FloorGroupBoxVisible || c.WallGroupBoxVisible || c.BaseboardGroupBoxVisible)
                   && conditions.All(c => c.IsValid);
        }
        
        private void PickBase(WallTypeBaseItem wallTypeBaseItem, bool isInLink) {
            try {
                _mainWindow.Hide();
                var doc = _uiApplication.ActiveUIDocument.Document;
                Reference reference;
                // Host picks use element references with WallsAndColumnsSelectionFilter; link
                // picks use linked-element references with a filter built for this document.
                if (!isInLink) {
                    reference = _uiApplication.ActiveUIDocument.Selection.PickObject(ObjectType.Element, new WallsAndColumnsSelectionFilter(), Language.GetItem("t48"));
                }
                else {
                    reference = _uiApplication.ActiveUIDocument.Selection.PickObject(ObjectType.LinkedElement, new LinkedWallsAndColumnsSelectionFilter(doc), Language.GetItem("t48"));
                }
                
                var pickedElement = RevitUtils.GetElement(doc, reference);
                // A wall that belongs to a stacked wall is replaced by its stacked wall owner, so
                // the owner's type is what gets matched.
                if (pickedElement is Wall wall && wall.StackedWallOwnerId != ElementId.InvalidElementId) {
                    pickedElement = wall.Document.GetElement(wall.StackedWallOwnerId);
                }
                
                // Family instances are matched by family name and walls by type name; any other
                // element gives an empty name, which matches only an entry whose display name is
                // empty.
                var pickedElementName = pickedElement switch {
                    FamilyInstance fi => fi.Symbol.Family.Name,
                    Wall w => w.WallType.Name,
                    _ => string.Empty
                };
                
                // Matching is by display name against this base item's own list; no match leaves
                // the selection unchanged.
                var typeNameItem = wallTypeBaseItem.BaseWallTypeNames.FirstOrDefault(wt => wt.DisplayName == pickedElementName);
                if (typeNameItem != null) {
                    var typeNameItemFromList =
                        wallTypeBaseItem.BaseWallTypeNames.FirstOrDefault(w => w.DisplayName == typeNameItem.DisplayName);
                    if (typeNameItemFromList == null) {
                        return;
                    }

                    typeNameItemFromList.IsSelected = true;

                    // The owning condition is found by searching the current configuration; if the
                    // base item belongs to no condition, no notification is sent.
                    var conditionItem = CurrentConfiguration.Conditions.FirstOrDefault(c => c.WallTypeBaseItems.Contains(wallTypeBaseItem));
                    if (conditionItem == null) {
                        return;
                    }

                    conditionItem.UpdatingWhenBaseWallTypeChanged();
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException) {
            }
            catch (Exception e) {
                ExceptionBox.ShowInExceptionBox(e);
            }
            finally {
                // The window is shown again whether the pick succeeded, was cancelled or failed.
                RenbeRia.ModPlus.ShowModeless(_mainWindow);
            }
        }
        
        /// <summary>
        /// Maps a SelectionMethod to a list of room wrappers; an unknown value throws
        /// ArgumentOutOfRangeException, which the execute commands catch and display.
        /// </summary>
        private List<RoomWrapper> GetRoomsByIndex(SelectionMethod selectionMethod) {
            switch (selectionMethod) {
                case SelectionMethod.AllRooms:
                    return RevitDataFactory
                        .GetAllRoomWrappers(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document)
                        .ToList();
                
                case SelectionMethod.AllRoomFromView:
                    return RevitDataFactory
                        .GetRoomWrappersOnView()
                        .ToList();
                
                case SelectionMethod.PickRooms:
                    // The window is hidden before the interactive pick and left hidden; the
                    // calling command shows it again in its finally block.
                    _mainWindow.Hide();
                    return RevitDataFactory
                        .PickRoomWrappers()
                        .ToList();
                
                case SelectionMethod.PreSelectionRooms: 
                    // Returns a copy of the rooms captured in the constructor, not a fresh
                    // selection.
                    return _preSelectedRooms.ToList();
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(selectionMethod), selectionMethod, null);
            }
        }
        
        /// <summary>
        /// Order matters: the type name collections must be rebuilt before the configurations,
        /// because InitializeConfigurationItem matches stored names against them and appends
        /// placeholders to them.
        /// </summary>
        private void LoadAll() {
            SafeExecute.Execute(() => {
                var document = _uiApplication.ActiveUIDocument.Document;
                // In a family document only the flag is set; type lists, parameter lists and
                // configurations keep their earlier contents.
                if (document.IsFamilyDocument) {
                    IsFamilyDocument = true;
                    return;
                }

                IsFamilyDocument = false;

                // Имена типов
                var floorTypeNames = new ObservableCollection<TypeNameItem>();
                foreach (var item in _dataCache.GetFloorTypeNames(document)) {
                    var newItem = item;
                    floorTypeNames.Add(newItem);
                }
                // Each type list is replaced by a fully built collection, so bound views get one
                // change notification instead of one per added item.
                FloorTypeNames = floorTypeNames;
        
                // Имена типов потолков
                var ceilingTypeNames = new ObservableCollection<TypeNameItem>();
                foreach (var item in _dataCache.GetCeilingTypeNames(document)) {
                    var newItem = item;
                    ceilingTypeNames.Add(newItem);
                }
                CeilingTypeNames = ceilingTypeNames;
                
                // Имена типов стен
                var wallTypeNames = new ObservableCollection<TypeNameItem>();
                foreach (var item in _dataCache.GetWallTypeNames(document)) {
                    var newItem = item;
                    wallTypeNames.Add(newItem);
                }
                WallTypeNames = wallTypeNames;

                // Доступные параметры
                FromCategoryParameterNamesItems = _dataCache.GetRoomParameterNamesItems(document).ToList();
                ToCategoryFloorParameterNamesItems = _dataCache.GetFloorParameterNamesItems(document).ToList();
                ToCategoryFloorParameterAsStringNamesItems =
                    _dataCache.GetFloorParameterAsStringNamesItems(document).ToList();
                ToCategoryFloorParameterAsStringOrNumberNamesItems =
                    WithoutElementIdParameters(ToCategoryFloorParameterNamesItems);
                ToCategoryCeilingParameterNamesItems = _dataCache.GetCeilingParameterNamesItems(document).ToList();
                ToCategoryCeilingParameterAsStringNamesItems = _dataCache.GetCeilingParameterAsStringNamesItems(document)
                    .ToList();
                ToCategoryCeilingParameterAsStringOrNumberNamesItems =
                    WithoutElementIdParameters(ToCategoryCeilingParameterNamesItems);
                ToCategoryWallParameterNamesItems = _dataCache.GetWallParameterNamesItems(document).ToList();
                ToCategoryWallParameterAsStringNamesItems = _dataCache.GetWallParameterAsStringNamesItems(document)
                    .ToList();
                ToCategoryWallParameterAsStringOrNumberNamesItems =
                    WithoutElementIdParameters(ToCategoryWallParameterNamesItems);

                // Настройки
                Configurations.Clear();
                foreach (var configurationItem in StorageFile.Load<List<ConfigurationItem>>("Configurations")) {
                    InitializeConfigurationItem(configurationItem);
                }
                
                var newCollection = new ObservableCollection<ConfigurationItem>();
                // Items arrive in stored order, so they are re-sorted by name into a new
                // collection.
                foreach (var configuration in Configurations.OrderBy(c => c.Name, new OrdinalStringComparer())) {
                    newCollection.Add(configuration);
                }

                Configurations = newCollection;
                var savedConfiguration = _userConfigFileUtils.GetValue("CurrentConfiguration");
                // The configuration named in user settings becomes current, or the first one when
                // that name is missing; with no configurations the value is null and execution is
                // disabled.
                CurrentConfiguration = Configurations.FirstOrDefault(c => c.Name == savedConfiguration) ?? Configurations.FirstOrDefault();
                ValidateCurrentConfiguration();
            },
            () => {
                // This second delegate clears _canSave, so later SaveAll calls write nothing, and
                // closes the window.
                _canSave = false;
                _mainWindow.Close();
            },
            () => {
            });
        }
        
        /// <summary>
        /// Builds a new item per category that keeps only instance parameters whose storage type is
        /// not ElementId, and passes an empty list as the third collection; a null storage type is
        /// compared as the enum's default value. For a category with Area, Comments and Level,
        /// where Level stores an ElementId, only Area and Comments remain.
        /// </summary>
        private static List<CategoryParameterNamesItem> WithoutElementIdParameters(
             IEnumerable<CategoryParameterNamesItem> items) {
             return items
                 .Select(
                     i => new CategoryParameterNamesItem(
                         i.Category,
                         i.InstanceParameters
                             .Where(p => p.StorageType.GetValueOrDefault() != StorageType.ElementId)
                             .ToList(),
                         new List<DisplayParameter>()))
                 .ToList();
         }
        
        /// <summary>
        /// Relinks one stored configuration to the active document and then appends it to
        /// Configurations; callers re-sort the collection afterwards.
        /// </summary>
        private void InitializeConfigurationItem(ConfigurationItem configurationItem) {
            var document = _uiApplication.ActiveUIDocument.Document;

            foreach (var conditionItem in configurationItem.Conditions) {
                // A stored baseboard type is replaced by its match in WallTypeNames, found by
                // FindMatch over display and family names; no match, or a match flagged
                // IsNotFound, yields a placeholder added to WallTypeNames and marks the baseboard
                // invalid.
                if (conditionItem.SelectedBaseboard.BaseboardTypeName != null) {
                    var availableBaseboardTypeName = conditionItem.SelectedBaseboard.BaseboardTypeName;
                    var wallTypeNameItem = availableBaseboardTypeName.FindMatch(WallTypeNames,
                        typeNameItem => typeNameItem.DisplayName,
                        typeNameItem => typeNameItem.FamilyName);
                    if (wallTypeNameItem is not null && !wallTypeNameItem.IsNotFound) {
                        conditionItem.SelectedBaseboard.BaseboardTypeName = wallTypeNameItem;
                    }
                    else {
                        wallTypeNameItem = new TypeNameItem {
                            DisplayName = availableBaseboardTypeName.DisplayName,
                            FamilyName = availableBaseboardTypeName.FamilyName,
                            IsNotFound = true
                        };
                        WallTypeNames.Add(wallTypeNameItem);
                        conditionItem.SelectedBaseboard.BaseboardTypeName = wallTypeNameItem;
                        conditionItem.SelectedBaseboard.IsValid = false;
                    }
                }

                // Если существующее в активном документе соответствующее имя найдено, то в конфигурацию записываем его
                // Если нет - то помечаем конфигурацию как не валидную
                foreach (var floorTypeItem in conditionItem.FloorTypeItems) {
                    // Floor type items without a name are left as they are.
                    if (floorTypeItem.FloorTypeName == null) {
                        continue;
                    }

                    var floorNameItem = floorTypeItem.FloorTypeName.FindMatch(
                        FloorTypeNames,
                        typeNameItem => typeNameItem.DisplayName,
                        typeNameItem => typeNameItem.FamilyName);
                    // A found name is swapped for the list's own entry, so the selection refers to
                    // an item in FloorTypeNames; otherwise a placeholder with the stored display
                    // and family name is created and the item is marked invalid.
                    if (floorNameItem != null && !floorNameItem.IsNotFound) {
                        floorTypeItem.FloorTypeName = floorNameItem;
                    }
                    else {
                        floorNameItem = new TypeNameItem {
                            DisplayName = floorTypeItem.FloorTypeName.DisplayName,
                            FamilyName = floorTypeItem.FloorTypeName.FamilyName,
                            IsNotFound = true
                        };
                        // The placeholder joins the shared list, so it is offered in every
                        // condition, not only in this one.
                        FloorTypeNames.Add(floorNameItem);
                        floorTypeItem.FloorTypeName = floorNameItem;
                        floorTypeItem.IsValid = false;
                    }
                }
                
                // Ceiling type items follow the same rule against CeilingTypeNames.
                foreach (var floorTypeItem in conditionItem.CeilingTypeItems) {
                    if (floorTypeItem.CeilingTypeName == null) {
                        continue;
                    }

                    var ceilingTypeItem = floorTypeItem.CeilingTypeName.FindMatch(
                        CeilingTypeNames,
                        typeNameItem => typeNameItem.DisplayName,
                        typeNameItem => typeNameItem.FamilyName);
                    if (ceilingTypeItem != null && !ceilingTypeItem.IsNotFound) {
                        floorTypeItem.CeilingTypeName = ceilingTypeItem;
                    }
                    else {
                        ceilingTypeItem = new TypeNameItem {
                            DisplayName = floorTypeItem.CeilingTypeName.DisplayName,
                            FamilyName = floorTypeItem.CeilingTypeName.FamilyName,
                            IsNotFound = true
                        };
                        CeilingTypeNames.Add(ceilingTypeItem);
                        floorTypeItem.CeilingTypeName = ceilingTypeItem;
                        floorTypeItem.IsValid = false;
                    }
                }

                foreach (var wallTypeBaseItem in conditionItem.WallTypeBaseItems) {
                    // A single BaseTypeNameItem with an empty selection list is converted:
                    // ForAllTypesWalls sets the mode to ForAllTypeBases outright; otherwise
                    // SelectBases is added to the existing mode flags and the item joins the
                    // selection. BaseTypeNameItem is then cleared, so the conversion runs at most
                    // once per item.
                    if (wallTypeBaseItem.BaseTypeNameItem != null && 
                        !wallTypeBaseItem.SelectedBaseTypeNameItems.Any()) {
                        if (wallTypeBaseItem.BaseTypeNameItem.ForAllTypesWalls) {
                            conditionItem.BaseSelectionMode = BaseSelectionMode.ForAllTypeBases;
                        } else {
                            conditionItem.BaseSelectionMode |= BaseSelectionMode.SelectBases;
                            wallTypeBaseItem.SelectedBaseTypeNameItems.Add(wallTypeBaseItem.BaseTypeNameItem);
                        }

                        wallTypeBaseItem.BaseTypeNameItem = null;
                    }

                    // Если существующее в активном документе соответствующее имя найдено, то в конфигурацию записываем его
                    // Если нет - то помечаем конфигурацию как не валидную
                    foreach (var wallLayer in wallTypeBaseItem.AllParts) {
                        // Each layer gets its own fresh list of wall and stacked wall type names,
                        // so a placeholder added below stays in that layer's list only.
                        wallLayer.FinishingWallTypeNames = new ObservableCollection<TypeNameItem>(_dataCache
                            .GetWallAndStackedWallTypeNames(document));
                        if (wallLayer.FinishingTypeNameItem == null) {
                            continue;
                        }

                        var wallTypeItem = wallLayer.FinishingTypeNameItem.FindMatch(
                            wallLayer.FinishingWallTypeNames,
                            typeNameItem => typeNameItem.DisplayName,
                            typeNameItem => typeNameItem.FamilyName);
                        // As with floors, a found name is replaced by the list's entry; otherwise
                        // a not-found placeholder is added to the layer's list and selected.
                        if (wallTypeItem != null && !wallTypeItem.IsNotFound) {
                            wallLayer.FinishingTypeNameItem = wallTypeItem;
                        }
                        else {
                            wallTypeItem = new TypeNameItem
                            {
                                DisplayName = wallLayer.FinishingTypeNameItem.DisplayName,
                                FamilyName = wallLayer.FinishingTypeNameItem.FamilyName,
                                IsNotFound = true
                            };
                            wallLayer.FinishingWallTypeNames.Add(wallTypeItem);
                            wallLayer.FinishingTypeNameItem = wallTypeItem;
                        }
                    }

                    // The base list is rebuilt from clones of the cached names after the layers
                    // are processed.
                    wallTypeBaseItem.BaseWallTypeNames =
                        new ObservableCollection<TypeNameItem>(_dataCache
                            .GetWallTypeAndColumnsNamesWithLinks(document)
                            .Select(x => x.Clone()));

                    // Selected names missing from the document are inserted at the top in
                    // selection order and marked selected and not found; with A and C missing and
                    // B present, A goes to index 0 and C to index 1.
                    var insertIndex = 0;
                    foreach (var selectedBaseTypeNameItem in wallTypeBaseItem.SelectedBaseTypeNameItems) {
                        var typeNameItem = wallTypeBaseItem.BaseWallTypeNames.FirstOrDefault(wt =>
                            wt.DisplayName == selectedBaseTypeNameItem.DisplayName);
                        if (typeNameItem == null) {
                            typeNameItem = new TypeNameItem() {
                                DisplayName = selectedBaseTypeNameItem.DisplayName,
                                IsNotFound = true,
                                IsSelected = true
                            };
                            wallTypeBaseItem.BaseWallTypeNames.Insert(insertIndex, typeNameItem);
                            // One missing base name is enough to mark the whole base item invalid.
                            wallTypeBaseItem.IsValidBaseWallType = false;
                            insertIndex++;
                        }
                    }

                    // Called after the list is complete, placeholders included.
                    wallTypeBaseItem.InitializeSelection();
                }

                // The condition's derived state is refreshed only after all of its items have been
                // relinked.
                conditionItem.UpdateAvailableBaseWallTypeNames();
                conditionItem.UpdateFloorTypeRemoveButtons();
                conditionItem.UpdateCeilingTypeRemoveButtons();
                conditionItem.UpdateWallTypeRemoveButtons();
                conditionItem.UpdateBottomOffsetFinishingWalls();
            }

            // Each data transfer group keeps at least one copy rule, a blank one when the stored
            // list is empty.
            if (!configurationItem.FloorDataTransferParameterCopyRules.Any()) {
                configurationItem.FloorDataTransferParameterCopyRules.Add(new ParameterCopyRule());
            }
            
            if (!configurationItem.WallDataTransferParameterCopyRules.Any()) {
                configurationItem.WallDataTransferParameterCopyRules.Add(new ParameterCopyRule());
            }
            
            if (!configurationItem.BaseboardDataTransferParameterCopyRules.Any()) {
                configurationItem.BaseboardDataTransferParameterCopyRules.Add(new ParameterCopyRule());
            }
            
            if (!configurationItem.CeilingDataTransferParameterCopyRules.Any()) {
                configurationItem.CeilingDataTransferParameterCopyRules.Add(new ParameterCopyRule());
            }
            
            configurationItem.UpdateCopyRulesRemoveButtons();

            // Move flags are set before the item joins Configurations; with three conditions, the
            // first cannot move up and the third cannot move down.
            UpdateMoveButtons(configurationItem);
            Configurations.Add(configurationItem);
        }

        /// <summary>
        /// Does nothing while _canSave is false; otherwise it saves the configurations, disposes
        /// StorageFile and records the current configuration's name in user settings.
        /// </summary>
        private void SaveAll() => SafeExecute.Execute(() => {
            if (!_canSave) return;
            SaveConfigurations();

            StorageFile.Dispose();

            // The name is recorded only when a configuration is current; otherwise the stored name
            // stays as it was.
            if (CurrentConfiguration is not null)
                _userConfigFileUtils.SetValue(CurrentConfiguration.Name, "CurrentConfiguration");
        });
        
        /// <summary>
        /// Exceptions from the storage write are shown here instead of propagating, so SaveAll
        /// still goes on to dispose the storage and record the current name.
        /// </summary>
        private void SaveConfigurations() {
            try {
                 StorageFile.Save(Configurations.ToList(), "Configurations");
             }
             catch (Exception e) {
                 ExceptionBox.ShowInExceptionBox(e);
             }
        }

        /// <summary>
        /// Any property change of the current configuration reruns validation; the
        /// CurrentConfiguration setter attaches and detaches this handler.
        /// </summary>
        private void CurrentConfigurationOnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            ValidateCurrentConfiguration();
        }

        private void ConditionsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            ValidateCurrentConfiguration();
        }

        /// <summary>
        /// Views of the same document leave the hash unchanged and are ignored; for a different
        /// document, the state is saved, reloaded from the new active document, and the previous
        /// configuration is selected again by name.
        /// </summary>
        private void UiApplicationOnViewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs e) {
            SafeExecute.Execute(() => {
                var newHash = e.Document.GetHashCode();
                if (_docHash == newHash) return;
                
                _docHash = newHash;

                // Captured before LoadAll because LoadAll reassigns CurrentConfiguration.
                var curConf = CurrentConfiguration;
                
                SaveAll();
                LoadAll();

                // The previous configuration is looked up by name in the reloaded list, falling
                // back to the first item, or to null when the list is empty.
                CurrentConfiguration = Configurations.FirstOrDefault(c => c.Name == curConf?.Name) ?? Configurations.FirstOrDefault();
            });
        }

        /// <summary>
        /// Execution is enabled only when a configuration is current and has at least one
        /// condition; rule validity is checked separately by the commands' can-execute tests.
        /// </summary>
        private void ValidateCurrentConfiguration() {
            if (CurrentConfiguration == null) {
                IsEnabledExecute = false;
                return;
            }

            if (!CurrentConfiguration.Conditions.Any()) {
                // Выполнять нельзя - так как не добавлено ни одного условия (требуется как минимум одно)
                IsEnabledExecute = false;
                return;
            }

            IsEnabledExecute = true;
        }

        /// <summary>
        /// With two conditions, the first gets CanMoveUp false and CanMoveDown true and the second
        /// the reverse; a single condition can move neither way.
        /// </summary>
        private void UpdateMoveButtons(ConfigurationItem configuration) {
            var count = configuration.Conditions.Count;
            // ReSharper disable once ForCanBeConvertedToForeach
            for (var i = 0; i < count; i++) {
                var c = configuration.Conditions[i];
                c.CanMoveUp = i > 0;
                c.CanMoveDown = i < count - 1;
            }
        }

        /// <summary>
        /// True when at least one rule has non-blank From and To; an empty list gives false.
        /// </summary>
        private static bool HasValidRules(IEnumerable<ParameterCopyRule> rules) =>
            rules.Any(rule => !string.IsNullOrWhiteSpace(rule.From) && !string.IsNullOrWhiteSpace(rule.To));
    }
}
