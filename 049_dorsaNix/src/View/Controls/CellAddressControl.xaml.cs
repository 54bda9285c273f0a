using System;
using System.Windows.Input;
using dorsaNix.Contexts;
using dorsaNix.Models.SettingsParts;
using ModPlusAPI.Mvvm;

namespace dorsaNix.View.Controls
{
    /// <summary>
    /// Контекст настроек адресов ячеек для импорта
    /// </summary>
    internal class CellAddressContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CellAddressContext"/> class.
        /// </summary>
        /// <param name="acceptAction">Действие при принятии</param>
        /// <param name="cancelAction">Действие при отмене</param>
        /// <param name="mainContext">Главный контекст</param>
        public CellAddressContext(Action acceptAction, Action cancelAction, MainContext mainContext)
        {
            // All three settings objects are the same instances held by the main configuration, so
            // edits in this dialog change them directly.
            RoomMatrixImportSettings = mainContext.Configuration.Settings.RoomMatrixImportSettings;
            FlatTypesImportSettings = mainContext.Configuration.Settings.FlatTypesImportSettings;
            TypicalFloorImportSettings = mainContext.Configuration.Settings.TypicalFloorImportSettings;
            // The actions are wrapped as they were passed; a null action only fails when its
            // command runs.
            AcceptCommand = new RelayCommand(acceptAction.Invoke);
            // The cancel action is the only thing that undoes edits, because the settings above
            // are not copied.
            CancelCommand = new RelayCommand(cancelAction.Invoke);
        }

        /// <summary>
        /// Настройки импорта матрицы помещений
        /// </summary>
        public RoomMatrixImportSettings RoomMatrixImportSettings { get; }

        /// <summary>
        /// Настройки импорта типов квартир
        /// </summary>
        public FlatTypesImportSettings FlatTypesImportSettings { get; }

        /// <summary>
        /// Настройки импорта типового этажа
        /// </summary>
        public TypicalFloorImportSettings TypicalFloorImportSettings { get; }

        /// <summary>
        /// Принять
        /// </summary>
        public ICommand AcceptCommand { get; }

        /// <summary>
        /// Отмена
        /// </summary>
        public ICommand CancelCommand { get; }
    }
}
