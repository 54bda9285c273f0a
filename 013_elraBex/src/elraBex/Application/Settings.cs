using Reinforcement.Common.Enums;

namespace elraBex.Application
{
    /// <summary>
    /// Настройки плагина (сохранение значений параметров в настройках пользователя)
    /// </summary>
    public class Settings
    {
        private readonly ModPlusAPI.UserConfigFileUtils _userConfigFileUtils;
        private static Settings _instance;

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="Settings"/>
        /// </summary>
        public Settings()
        {
            // Values are read from and written to the user config file for this plugin on each
            // property access. Nothing is cached here.
            _userConfigFileUtils = new ModPlusAPI.UserConfigFileUtils(ModPlusConnector.Instance);
        }

        /// <summary>
        /// Статический экземпляр настроек
        /// </summary>
        public static Settings Instance => _instance ??= new Settings();

        /// <summary>
        /// Масштаб отображения анимации
        /// </summary>
        public int ScaleFactor
        {
            // Defaults to 10 when no value is stored. This value scales the zoom box in
            // ShowIntersections.
            get => _userConfigFileUtils.GetValue(10, nameof(ScaleFactor));
            set => _userConfigFileUtils.SetValue(value, nameof(ScaleFactor));
        }

        /// <summary>
        /// Не закрывать окно плагина (при нажатии "Создать")
        /// </summary>
        public bool NotCloseWindow
        {
            // Each bool option defaults to false until the user changes it.
            get => _userConfigFileUtils.GetValue(false, nameof(NotCloseWindow));
            set => _userConfigFileUtils.SetValue(value, nameof(NotCloseWindow));
        }

        /// <summary>
        /// Как удалить армирование при создании
        /// </summary>
        public RemoveReinforcementOption RemoveReinforcementOption
        {
            // By default, only existing reinforcement of the same kind is removed.
            get => _userConfigFileUtils.GetValue(RemoveReinforcementOption.RemoveSameType, nameof(RemoveReinforcementOption));
            set => _userConfigFileUtils.SetValue(value, nameof(RemoveReinforcementOption));
        }

        /// <summary>
        /// Создавать продольное армирование балок
        /// </summary>
        public bool CreateLongitudinalReinforcement
        {
            get => _userConfigFileUtils.GetValue(false, nameof(CreateLongitudinalReinforcement));
            set => _userConfigFileUtils.SetValue(value, nameof(CreateLongitudinalReinforcement));
        }

        /// <summary>
        /// Создавать поперечное армирование балок
        /// </summary>
        public bool CreateTransverseReinforcement
        {
            get => _userConfigFileUtils.GetValue(false, nameof(CreateTransverseReinforcement));
            set => _userConfigFileUtils.SetValue(value, nameof(CreateTransverseReinforcement));
        }

        /// <summary>
        /// Создавать армирование пересечений
        /// </summary>
        public bool CreateIntersectionsReinforcement
        {
            get => _userConfigFileUtils.GetValue(false, nameof(CreateIntersectionsReinforcement));
            set => _userConfigFileUtils.SetValue(value, nameof(CreateIntersectionsReinforcement));
        }

        /// <summary>
        /// Создавать армирование балок - группировать по уровням
        /// </summary>
        public bool BeamsGroupByLevel
        {
            get => _userConfigFileUtils.GetValue(false, nameof(BeamsGroupByLevel));
            set => _userConfigFileUtils.SetValue(value, nameof(BeamsGroupByLevel));
        }

        /// <summary>
        /// Создавать армирование балок - группировать по параметру
        /// </summary>
        public bool BeamsGroupByParameter
        {
            get => _userConfigFileUtils.GetValue(false, nameof(BeamsGroupByParameter));
            set => _userConfigFileUtils.SetValue(value, nameof(BeamsGroupByParameter));
        }

        /// <summary>
        /// Созвдавать армирование балок - параметр по которому будет происходить группировка
        /// </summary>
        public string BeamsGroupParameter
        {
            // This overload is called without a default value, so when nothing is stored the
            // result comes from the library and is not set here.
            get => _userConfigFileUtils.GetValue(nameof(BeamsGroupParameter));
            set => _userConfigFileUtils.SetValue(value, nameof(BeamsGroupParameter));
        }

        /// <summary>
        /// Создавать армирование пересечений - группировать по типу пересечения
        /// </summary>
        public bool IntersectionsGroupByIntersectionType
        {
            get => _userConfigFileUtils.GetValue(false, nameof(IntersectionsGroupByIntersectionType));
            set => _userConfigFileUtils.SetValue(value, nameof(IntersectionsGroupByIntersectionType));
        }

        /// <summary>
        /// Создавать армирование пересечений - группировать по уровням
        /// </summary>
        public bool IntersectionsGroupByLevels
        {
            get => _userConfigFileUtils.GetValue(false, nameof(IntersectionsGroupByLevels));
            set => _userConfigFileUtils.SetValue(value, nameof(IntersectionsGroupByLevels));
        }

        /// <summary>
        /// Создавать армирование пересечений - группировать по параметру балки
        /// </summary>
        public bool IntersectionsGroupByBeamParameter
        {
            get => _userConfigFileUtils.GetValue(false, nameof(IntersectionsGroupByBeamParameter));
            set => _userConfigFileUtils.SetValue(value, nameof(IntersectionsGroupByBeamParameter));
        }

        /// <summary>
        /// Создавать армирование пересечений - параметр по которому будет происходить группировка
        /// </summary>
        public string IntersectionsGroupParameter
        {
            // Same overload without a default value as for BeamsGroupParameter.
            get => _userConfigFileUtils.GetValue(nameof(IntersectionsGroupParameter));
            set => _userConfigFileUtils.SetValue(value, nameof(IntersectionsGroupParameter));
        }
    }
}
