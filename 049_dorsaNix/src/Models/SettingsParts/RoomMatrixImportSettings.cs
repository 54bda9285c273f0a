/*
 * Maps room-matrix fields to Excel column numbers, on top of the start row and sheet-name options
 * inherited from BaseImportSettings. Each column has a default from 1 to 5, and a stored 0 reads
 * back as that default. Setters compare the raw field and raise PropertyChanged on change. Clone
 * copies through the getters, so the copy never holds a 0.
 */
using ModPlusAPI.Abstractions;

namespace dorsaNix.Models.SettingsParts
{
    /// <summary>
    /// Описание колонок в Excel для импорта матрицы помещений
    /// </summary>
    public class RoomMatrixImportSettings : BaseImportSettings, ICloneable<RoomMatrixImportSettings>
    {
        /// <summary>
        /// The defaults give the layout Name=1, RoughFinishThickness=2, RoomType=3, AreaFactor=4
        /// and NumberingPriority=5.
        /// </summary>
        private int _columnName = 1;
        private int _columnRoughFinishThickness = 2;
        private int _columnRoomType = 3;
        private int _columnAreaFactor = 4;
        private int _columnNumberingPriority = 5;

        /// <summary>
        /// Колонка в Excel с именем
        /// </summary>
        public int ColumnName
        {
            // A zero field reads as the default. For example, after ColumnName is set to 0, it
            // still returns 1. Negative values are returned unchanged.
            get => _columnName == 0 ? 1 : _columnName;
            set
            {
                // The raw field is compared, not the getter value, so setting 0 over 1 counts as a
                // change and notifies even though the read value stays 1.
                if (_columnName == value) return;
                _columnName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Колонка в Excel с толщиной отделки
        /// </summary>
        public int ColumnRoughFinishThickness
        {
            // A stored 0 reads as 2.
            get => _columnRoughFinishThickness == 0 ? 2 : _columnRoughFinishThickness;
            set
            {
                if (_columnRoughFinishThickness == value) return;
                _columnRoughFinishThickness = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Колонка в Excel с типом помещения
        /// </summary>
        public int ColumnRoomType
        {
            // A stored 0 reads as 3.
            get => _columnRoomType == 0 ? 3 : _columnRoomType;
            set
            {
                if (_columnRoomType == value) return;
                _columnRoomType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Колонка в Excel с коэффициентом площади
        /// </summary>
        public int ColumnAreaFactor
        {
            // A stored 0 reads as 4. For example, _columnAreaFactor = 0 makes the getter return 4.
            get => _columnAreaFactor == 0 ? 4 : _columnAreaFactor;
            set
            {
                if (_columnAreaFactor == value) return;
                _columnAreaFactor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Колонка в Excel с приоритетом нумерации
        /// </summary>
        public int ColumnNumberingPriority
        {
            // A stored 0 reads as 5.
            get => _columnNumberingPriority == 0 ? 5 : _columnNumberingPriority;
            set
            {
                if (_columnNumberingPriority == value) return;
                _columnNumberingPriority = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc/>
        public RoomMatrixImportSettings Clone() =>
            new RoomMatrixImportSettings
            {
                StartRow = StartRow,
                SetTableNameBySheetName = SetTableNameBySheetName,
                ColumnName = ColumnName,
                ColumnRoughFinishThickness = ColumnRoughFinishThickness,
                ColumnRoomType = ColumnRoomType,
                ColumnAreaFactor = ColumnAreaFactor,
                ColumnNumberingPriority = ColumnNumberingPriority,
            };
    }
}
