using ModPlusAPI.Abstractions;

namespace dorsaNix.Models.SettingsParts
{
    /// <summary>
    /// Описание колонок в Excel для импорта таблицы типовых этажей
    /// </summary>
    public class TypicalFloorImportSettings : BaseImportSettings, ICloneable<TypicalFloorImportSettings>
    {
        /// <summary>
        /// Column numbers are 1-based, with defaults 1 and 2. A stored 0 is read back as the
        /// default.
        /// </summary>
        private int _columnFloor = 1;
        private int _columnTypicalFloor = 2;

        /// <summary>
        /// Колонка в Excel с описанием этажа
        /// </summary>
        public int ColumnFloor
        {
            get => _columnFloor == 0 ? 1 : _columnFloor;
            set
            {
                if (_columnFloor == value) return;
                _columnFloor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Колонка в Excel с описанием типового этажа
        /// </summary>
        public int ColumnTypicalFloor
        {
            get => _columnTypicalFloor == 0 ? 2 : _columnTypicalFloor;
            set
            {
                if (_columnTypicalFloor == value) return;
                _columnTypicalFloor = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc/>
        public TypicalFloorImportSettings Clone() =>
            new TypicalFloorImportSettings
            {
                StartRow = StartRow,
                SetTableNameBySheetName = SetTableNameBySheetName,
                ColumnFloor = ColumnFloor,
                ColumnTypicalFloor = ColumnTypicalFloor,
            };
    }
}
