/*
 * Stores which spreadsheet column holds each field of a flat-type import, on top of the start row
 * and sheet-name option from BaseImportSettings. Each getter maps a stored 0 to that field's
 * default column, so an unset value reads as the default. Setters store the raw value and notify
 * only on change. Clone copies the base values and its own values through the setters.
 */
using System.Diagnostics;
using ModPlusAPI.Abstractions;

namespace dorsaNix.Models.SettingsParts
{
    public class FlatTypesImportSettings : BaseImportSettings, ICloneable<FlatTypesImportSettings>
    {
        /// <summary>
        /// Defaults are columns 1 to 6 in field order, and the getters return the same numbers when
        /// a field holds 0.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _columnFlatType = 1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _columnLivingRoomCount = 2;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _columnMinTotalArea = 3;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _columnMaxTotalArea = 4;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _columnContainRooms = 5;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _columnNonContainRooms = 6;

        public int ColumnFlatType
        {
            // Only 0 is replaced. For example, 0 reads as 1, while 7 or a negative value passes
            // through unchanged.
            get => _columnFlatType == 0 ? 1 : _columnFlatType;
            set
            {
                // The raw field is compared, so setting 1 while the field holds 0 still stores it
                // and notifies, even though the getter already returned 1.
                if (_columnFlatType == value)
                    return;

                _columnFlatType = value;
                OnPropertyChanged();
            }
        }

        public int ColumnLivingRoomCount
        {
            // A stored 0 reads as 2.
            get => _columnLivingRoomCount == 0 ? 2 : _columnLivingRoomCount;
            set
            {
                if (_columnLivingRoomCount == value)
                    return;

                _columnLivingRoomCount = value;
                OnPropertyChanged();
            }
        }

        public int ColumnMinTotalArea
        {
            // A stored 0 reads as 3.
            get => _columnMinTotalArea == 0 ? 3 : _columnMinTotalArea;
            set
            {
                if (_columnMinTotalArea == value)
                    return;
                
                _columnMinTotalArea = value;
                OnPropertyChanged();
            }
        }

        public int ColumnMaxTotalArea
        {
            // A stored 0 reads as 4.
            get => _columnMaxTotalArea == 0 ? 4 : _columnMaxTotalArea;
            set
            {
                if (_columnMaxTotalArea == value)
                    return;
                
                _columnMaxTotalArea = value;
                OnPropertyChanged();
            }
        }

        public int ColumnContainRooms
        {
            // A stored 0 reads as 5.
            get => _columnContainRooms == 0 ? 5 : _columnContainRooms;
            set
            {
                if (_columnContainRooms == value)
                    return;
                
                _columnContainRooms = value;
                OnPropertyChanged();
            }
        }

        public int ColumnNonContainRooms
        {
            // A stored 0 reads as 6.
            get => _columnNonContainRooms == 0 ? 6 : _columnNonContainRooms;
            set
            {
                if (_columnNonContainRooms == value)
                    return;
                
                _columnNonContainRooms = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads through the getters, so a zeroed field reaches the copy as its default column
        /// number, not as 0.
        /// </summary>
        public FlatTypesImportSettings Clone()
        {
            return new FlatTypesImportSettings
            {
                StartRow = StartRow,
                SetTableNameBySheetName = SetTableNameBySheetName,
                ColumnFlatType = ColumnFlatType,
                ColumnLivingRoomCount = ColumnLivingRoomCount,
                ColumnMinTotalArea = ColumnMinTotalArea,
                ColumnMaxTotalArea = ColumnMaxTotalArea,
                ColumnContainRooms = ColumnContainRooms,
                ColumnNonContainRooms = ColumnNonContainRooms
            };
        }
    }
}
