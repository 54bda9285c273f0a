/*
 * Moves settings stored in the older Settings section of the plugin's settings file into the
 * current list of numbering configurations and into LocalSettings. In-view and in-schedule
 * configurations are converted through a shared copy of their common fields and added after any
 * configurations already saved. The old selected-index values become selections by configuration
 * name. The new data is written first; the old section is then overwritten with null, which the
 * early check in Convert treats as nothing to move.
 */
using System.Collections.Generic;
using System.Linq;
using ModPlusAPI.Services;
using mprNumbering.Enums;
using mprNumbering.Models;

namespace mprNumbering.Services
{
    /// <summary>
    /// Перенос настроек прежних версий (<see cref="Settings"/>: конфигурации нумерации в виде и в спецификации,
    /// выбранные конфигурации и пользовательский алфавит) в конфигурации <see cref="NumberingConfiguration"/> и
    /// <see cref="LocalSettings"/>. Прежние настройки после переноса удаляются из файла
    /// </summary>
    public static class LegacySettingsConverter
    {
        /// <summary>
        /// Перенести прежние настройки, если они есть в файле настроек плагина
        /// </summary>
        public static void Convert()
        {
            var settingsService = new UserSettingsService(ModPlusConnector.Instance.Name);
            // Nothing happens when the file has no legacy section or the section reads as null.
            if (!settingsService.TryGetFromFile<Settings>(settingsService.FileName, nameof(Settings), out var legacySettings) ||
                legacySettings == null)
                return;

            // Configurations already saved are kept, and converted ones are appended after them.
            var configurations = settingsService.Get<List<NumberingConfiguration>>(Context.NumberingContext.ConfigurationsKey) ?? new List<NumberingConfiguration>();
            var localSettings = settingsService.Get<LocalSettings>() ?? new LocalSettings();
            foreach (var inViewConfiguration in legacySettings.InViewConfigurations ?? Enumerable.Empty<InViewConfiguration>())
            {
                // In-view configurations carry three extra settings that the shared copy doesn't
                // take, so they are set here.
                var configuration = Convert(inViewConfiguration, NumberingMode.InView);
                configuration.LocationOrder = inViewConfiguration.LocationOrder;
                configuration.SelectionType = inViewConfiguration.SelectionType;
                configuration.ElementApplyFilter = inViewConfiguration.ElementApplyFilter;
                configurations.Add(configuration);
            }

            // Schedule configurations need only the fields of the shared copy.
            foreach (var inScheduleConfiguration in legacySettings.InScheduleConfigurations ?? Enumerable.Empty<InScheduleConfiguration>())
                configurations.Add(Convert(inScheduleConfiguration, NumberingMode.InSchedule));

            // An empty legacy alphabet leaves the current user alphabet as it is instead of
            // clearing it.
            if (!string.IsNullOrEmpty(legacySettings.UserAlphabet))
                localSettings.UserAlphabet = legacySettings.UserAlphabet;
            // The indexes point into the legacy lists, so the selected names are read from those
            // lists rather than from the merged list.
            SetSelected(localSettings, NumberingMode.InView, legacySettings.InViewConfigurations, legacySettings.SelectedInViewConfigurationIndex);
            SetSelected(localSettings, NumberingMode.InSchedule, legacySettings.InScheduleConfigurations, legacySettings.SelectedInScheduleConfigurationIndex);

            settingsService.Set(configurations, Context.NumberingContext.ConfigurationsKey);
            settingsService.Set(localSettings);
            // The legacy section is cleared only after both new sections are stored.
            settingsService.Set<Settings>(null, nameof(Settings));
        }

        /// <summary>
        /// Copies only the fields common to both legacy kinds; Mode records which kind of numbering
        /// the result belongs to.
        /// </summary>
        private static NumberingConfiguration Convert(BaseConfiguration legacy, NumberingMode mode)
        {
            return new NumberingConfiguration
            {
                Mode = mode,
                Name = legacy.Name,
                ParameterName = legacy.ParameterName,
                PrefixParameterName = legacy.PrefixParameterName,
                SuffixParameterName = legacy.SuffixParameterName,
                PrefixSuffixSource = legacy.PrefixSuffixSource,
                Prefix = legacy.Prefix,
                PrefixParameterDelimiter = legacy.PrefixParameterDelimiter,
                Suffix = legacy.Suffix,
                SuffixParameterDelimiter = legacy.SuffixParameterDelimiter,
                CurrentAlphabet = legacy.CurrentAlphabet,
                StartValue = legacy.StartValue,
                Step = legacy.Step,
                OrderDirection = legacy.OrderDirection,
                GroupByParameter = legacy.GroupByParameter,
                ParameterForGroupingName = legacy.ParameterForGroupingName,
                InGroupBehaviour = legacy.InGroupBehaviour
            };
        }

        private static void SetSelected<T>(LocalSettings localSettings, NumberingMode mode, IList<T> configurations, int index)
            where T : BaseConfiguration
        {
            // A null list or an index outside the list leaves the selection unchanged; the
            // selection is stored by configuration name, not by position.
            if (configurations != null && index >= 0 && index < configurations.Count)
                localSettings.SetSelectedConfiguration(mode, configurations[index].Name);
        }
    }
}
