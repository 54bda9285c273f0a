/*
 * Represents one named plugin configuration that holds the two settings contexts. Clone copies the
 * identity fields and calls Clone on each context, keeping null for an absent context.
 */
using ModPlusAPI.Abstractions;
using ModPlusAPI.Models;

namespace evtaFen.Model
{
    /// <summary>
    /// Конфигурация плагина
    /// </summary>
    public class Configuration : BaseConfiguration, ICloneable<Configuration>
    {
        /// <summary>
        /// Настойки
        /// </summary>
        public SettingsContext SettingsContext { get; set; }

        /// <summary>
        /// Настройки - объемы
        /// </summary>
        public VolumeSettingsContext VolumeSettingsContext { get; set; }

        public Configuration Clone()
        {
            return new Configuration
            {
                Id = Id,
                Name = Name,
                Description = Description,
                SettingsContext = SettingsContext?.Clone(),
                VolumeSettingsContext = VolumeSettingsContext?.Clone()
            };
        }
    }
}
