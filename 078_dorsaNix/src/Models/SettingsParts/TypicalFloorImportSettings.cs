/*
 * Stores the spreadsheet columns for the floor number and the typical floor of a typical floor
 * import, on top of the base start row and sheet-name option. Each getter maps a stored 0 to its
 * default column, 1 or 2.
 */
using System.Diagnostics;
using ModPlusAPI.Abstractions;

namespace dorsaNix.Models.SettingsParts
{
    public class TypicalFloorImportSettings : BaseImportSettings, ICloneable<TypicalFloorImportSettings>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _columnFloor = 1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _columnTypicalFloor = 2;
        
        public int ColumnFloor
        {
            // For example, a stored 0 reads as 1, while any other value is returned unchanged.
            get => _columnFloor == 0 ? 1 : _columnFloor;
            set
            {
                if (_columnFloor == value)
                    return;

                _columnFloor = value;
                OnPropertyChanged();
            }
        }

        public int ColumnTypicalFloor
        {
            get => _columnTypicalFloor == 0 ? 2 : _columnTypicalFloor;
            set
            {
                // Compares the raw field, so assigning 2 over a stored 0 still stores it and
                // notifies.
                if (_columnTypicalFloor == value)
                    return;

                _columnTypicalFloor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Uses the getter results, so zeroed fields reach the copy as 1 and 2.
        /// </summary>
        public TypicalFloorImportSettings Clone()
        {
            return new TypicalFloorImportSettings
            {
                StartRow = StartRow,
                SetTableNameBySheetName = SetTableNameBySheetName,
                ColumnFloor = ColumnFloor,
                ColumnTypicalFloor = ColumnTypicalFloor
            };
        }
    }
}
