using System;
using System.Collections.Generic;
using System.Linq;
using mprDimByLine.Models;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;

namespace mprDimByLine.Contexts
{
    /// <summary>
    /// Настройки образмеривания по линии: конфигурации категорий (файл настроек плагина) и способ указания
    /// линии (файл настроек пользователя)
    /// </summary>
    public class SettingsContext : ObservableObject
    {
        private const string ConfigurationsKey = "Configurations";
        private const string ConfigurationKey = "Configuration";
        private readonly UserConfigFileUtils _userConfigFileUtils;
        private readonly UserSettingsService _userSettingsService;

        public SettingsContext()
        {
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
            _userSettingsService = new UserSettingsService(ModPlusConnector.Instance.Name);
            Configurations = _userSettingsService.Get<List<Configuration>>(ConfigurationsKey)
                             ?? new List<Configuration>();
            if (Configurations.Count == 0)
                Configurations.Add(CreateDefaultConfiguration());
            Configurations.ForEach(c => c.AddMissedHandlers());
            var savedId = _userConfigFileUtils.GetValue(Guid.Empty, ConfigurationKey);
            CurrentConfiguration = Configurations.FirstOrDefault(c => c.Id == savedId) ?? Configurations.First();
        }

        /// <summary>
        /// Конфигурации
        /// </summary>
        public List<Configuration> Configurations { get; }

        /// <summary>
        /// Текущая конфигурация
        /// </summary>
        public Configuration CurrentConfiguration { get; set; }

        /// <summary>
        /// Привязки при указании точек
        /// </summary>
        public bool ObjectSnap
        {
            get => _userConfigFileUtils.GetValue(true);
            set => _userConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Показывать линию от первой точки до курсора (на планах)
        /// </summary>
        public bool PreviewLine
        {
            get => _userConfigFileUtils.GetValue(true);
            set => _userConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Указывать точку, через которую пройдет размерная линия
        /// </summary>
        public bool PickPointForDimensionLine
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Проставлять размеры по линиям, пока пользователь не прервет указание
        /// </summary>
        public bool LoopWork
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Образмеривать и элементы связанных моделей
        /// </summary>
        public bool ProceedLinks
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Сохранить конфигурации (с переключателями их категорий) и выбор текущей
        /// </summary>
        public void SaveSettings()
        {
            _userSettingsService.Set(Configurations, ConfigurationsKey);
            _userConfigFileUtils.SetValue(CurrentConfiguration.Id, ConfigurationKey);
        }

        /// <summary>
        /// Конфигурация по умолчанию: все категории, по сторонам
        /// </summary>
        private static Configuration CreateDefaultConfiguration()
        {
            var configuration = new Configuration { Name = Language.GetPluginLocalName(ModPlusConnector.Instance) };
            configuration.AddMissedHandlers();
            foreach (var handler in configuration.CategoryHandlers)
            {
                handler.DimIt = true;
                handler.BySideFaces = true;
            }

            return configuration;
        }
    }
}
