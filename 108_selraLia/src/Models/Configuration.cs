namespace selraLia.Models
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Models;

    /// <summary>
    /// Конфигурация: список правил
    /// </summary>
    public class Configuration : BaseConfiguration, ICloneable<Configuration>
    {
        /// <summary>
        /// Правила
        /// </summary>
        public ObservableCollection<SettingModel> Settings { get; set; } = new ObservableCollection<SettingModel>();

        /// <inheritdoc />
        public Configuration Clone()
        {
            return new Configuration
            {
                Name = Name,
                Description = Description,
                Settings = new ObservableCollection<SettingModel>(Settings.Select(s => new SettingModel
                {
                    SelectedLevelName = s.SelectedLevelName,
                    SelectedLevelType = s.SelectedLevelType,
                    SelectedTopLevelName = s.SelectedTopLevelName,
                    SelectedTopLevelType = s.SelectedTopLevelType,
                    Filter = s.Filter.Clone()
                }))
            };
        }
    }
}
