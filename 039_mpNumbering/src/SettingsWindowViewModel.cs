using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Serialization;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
#if NANOCAD
using solnoriaNumbering.Helpers;
using solnoriaNumbering.Model;
using solnoriaNumbering.Validation;
#else
using mpNumbering.Helpers;
using mpNumbering.Model;
using mpNumbering.Validation;
#endif

#if NANOCAD
namespace solnoriaNumbering
#else
namespace mpNumbering
#endif
{
    /// <summary>
    /// Контекст данных для окна настроек
    /// </summary>
    public class SettingsWindowViewModel : ObservableObject
    {
        /// <summary>
        /// Shared instance created lazily on first read of Instance; the setter lets callers
        /// replace or reset it.
        /// </summary>
        private static SettingsWindowViewModel _instance;

        /// <summary>
        /// Lock shared with WPF through EnableCollectionSynchronization so that Configurations can
        /// be changed off the UI thread while bound controls read it.
        /// </summary>
        private readonly object _lockObject;

        private UserConfiguration _currentConfiguration;
        private ObservableCollection<UserConfiguration> _configurations;

        private string _blockSearchString;
        private string _layerSearchString;
        private string _colorSearchString;
        private string _layoutSearchString;

        private bool _canSave;

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="SettingsWindowViewModel"/>
        /// </summary>
        public SettingsWindowViewModel()
        {
            _lockObject = new object();
            _configurations = new ObservableCollection<UserConfiguration>();
            _canSave = true;
            // Handlers are attached before anything is loaded, so every later switch of the
            // settings file first saves the current setups to the old file and then reloads from
            // the new one.
            StorageFile = new OrgSettingsService(ModPlusConnector.Instance);
            StorageFile.SelectedConfigFileChanging += (_, _) =>
            {
                // The save is skipped when no file has been selected yet, so there is no earlier
                // file to write into.
                if (StorageFile.SelectedConfigFile != null)
                    SaveUserConfigurations();
            };
            StorageFile.SelectedConfigFileChanged += (_, _) =>
            {
                LoadUserConfigurations();
            };

            // Licence flags are set once here and have no setters. A bought function leaves both
            // messages hidden and the days left at zero.
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, out int trialPeriodDaysLeft))
                {
                    TrialPeriodDaysLeft = trialPeriodDaysLeft;
                    IsVisibleTrialVersionMessage = true;
                }
                else
                {
                    IsVisibleTrialVersionMessage = false;
                    IsVisibleNoLicenseMessage = true;
                }
            }

            // Must run after _configurations is created. It binds to that instance only, so a
            // collection later assigned through the Configurations setter is not synchronised.
            BindingOperations.EnableCollectionSynchronization(Configurations, _lockObject);
        }

        /// <summary>
        /// Главное окно настроек
        /// </summary>
        public static SettingsWindow SettingsWindow { get; set; }

        /// <summary>
        /// Показывать сообщение, что данная версия пробная
        /// </summary>
        public bool IsVisibleTrialVersionMessage { get; }

        /// <summary>
        /// Показывать сообщение, что нет лицензии
        /// </summary>
        public bool IsVisibleNoLicenseMessage { get; }

        /// <summary>
        /// Оставшиеся дни для использования предложения
        /// </summary>
        public int TrialPeriodDaysLeft { get; }

        /// <summary>
        /// Строка для ввода текста в поле поиска в слоях
        /// <br/>
        /// Выводимые в данном контроле слои можно фильтровать по имени
        /// </summary>
        public string LayerSearchString
        {
            get => _layerSearchString;
            set
            {
                _layerSearchString = value;
                OnPropertyChanged();

                // A null value skips filtering. The empty string that CurrentConfiguration assigns
                // still runs it, which makes every item visible again.
                if (value != null && CurrentConfiguration != null)
                {
                    SetVisibilityForWindowData(CurrentConfiguration.LayerData, value);
                }
            }
        }

        /// <summary>
        /// Строка для ввода текста в поле поиска в цветах
        /// <br/>
        /// Выводимые в данном контроле цвета можно фильтровать по имени
        /// </summary>
        public string ColorSearchString
        {
            get => _colorSearchString;
            set
            {
                _colorSearchString = value;
                OnPropertyChanged();

                if (value != null && CurrentConfiguration != null)
                {
                    SetVisibilityForWindowData(CurrentConfiguration.ColorData, value);
                }
            }
        }

        /// <summary>
        /// Строка для ввода текста в поле поиска в макетах
        /// <br/>
        /// Выводимые в данном контроле макеты можно фильтровать по имени
        /// </summary>
        public string LayoutSearchString
        {
            get => _layoutSearchString;
            set
            {
                _layoutSearchString = value;
                OnPropertyChanged();

                if (value != null && CurrentConfiguration != null)
                {
                    SetVisibilityForWindowData(CurrentConfiguration.LayoutData, value);
                }
            }
        }

        /// <summary>
        /// Строка для ввода текста в поле поиска блоков
        /// <br/>
        /// Выводимые в данном контроле блоки и их атрибуты можно фильтровать по имени атрибута или блока
        /// </summary>
        public string BlockSearchString
        {
            get => _blockSearchString;
            set
            {
                _blockSearchString = value;
                OnPropertyChanged();

                if (value != null && CurrentConfiguration != null)
                {
                    // Blocks use their own filter because a block stays visible when either its
                    // name or one of its attribute names matches.
                    SetVisibilityForBlocks();
                }
            }
        }

        private void SetVisibilityForWindowData(IEnumerable<IWindowData> windowData, string stringForFilter)
        {
            foreach (var data in windowData)
            {
                // A blank filter shows everything. Otherwise the match is a case-insensitive
                // substring, so "lay" matches "Layer1".
                if (string.IsNullOrWhiteSpace(stringForFilter) ||
                    data.Name.IndexOf(stringForFilter, StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    data.IsVisible = true;
                }
                else
                    data.IsVisible = false;
            }
        }

        private void SetVisibilityForBlocks()
        {
            if (CurrentConfiguration == null)
                return;
            var blockDatas = CurrentConfiguration.BlockData;
            var stringForFilter = BlockSearchString;
            foreach (var blockData in blockDatas)
            {
                var atts = blockData.Attributes;
                var isVisibleBlock = false;
                // Each attribute is judged on its own name. One match is enough to keep the parent
                // block visible, even when the block name does not match.
                foreach (var attributeData in atts)
                {
                    if (string.IsNullOrWhiteSpace(stringForFilter) ||
                        attributeData.Name.IndexOf(BlockSearchString, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        blockData.IsVisible = true;
                        attributeData.IsVisible = true;
                        isVisibleBlock = true;
                    }
                    else
                        attributeData.IsVisible = false;
                }

                // A match on the block name shows the block and all of its attributes, and
                // overrides any attributes hidden just above. With no match on either name, the
                // block is hidden.
                if (string.IsNullOrWhiteSpace(stringForFilter) ||
                    blockData.Name.IndexOf(BlockSearchString, StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    blockData.IsVisible = true;
                    atts.ForEach(a => a.IsVisible = true);
                }
                else if (!isVisibleBlock)
                {
                    blockData.IsVisible = false;
                }
            }
        }

        public static SettingsWindowViewModel Instance
        {
            // This getter is not thread-safe. Two threads reading it at once could each create an
            // instance.
            get { return _instance ?? (_instance = new SettingsWindowViewModel()); }
            set { _instance = value; }
        }

        public ObservableCollection<UserConfiguration> Configurations
        {
            get => _configurations;
            set
            {
                _configurations = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CurrentConfiguration));
            }
        }

        [XmlIgnore]
        public UserConfiguration CurrentConfiguration
        {
            get => _currentConfiguration;
            set
            {
                _currentConfiguration = value;
                // Filter lists are filled before the search strings are reset below, so the reset
                // filters the new data rather than stale data.
                _currentConfiguration?.SetFilterData();
                OnPropertyChanged();

                // Clears every search box on each switch. Because the strings are empty rather
                // than null, all items of the new configuration become visible.
                LayerSearchString = string.Empty;
                ColorSearchString = string.Empty;
                LayoutSearchString = string.Empty;
                BlockSearchString = string.Empty;

                if (_currentConfiguration is not null)
                {
                    // Assigns StartValue to itself so that its setter logic runs again for the new
                    // configuration.
                    _currentConfiguration.StartValue = _currentConfiguration.StartValue;
                    // These notifications use UserConfiguration member names but are raised on the
                    // view model itself.
                    OnPropertyChanged(nameof(UserConfiguration.IteratedString));
                    OnPropertyChanged(nameof(UserConfiguration.StartValue));
                    OnPropertyChanged(nameof(UserConfiguration.IsNumberMode));
                    OnPropertyChanged(nameof(UserConfiguration.IsCustomAlphabetMode));

                    // Remembers the selected setup by name, so LoadUserConfigurations can select
                    // it again next time.
                    UserConfigFile.SetValue(ModPlusConnector.Instance.Name, "CurrentConfiguration", _currentConfiguration.ConfigurationName, true);
                }
            }
        }

        /// <summary>
        /// Файл для хранения промежуточных пользовательских данных
        /// </summary>
        /// <remarks>
        /// Перед сменой файла конфигурации текущие данные сохраняются в прежний файл,
        /// а после смены данные загружаются из нового файла
        /// </remarks>
        public OrgSettingsService StorageFile { get; }

        /// <summary>
        /// Нужно ли делать доступным комбобокс с пользовательскими конфигурациями
        /// </summary>
        public bool IsEnableUserConfigurationsComboBox => Configurations.Any();

        /// <summary>
        /// Добавить новую конфигурацию
        /// </summary>
        public ICommand AddConfigurationCommand => new AsyncCommand(AddConfiguration);

        /// <summary>
        /// Клонировать выбранную конфигурацию
        /// </summary>
        public ICommand CloneConfigurationCommand => new AsyncCommand(CloneConfiguration);

        /// <summary>
        /// Переименовать текущую конфигурацию
        /// </summary>
        public ICommand RenameConfigurationCommand => new AsyncCommand(RenameConfiguration);

        /// <summary>
        /// Удалить текущую конфигурацию
        /// </summary>
        public ICommand DeleteConfigurationCommand => new AsyncCommand(DeleteConfiguration);

        /// <summary>
        /// Экспортировать текущую конфигурацию
        /// </summary>
        public ICommand ExportConfigurationCommand => new AsyncCommand(ExportConfiguration);

        /// <summary>
        /// Импортировать конфигурацию из файла
        /// </summary>
        public ICommand ImportConfigurationCommand => new RelayCommand(ImportConfiguration);

        /// <summary>
        /// Выделить все видимые элементы
        /// </summary>
        public ICommand SelectAll => new RelayCommand<IEnumerable<IWindowData>>(data => SetIsCheckedToAllVisible(data, true));

        /// <summary>
        /// Снять выделение со всех видимых элементов
        /// </summary>
        public ICommand UnselectAll => new RelayCommand<IEnumerable<IWindowData>>(data => SetIsCheckedToAllVisible(data, false));

        /// <summary>
        /// Обратить выделение всех видимых элементов
        /// </summary>
        public ICommand ReverseSelection => new RelayCommand<IEnumerable<IWindowData>>(ReverseIsCheckedToAllVisible);

        #region Commands

        private async Task AddConfiguration()
        {
            // Lazy query evaluated inside the validator. It therefore sees the current names,
            // including any setup added later.
            var usedNames = Configurations.Select(c => c.ConfigurationName);

            var settings = new MetroDialogSettings
            {
                AffirmativeButtonText = Language.GetCommonItem("accept"),
                NegativeButtonText = Language.GetCommonItem("cancel"),
                DefaultText = GetStandartUniqueName()
            };

            var result = await DialogManager.ShowInputAsync(
                SettingsWindow,
                Language.GetItem("h22"),
                string.Empty,
                settings,
                new UserConfigurationValidation(usedNames));
            // A null or empty result, as on cancel, adds nothing.
            if (!string.IsNullOrEmpty(result))
            {
                var newConfiguration = new UserConfiguration
                {
                    ConfigurationName = result
                };
                Configurations.Add(newConfiguration);
                // Selection comes before saving so that the name remembered in the user file
                // matches what is stored.
                CurrentConfiguration = newConfiguration;
                SaveUserConfigurations();
                OnPropertyChanged(nameof(IsEnableUserConfigurationsComboBox));
            }
        }

        private async Task CloneConfiguration()
        {
            if (!await IsExistCurrentConfiguration())
                return;

            var cloneConfig = CurrentConfiguration.Clone();
            // The suffix is not checked for uniqueness, so cloning a setup twice gives two setups
            // with the same name.
            cloneConfig.ConfigurationName += " copy";

            Configurations.Add(cloneConfig);
            CurrentConfiguration = cloneConfig;

            SaveUserConfigurations();
        }

        private async Task RenameConfiguration()
        {
            if (!await IsExistCurrentConfiguration())
                return;

            // The setup's own name is excluded, so confirming the rename with the unchanged name
            // passes validation.
            var usedNames = Configurations
                .Where(c => c != CurrentConfiguration)
                .Select(c => c.ConfigurationName);

            var result = await DialogManager.ShowInputAsync(
                SettingsWindow,
                Language.GetItem("h22"),
                string.Empty,
                new MetroDialogSettings
                {
                    AffirmativeButtonText = Language.GetCommonItem("accept"),
                    NegativeButtonText = Language.GetCommonItem("cancel"),
                    DefaultText = CurrentConfiguration.ConfigurationName
                },
                new UserConfigurationValidation(usedNames));
            if (!string.IsNullOrEmpty(result))
            {
                CurrentConfiguration.ConfigurationName = result;
                // The current name is stored again because selection is remembered by name, and
                // the old name would no longer be found.
                UserConfigFile.SetValue(ModPlusConnector.Instance.Name, "CurrentConfiguration", _currentConfiguration.ConfigurationName, true);
                SaveUserConfigurations();
            }
        }

        private async Task ExportConfiguration()
        {
            if (!await IsExistCurrentConfiguration())
                return;
            ExportImportHelper.ExportConfigurationToXmlFile(CurrentConfiguration);
        }

        private void ImportConfiguration()
        {
            var importConfig = ExportImportHelper.ImportConfigurationFromXmlFile();
            if (importConfig == null)
                return;

            // Import runs no validation dialog, so a name clash is resolved by adding a numeric
            // suffix before the setup is added.
            EnsureUniqueName(importConfig);

            Configurations.Add(importConfig);
            CurrentConfiguration = importConfig;
            // This path does not call SaveUserConfigurations, so the imported setup is written
            // only by a later save.
            OnPropertyChanged(nameof(IsEnableUserConfigurationsComboBox));
        }

        /// <summary>
        /// Works on the object itself. For example, "Setup" with "Setup" and "Setup (1)" already
        /// taken becomes "Setup (2)".
        /// </summary>
        private void EnsureUniqueName(UserConfiguration configuration)
        {
            if (Configurations.Count == 0)
                return;
            
            var names = Configurations
                .Where(c => c != configuration)
                .Select(c => c.ConfigurationName)
                .ToList();

            if (!names.Any())
                return;
            var num = 1;
            var name = configuration.ConfigurationName;
            // Suffixes are always built from the original name, never stacked, so the result is "A
            // (2)" rather than "A (1) (2)".
            while (names.Contains(configuration.ConfigurationName))
            {
                var newName = $"{name} ({num})";
                configuration.ConfigurationName = newName;
                num++;
            }
        }

        private string GetStandartUniqueName()
        {
            var standartName = Language.GetCommonItem("configuration");
            
            var names = Configurations.Select(c => c.ConfigurationName).ToList();
            if (!names.Any())
                return standartName;

            return EnsureUniqueName(names, standartName);
        }

        /// <summary>
        /// Returns the first free name in the series base, "base (1)", "base (2)" and so on.
        /// </summary>
        private string EnsureUniqueName(List<string> names, string standartName)
        {
            var num = 1;
            var name = standartName;
            while (names.Contains(standartName))
            {
                var newName = $"{name} ({num})";
                standartName = newName;
                num++;
            }

            return standartName;
        }

        private async Task DeleteConfiguration()
        {
            if (!await IsExistCurrentConfiguration())
                return;

            var dialogResult = await DialogManager.ShowMessageAsync(
                              SettingsWindow,
                              Language.GetItem("msg12"),
                              string.Format(Language.GetItem("msg13"), CurrentConfiguration.ConfigurationName),
                              MessageDialogStyle.AffirmativeAndNegative,
                              new MetroDialogSettings
                              {
                                  AffirmativeButtonText = Language.GetCommonItem("yes"),
                                  NegativeButtonText = Language.GetCommonItem("no")
                              });
            if (dialogResult == MessageDialogResult.Affirmative)
            {
                // The index is taken before removal so a neighbour can be selected afterwards. It
                // is the next item, or the previous one when the last item was deleted.
                var index = Configurations.IndexOf(CurrentConfiguration);
                Configurations.Remove(CurrentConfiguration);
                SaveUserConfigurations();
                OnPropertyChanged(nameof(IsEnableUserConfigurationsComboBox));

                // After the last setup is deleted, CurrentConfiguration still refers to the
                // removed object.
                if (Configurations.Any())
                {
                    CurrentConfiguration = Configurations[index < Configurations.Count ? index : index - 1];
                }
            }
        }

        /// <summary>
        /// Shows a message and returns false when no setup is selected. Callers stop in that case.
        /// </summary>
        private async Task<bool> IsExistCurrentConfiguration()
        {
            if (CurrentConfiguration != null)
                return true;
            await DialogManager.ShowMessageAsync(
                SettingsWindow,
                Language.GetItem("msg14"),
                string.Empty,
                MessageDialogStyle.Affirmative);
            return false;
        }

        private void SetIsCheckedToAllVisible(IEnumerable<IWindowData> windowData, bool isChecked)
        {
            var data = new List<IWindowData>();
            // The check matches only a List<BlockData>. For blocks, only the attributes of visible
            // blocks are changed; the blocks' own IsChecked flags are not touched.
            if (windowData is List<BlockData> blockDatas)
            {
                foreach (var blockData in blockDatas)
                {
                    if (!blockData.IsVisible)
                        continue;
                    data.AddRange(blockData.Attributes);
                }
            }
            else
            {
                data.AddRange(windowData);
            }

            foreach (var item in data)
            {
                // Hidden items keep their state, so select, unselect and reverse act only on what
                // the current filter shows.
                if (!item.IsVisible)
                    continue;
               
                item.IsChecked = isChecked;
            }
        }

        private void ReverseIsCheckedToAllVisible(IEnumerable<IWindowData> windowData)
        {
            var data = new List<IWindowData>();
            if (windowData is List<BlockData> blockDatas)
            {
                foreach (var blockData in blockDatas)
                {
                    if (!blockData.IsVisible)
                        continue;
                    data.AddRange(blockData.Attributes);
                }
            }
            else
            {
                data.AddRange(windowData);
            }

            foreach (var item in data)
            {
                if (!item.IsVisible)
                    continue;
                
                item.IsChecked = !item.IsChecked;
            }
        }

        #endregion

        #region Load / Save parameters

        /// <summary>
        /// Загружает параметры
        /// </summary>
        public void LoadUserConfigurations() => 
            SafeExecute.Execute(
                () =>
                {
                    // The list is cleared first, so a failed load leaves no setups. The failure
                    // handler then blocks saving, so that empty list cannot overwrite the file.
                    Configurations.Clear();
                    var storageConfig = StorageFile.Load<List<UserConfiguration>>("Configurations");
                    var savedConfigName = UserConfigFile.GetValue(ModPlusConnector.Instance.Name, "CurrentConfiguration");

                    foreach (var configuration in storageConfig)
                    {
                        // Locks each add so that bound views reading under the same lock never see
                        // a half-updated list.
                        lock (_lockObject)
                        {
                            Configurations.Add(configuration);
                        }
                    }

                    OnPropertyChanged(nameof(IsEnableUserConfigurationsComboBox));
                    var savedConfig = Configurations.FirstOrDefault(c => c.ConfigurationName == savedConfigName);
                    // Falls back to the first setup when the remembered name is missing. With no
                    // setups, the selection is cleared.
                    CurrentConfiguration = savedConfig ?? Configurations.FirstOrDefault();
                },
                () =>
                {
                    // Once loading has failed, saving stays disabled for this view model's
                    // lifetime and the window is closed.
                    _canSave = false;
                    SettingsWindow?.Close();
                });

        /// <summary>
        /// Сохраняет параметры
        /// </summary>
        public void SaveUserConfigurations() => SafeExecute.Execute(() =>
        {
            // Writes only if loading succeeded and the selected settings file allows editing.
            // Otherwise the call does nothing.
            if (_canSave && StorageFile.IsEnabledEditConfigurations)
                StorageFile.Save(Configurations.ToList(), "Configurations");
        });

        /// <summary>
        /// Сохраняет настройки фильтрации для текущей конфигурации
        /// </summary>
        public void SaveCurrentFilters()
        {
            if (CurrentConfiguration == null)
                return;

            // Clones are stored so that later edits in the window do not change what FilterStorage
            // holds.
            FilterStorage.ColorData = CurrentConfiguration.ColorData.Select(cd => cd.Clone()).ToList();
            FilterStorage.LayerData = CurrentConfiguration.LayerData.Select(ld => ld.Clone()).ToList();
            FilterStorage.LayoutData = CurrentConfiguration.LayoutData.Select(ld => ld.Clone()).ToList();
            FilterStorage.BlockData = CurrentConfiguration.BlockData.Select(bd => bd.Clone()).ToList();
        }
        #endregion
    }
}
