namespace ModPlusAPI.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Abstractions;
    using Models;
    using Mvvm;

    /// <summary>
    /// Источник настроек плагина с учетом файла настроек организации. Источники: файл настроек
    /// пользователя (<c>{имя плагина}.xml</c> в папке данных пользователя), файл конфигураций
    /// организации (настройка "ConfigurationFile" плагина в файле настроек организации) и файлы XML в
    /// папке конфигураций организации (настройка "ConfigurationsFolder")
    /// </summary>
    public class OrgSettingsService : ObservableObject, IDisposable
    {
        private const string SelectedConfigFileKey = "SelectedConfigFile";
        private readonly UserSettingsService _userSettingsService;
        private readonly UserConfigFileUtils _userConfigFileUtils;
        private OrgConfigFile _selectedConfigFile;

        /// <summary>
        /// Создает источник настроек плагина. Выбирается источник, сохраненный пользователем; если его
        /// больше нет - файл конфигураций организации, иначе файл настроек пользователя
        /// </summary>
        /// <param name="plugin">Плагин</param>
        public OrgSettingsService(IModPlusPluginGeneral plugin)
        {
            _userSettingsService = new UserSettingsService(plugin.Name);
            _userConfigFileUtils = new UserConfigFileUtils(plugin);
            ConfigFiles = GetConfigFiles(plugin.Name);
            var savedFileName = _userConfigFileUtils.GetValue(SelectedConfigFileKey);
            _selectedConfigFile = ConfigFiles.FirstOrDefault(f => PathEquals(f.FileName, savedFileName)) ??
                                  ConfigFiles.FirstOrDefault(f => !f.UserConfigurationFile) ??
                                  ConfigFiles.First();
        }

        /// <summary>
        /// Вызывается перед сменой источника
        /// </summary>
        public event EventHandler SelectedConfigFileChanging;

        /// <summary>
        /// Вызывается после смены источника
        /// </summary>
        public event EventHandler SelectedConfigFileChanged;

        /// <summary>
        /// Доступные источники настроек
        /// </summary>
        public List<OrgConfigFile> ConfigFiles { get; }

        /// <summary>
        /// Выбранный источник настроек. Выбор сохраняется в настройках пользователя
        /// </summary>
        public OrgConfigFile SelectedConfigFile
        {
            get => _selectedConfigFile;
            set
            {
                if (value == null || ReferenceEquals(value, _selectedConfigFile))
                    return;
                SelectedConfigFileChanging?.Invoke(this, EventArgs.Empty);
                _selectedConfigFile = value;
                _userConfigFileUtils.SetValue(value.FileName, SelectedConfigFileKey);
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsEnabledEditConfigurations));
                SelectedConfigFileChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Можно ли менять конфигурации выбранного источника: файл пользователя - всегда, файл
        /// организации - если он доступен для записи
        /// </summary>
        public bool IsEnabledEditConfigurations =>
            _selectedConfigFile.UserConfigurationFile ||
            (File.Exists(_selectedConfigFile.FileName) && !new FileInfo(_selectedConfigFile.FileName).IsReadOnly);

        /// <summary>
        /// Полный путь к файлу выбранного источника
        /// </summary>
        public string GetFileName() => _selectedConfigFile.FileName;

        /// <summary>
        /// Значение из выбранного источника. Если его нет - новый экземпляр типа
        /// </summary>
        /// <param name="key">Ключ значения</param>
        public T Load<T>(string key) => _userSettingsService.GetFromFile<T>(GetFileName(), key);

        /// <summary>
        /// Записать значение в выбранный источник, если его можно менять (или принудительно - например, в файл,
        /// которого еще нет)
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="key">Ключ значения</param>
        /// <param name="force">Записать, даже если источник нельзя менять</param>
        public void Save<T>(T value, string key, bool force = false)
        {
            if (force || IsEnabledEditConfigurations)
                _userSettingsService.SetToFile(GetFileName(), value, key);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            SelectedConfigFileChanging = null;
            SelectedConfigFileChanged = null;
        }

        private static List<OrgConfigFile> GetConfigFiles(string pluginName)
        {
            var result = new List<OrgConfigFile>
            {
                new OrgConfigFile(
                    Language.GetItem(Language.ApiNodeName, "UserConfigurationFile"),
                    new UserSettingsService(pluginName).FileName,
                    true)
            };

            var configurationFile = OrganizationConfigFile.GetValue(pluginName, "ConfigurationFile");
            if (!string.IsNullOrEmpty(configurationFile))
                result.Add(new OrgConfigFile(Path.GetFileNameWithoutExtension(configurationFile), configurationFile, false));

            var configurationsFolder = OrganizationConfigFile.GetValue(pluginName, "ConfigurationsFolder");
            if (!string.IsNullOrEmpty(configurationsFolder) && Directory.Exists(configurationsFolder))
            {
                result.AddRange(Directory.GetFiles(configurationsFolder, "*.xml")
                    .Where(f => result.All(r => !PathEquals(r.FileName, f)))
                    .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                    .Select(f => new OrgConfigFile(Path.GetFileNameWithoutExtension(f), f, false)));
            }

            return result;
        }

        private static bool PathEquals(string a, string b) =>
            !string.IsNullOrEmpty(a) && !string.IsNullOrEmpty(b) &&
            string.Equals(
                a.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                b.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase);
    }
}
