using ModPlusAPI.Abstractions;

namespace dorsaNix.Models.SettingsParts
{
    /// <summary>
    /// Описание колонок в Excel для импорта таблицы типов квартир
    /// </summary>
    public class FlatTypesImportSettings : BaseImportSettings, ICloneable<FlatTypesImportSettings>
    {
        /// <summary>
        /// Column numbers are 1-based. A stored 0, such as from settings that have no value for
        /// this column, is read back as the default column.
        /// </summary>
        private int _columnFlatType = 1;
        private int _columnLivingRoomCount = 2;
        private int _columnMinTotalArea = 3;
        private int _columnMaxTotalArea = 4;
        private int _columnContainRooms = 5;
        private int _columnNonContainRooms = 6;

        /// <summary>
        /// Колонка в Excel с именем типа квартиры
        /// </summary>
        public int ColumnFlatType
        {
            // 0 is treated as "not set", so the getter can never return 0 and column 0 cannot be
            // chosen.
            get => _columnFlatType == 0 ? 1 : _columnFlatType;
            set
            {
                if (_columnFlatType == value) return;
                _columnFlatType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Колонка в Excel с количеством жилых помещений
        /// </summary>
        public int ColumnLivingRoomCount
        {
            get => _columnLivingRoomCount == 0 ? 2 : _columnLivingRoomCount;
            set
            {
                if (_columnLivingRoomCount == value) return;
                _columnLivingRoomCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Колонка в Excel с минимальной площадью квартиры
        /// </summary>
        public int ColumnMinTotalArea
        {
            get => _columnMinTotalArea == 0 ? 3 : _columnMinTotalArea;
            set
            {
                if (_columnMinTotalArea == value) return;
                _columnMinTotalArea = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Колонка в Excel с максмальной площадью квартиры
        /// </summary>
        public int ColumnMaxTotalArea
        {
            get => _columnMaxTotalArea == 0 ? 4 : _columnMaxTotalArea;
            set
            {
                if (_columnMaxTotalArea == value) return;
                _columnMaxTotalArea = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Колонка в Excel с наименованием типов квартир, которые должны содержаться в области
        /// </summary>
        public int ColumnContainRooms
        {
            get => _columnContainRooms == 0 ? 5 : _columnContainRooms;
            set
            {
                if (_columnContainRooms == value) return;
                _columnContainRooms = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Колонка в Excel с наименованием типов квартир, которые не должны содержаться в диапазоне
        /// </summary>
        public int ColumnNonContainRooms
        {
            get => _columnNonContainRooms == 0 ? 6 : _columnNonContainRooms;
            set
            {
                if (_columnNonContainRooms == value) return;
                _columnNonContainRooms = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc/>
        public FlatTypesImportSettings Clone() =>
            new FlatTypesImportSettings
            {
                StartRow = StartRow,
                SetTableNameBySheetName = SetTableNameBySheetName,
                ColumnFlatType = ColumnFlatType,
                ColumnLivingRoomCount = ColumnLivingRoomCount,
                ColumnMinTotalArea = ColumnMinTotalArea,
                ColumnMaxTotalArea = ColumnMaxTotalArea,
                ColumnContainRooms = ColumnContainRooms,
                ColumnNonContainRooms = ColumnNonContainRooms,
            };
    }
}
