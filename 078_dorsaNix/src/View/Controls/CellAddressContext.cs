namespace dorsaNix.View.Controls
{
    using System;
    using System.Windows.Input;
    using Contexts;
    using ModPlusAPI.Mvvm;
    using Models.SettingsParts;

    /// <summary>
    /// Контекст для ввода адреса ячейки механизма импорта типовых этажей и координат помещений
    /// </summary>
    internal class CellAddressContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CellAddressContext"/> class.
        /// </summary>
        /// <param name="acceptAction">Действие при нажатии кнопки "Применить"</param>
        /// <param name="cancelAction">Действие при нажатии кнопки "Закрыть"</param>
        /// <param name="mainContext">Главный контекст</param>
        public CellAddressContext(
            Action acceptAction,
            Action cancelAction,
            MainContext mainContext)
        {
            // These hold the same settings objects as the main configuration, so edits made
            // through this context change the stored settings directly.
            RoomMatrixImportSettings = mainContext.Configuration.Settings.RoomMatrixImportSettings;
            FlatTypesImportSettings = mainContext.Configuration.Settings.FlatTypesImportSettings;
            TypicalFloorImportSettings = mainContext.Configuration.Settings.TypicalFloorImportSettings;
            // Both actions are invoked unchecked, so a null action throws only when its command
            // executes, not here.
            AcceptCommand = new RelayCommand(acceptAction.Invoke);
            CancelCommand = new RelayCommand(cancelAction.Invoke);
        }

        /// <summary>
        /// Получает настройки RoomMatrixImportSettings
        /// </summary>
        public RoomMatrixImportSettings RoomMatrixImportSettings { get; }

        /// <summary>
        /// Получает настройки FlatTypesImportSettings
        /// </summary>
        public FlatTypesImportSettings FlatTypesImportSettings { get; }

        /// <summary>
        /// Получает настройки TypicalFloorImportSettings
        /// </summary>
        public TypicalFloorImportSettings TypicalFloorImportSettings { get; }

        /// <summary>
        /// Получает команду применения
        /// </summary>
        public ICommand AcceptCommand { get; }

        /// <summary>
        /// Получает команду закрытия
        /// </summary>
        public ICommand CancelCommand { get; }
    }
}
