/*
 * Stores which spreadsheet column holds each field of a room matrix import, on top of the base
 * start row and sheet-name option. Getters turn a stored 0 into the field's default column.
 * Setters keep the raw value and notify only on change, and Clone copies every value into a new
 * instance.
 */
using System.Diagnostics;
using ModPlusAPI.Abstractions;

namespace dorsaNix.Models.SettingsParts
{
    public class RoomMatrixImportSettings : BaseImportSettings, ICloneable<RoomMatrixImportSettings>
    {
        /// <summary>
        /// Defaults are columns 1 to 5 in field order, and the getters repeat them when a field
        /// holds 0.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _columnName = 1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _columnRoughFinishThickness = 2;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _columnRoomType = 3;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _columnAreaFactor = 4;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _columnNumberingPriority = 5;

        public int ColumnName
        {
            // Only 0 falls back. For example, 0 reads as 1, while any other number, negatives
            // included, is returned as stored.
            get => _columnName == 0 ? 1 : _columnName;
            set
            {
                // Compares the raw field, not the getter result, so assigning the default over a
                // stored 0 still notifies.
                if (_columnName == value)
                    return;

                _columnName = value;
                OnPropertyChanged();
            }
        }

        public int ColumnRoughFinishThickness
        {
            // A stored 0 reads as 2.
            get => _columnRoughFinishThickness == 0 ? 2 : _columnRoughFinishThickness;
            set
            {
                if (_columnRoughFinishThickness == value)
                    return;

                _columnRoughFinishThickness = value;
                OnPropertyChanged();
            }
        }

        public int ColumnRoomType
        {
            // A stored 0 reads as 3.
            get => _columnRoomType == 0 ? 3 : _columnRoomType;
            set
            {
                if (_columnRoomType == value)
                    return;

                _columnRoomType = value;
                OnPropertyChanged();
            }
        }

        public int ColumnAreaFactor
        {
            // A stored 0 reads as 4.
            get => _columnAreaFactor == 0 ? 4 : _columnAreaFactor;
            set
            {
                if (_columnAreaFactor == value)
                    return;

                _columnAreaFactor = value;
                OnPropertyChanged();
            }
        }

        public int ColumnNumberingPriority
        {
            // A stored 0 reads as 5.
            get => _columnNumberingPriority == 0 ? 5 : _columnNumberingPriority;
            set
            {
                if (_columnNumberingPriority == value)
                    return;

                _columnNumberingPriority = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Copies the getter results, so a stored 0 becomes the default column number in the clone.
        /// </summary>
        public RoomMatrixImportSettings Clone()
        {
            return new RoomMatrixImportSettings
            {
                StartRow = StartRow,
                SetTableNameBySheetName = SetTableNameBySheetName,
                ColumnName = ColumnName,
                ColumnRoughFinishThickness = ColumnRoughFinishThickness,
                ColumnRoomType = ColumnRoomType,
                ColumnAreaFactor = ColumnAreaFactor,
                ColumnNumberingPriority = ColumnNumberingPriority
            };
        }
    }
}
