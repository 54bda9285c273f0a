using pelleLia.Enums;
using Reinforcement.Common.Enums;

namespace pelleLia.Application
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
        /// Создавать фоновое армирование плит
        /// </summary>
        public bool CreateBackgroundReinforcement
        {
            get => _userConfigFileUtils.GetValue(false, nameof(CreateBackgroundReinforcement));
            set => _userConfigFileUtils.SetValue(value, nameof(CreateBackgroundReinforcement));
        }

        /// <summary>
        /// Создавать дополнительное армирование (стержни у краев сеток)
        /// </summary>
        public bool CreateAdditionalReinforcement
        {
            get => _userConfigFileUtils.GetValue(false, nameof(CreateAdditionalReinforcement));
            set => _userConfigFileUtils.SetValue(value, nameof(CreateAdditionalReinforcement));
        }

        /// <summary>
        /// Создавать П-образные стержни на торцах плит
        /// </summary>
        public bool CreateEndsReinforcement
        {
            get => _userConfigFileUtils.GetValue(false, nameof(CreateEndsReinforcement));
            set => _userConfigFileUtils.SetValue(value, nameof(CreateEndsReinforcement));
        }

        /// <summary>
        /// Создавать армирование (обрамление) отверстий
        /// </summary>
        public bool CreateFramingHoles
        {
            get => _userConfigFileUtils.GetValue(false, nameof(CreateFramingHoles));
            set => _userConfigFileUtils.SetValue(value, nameof(CreateFramingHoles));
        }

        /// <summary>
        /// Снимать отметку с отверстий по размеру
        /// </summary>
        public bool UncheckHolesBySize
        {
            get => _userConfigFileUtils.GetValue(false, nameof(UncheckHolesBySize));
            set => _userConfigFileUtils.SetValue(value, nameof(UncheckHolesBySize));
        }

        /// <summary>
        /// Минимальный размер стороны отверстия, мм (отверстия меньше снимаются с отметки)
        /// </summary>
        public int UncheckHolesSideSize
        {
            get => _userConfigFileUtils.GetValue(300, nameof(UncheckHolesSideSize));
            set => _userConfigFileUtils.SetValue(value, nameof(UncheckHolesSideSize));
        }

        /// <summary>
        /// Условие снятия отметки с отверстий по размеру
        /// </summary>
        public UncheckHolesCondition UncheckHolesCondition
        {
            get => _userConfigFileUtils.GetValue(UncheckHolesCondition.AnySide, nameof(UncheckHolesCondition));
            set => _userConfigFileUtils.SetValue(value, nameof(UncheckHolesCondition));
        }
    }
}
