namespace ModPlusAPI.Contexts
{
    using System.Collections.Generic;
    using Abstractions;
    using ModPlusStyle.Controls;
    using Models;
    using Services;
    using System.Xml;

    /// <summary>
    /// Контекст для работы с настройками плагина и его конфигурациями.
    /// <para>Использует файл настроек компании, если он подключён в Connector.</para>
    /// </summary>
    /// <typeparam name="TConfiguration">Тип конфигурации</typeparam>
    public abstract class ConfigurationsContext<TConfiguration> : ConfigurationsContextCore<TConfiguration>
        where TConfiguration : BaseConfiguration, ICloneable<TConfiguration>, new()
    {
        /// <summary>
        /// Инициализация нового экземпляра контекста.
        /// <para>Использует файл настроек компании, если он подключён в Connector.</para>
        /// </summary>
        /// <param name="connector">Подключаемый плагин</param>
        /// <param name="parentWindow">Родительское окно для диалогов</param>
        /// <param name="configurationsWithDescription">Конфигурации имеют описание</param>
        /// <param name="askNameOnConfigurationCreation">При создании новой конфигурации спрашивать имя?</param>
        /// <param name="forceWriteConfigurations">Записывать конфигурации, даже если источник нельзя менять</param>
        /// <remarks>
        /// После создания нового экземпляра необходимо вызвать методы:
        /// <list type="bullet">
        ///     <item><see cref="ConfigurationsContextCore{TConfiguration}.OnLoaded"/>;</item>
        ///     <item><see cref="ConfigurationsContextCore{TConfiguration}.OnClosed"/>;</item>
        ///     <item><see cref="ConfigurationsContextCore{TConfiguration}.Dispose"/>.</item>
        /// </list>
        /// </remarks>
        protected ConfigurationsContext(
            IModPlusPluginGeneral connector,
            ModPlusWindow parentWindow,
            bool configurationsWithDescription = false,
            bool askNameOnConfigurationCreation = true,
            bool forceWriteConfigurations = false)
            : base(connector, parentWindow, configurationsWithDescription, askNameOnConfigurationCreation)
        {
            _forceWriteConfigurations = forceWriteConfigurations;

            // This StorageFile hides the base one, so the storage overrides below read from and
            // write to the organisation settings service.
            StorageFile = new OrgSettingsService(connector);
            // Pending edits are saved to the file that is still selected before the switch; when
            // no file was selected there is nothing to save.
            StorageFile.SelectedConfigFileChanging += (_, _) =>
            {
                // Сохраняем изменения
                if (StorageFile.SelectedConfigFile is not null)
                    SaveBeforeSourceChange();
            };
            // Once the source changes, the list is reloaded from the newly selected file.
            StorageFile.SelectedConfigFileChanged += (_, _) => ReloadAfterSourceChange();
        }

        /// <summary>
        /// Записывать конфигурации, даже если источник нельзя менять (например, файл удален после переноса
        /// старых настроек)
        /// </summary>
        private readonly bool _forceWriteConfigurations;

        /// <summary>
        /// Файл с настройками
        /// </summary>
        public OrgSettingsService StorageFile { get; }

        private protected override IEnumerable<TConfiguration> LoadFromStorage()
            => StorageFile.Load<List<TConfiguration>>(ConfigurationsStorageKey);

        private protected override void SaveToStorage(List<TConfiguration> configurations)
            => StorageFile.Save(configurations, ConfigurationsStorageKey, _forceWriteConfigurations);

        private protected override string GetSavedConfigurationName()
        {
            // Если используется файл настроек пользователя - стандартное поведение.
            // Если же используется файл настроек компании, в котором есть несколько источников - 
            // выбирается значение по ключу с именем этого источника, если выбранный источник - 
            // не файл настроек пользователя и ключ с именем источника не пустой; 
            // иначе выбирается значение по ключу "Configuration".

            string selectedConfigurationKey = GetSelectedConfigurationKey();

            // Если ключ - стандартный
            if (selectedConfigurationKey == SelectedConfigurationKey) return UserConfigFileUtils.GetValue(SelectedConfigurationKey);

            string savedConfigurationName = UserConfigFileUtils.GetValue(selectedConfigurationKey);
            // If nothing has been stored for this source yet, the selection saved under the
            // standard key is used instead.
            return string.IsNullOrEmpty(savedConfigurationName)
                ? UserConfigFileUtils.GetValue(SelectedConfigurationKey)
                : savedConfigurationName;
        }

        /// <summary>
        /// The name is written under the key for the current source, so each organisation file
        /// remembers its own selection.
        /// </summary>
        private protected override void SetSavedConfigurationName(string name) => UserConfigFileUtils.SetValue(name, GetSelectedConfigurationKey());

        private protected override void ReleaseStorage() => StorageFile.Dispose();

        private string GetSelectedConfigurationKey()
        {
            var selectedConfigFile = StorageFile.SelectedConfigFile;
            // The source name may contain characters that are not valid in XML names;
            // EncodeLocalName escapes them so the result can be used as a settings key.
            return selectedConfigFile is not null && !selectedConfigFile.UserConfigurationFile
                ? XmlConvert.EncodeLocalName($"Configuration_{selectedConfigFile.Name}")
                : SelectedConfigurationKey;
        }
    }
}
