/*
 * Keeps a context's configuration list in user settings through a UserSettingsService built from
 * the connector's name. The constructor creates that service, and the two overrides give the base
 * context its load and save steps by reading and writing the whole list under one key.
 */
using System.Collections.Generic;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Models;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;

namespace ModPlusAPI.Contexts
{
    /// <summary>Контекст конфигураций без организации</summary>
    public abstract class ConfigurationsContextWithoutOrgSettings<TConfiguration> : ConfigurationsContextCore<TConfiguration>
        where TConfiguration : BaseConfiguration, ICloneable<TConfiguration>, new()
    {
        /// <summary>Инициализирует новый экземпляр класса <see cref="ConfigurationsContextWithoutOrgSettings{TConfiguration}"/></summary>
        protected ConfigurationsContextWithoutOrgSettings(
            IModPlusPluginGeneral connector, 
            ModPlusWindow parentWindow, 
            bool configurationsWithDescription = false,
            bool askNameOnConfigurationCreation = true)
            : base(connector, parentWindow, configurationsWithDescription, askNameOnConfigurationCreation)
        {
            // The service exists from construction onward, so LoadFromStorage and SaveToStorage
            // can use it whenever the base context calls them.
            StorageFile = new UserSettingsService(connector.Name);
        }

        /// <summary>Файл хранения данных</summary>
        public UserSettingsService StorageFile { get; }

        /// <summary>
        /// Load and save share ConfigurationsStorageKey, so the list that SaveToStorage writes is
        /// the one that LoadFromStorage reads back.
        /// </summary>
        private protected override IEnumerable<TConfiguration> LoadFromStorage() =>
            StorageFile.Get<List<TConfiguration>>(ConfigurationsStorageKey);

        private protected override void SaveToStorage(List<TConfiguration> configurations) =>
            StorageFile.Set(configurations, ConfigurationsStorageKey);
    }
}
