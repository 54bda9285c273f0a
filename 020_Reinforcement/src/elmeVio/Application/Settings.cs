using Reinforcement.Common.Enums;

namespace elmeVio.Application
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
            _userConfigFileUtils = new ModPlusAPI.UserConfigFileUtils(ModPlusConnector.Instance);
        }

        /// <summary>
        /// Статический экземпляр настроек
        /// </summary>
        public static Settings Instance => _instance ??= new Settings();

        /// <summary>
        /// Масштаб отображения выбранных колонн на виде
        /// </summary>
        public int ScaleFactor
        {
            get => _userConfigFileUtils.GetValue(10, nameof(ScaleFactor));
            set => _userConfigFileUtils.SetValue(value, nameof(ScaleFactor));
        }

        /// <summary>
        /// Не закрывать окно плагина (при нажатии "Создать")
        /// </summary>
        public bool NotCloseWindow
        {
            get => _userConfigFileUtils.GetValue(false, nameof(NotCloseWindow));
            set => _userConfigFileUtils.SetValue(value, nameof(NotCloseWindow));
        }

        /// <summary>
        /// Как удалить армирование при создании
        /// </summary>
        public RemoveReinforcementOption RemoveReinforcementOption
        {
            get => _userConfigFileUtils.GetValue(RemoveReinforcementOption.RemoveSameType, nameof(RemoveReinforcementOption));
            set => _userConfigFileUtils.SetValue(value, nameof(RemoveReinforcementOption));
        }

        /// <summary>
        /// Создавать продольное армирование колонн
        /// </summary>
        public bool CreateLongitudinalReinforcement
        {
            get => _userConfigFileUtils.GetValue(true, nameof(CreateLongitudinalReinforcement));
            set => _userConfigFileUtils.SetValue(value, nameof(CreateLongitudinalReinforcement));
        }

        /// <summary>
        /// Создавать поперечное армирование колонн
        /// </summary>
        public bool CreateTransverseReinforcement
        {
            get => _userConfigFileUtils.GetValue(true, nameof(CreateTransverseReinforcement));
            set => _userConfigFileUtils.SetValue(value, nameof(CreateTransverseReinforcement));
        }

        /// <summary>
        /// Создавать выпуски в стыке колонны с фундаментной плитой
        /// </summary>
        public bool CreatePlateJointsReinforcement
        {
            get => _userConfigFileUtils.GetValue(false, nameof(CreatePlateJointsReinforcement));
            set => _userConfigFileUtils.SetValue(value, nameof(CreatePlateJointsReinforcement));
        }
    }
}
