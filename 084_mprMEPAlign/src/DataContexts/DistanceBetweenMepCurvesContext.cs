namespace mprMEPAlign.DataContexts
{
    using System.Linq;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Services;
    using UserConfigs;

    /// <summary>
    /// Контекст окна расстояния между параллельными элементами
    /// </summary>
    public class DistanceBetweenMepCurvesContext : ObservableObject
    {
        /// <summary>
        /// Сколько последних расстояний предлагается
        /// </summary>
        private const int LastUsedDistancesCount = 5;

        private readonly UserSettingsService _userSettingsService = new UserSettingsService(ModPlusConnector.Instance.Name);

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="DistanceBetweenMepCurvesContext"/>: настройки
        /// прошлого запуска
        /// </summary>
        public DistanceBetweenMepCurvesContext()
        {
            UserConfig = _userSettingsService.Get<DistanceBetweenMepUserConfig>();
        }

        /// <summary>
        /// Настройки
        /// </summary>
        public DistanceBetweenMepUserConfig UserConfig { get; }

        /// <summary>
        /// Сохранить настройки; принятое расстояние становится первым из последних
        /// </summary>
        public void SaveSettings()
        {
            var distances = new[] { UserConfig.Distance }.Concat(UserConfig.LastUsedDistances)
                .Distinct().Take(LastUsedDistancesCount).ToList();
            UserConfig.LastUsedDistances.Clear();
            distances.ForEach(UserConfig.LastUsedDistances.Add);
            _userSettingsService.Set(UserConfig);
        }
    }
}
