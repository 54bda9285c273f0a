/*
 * Shared base for the three import settings types. It holds the first data row to read and whether
 * a table takes its name from its sheet. The XmlInclude attributes let XmlSerializer write and
 * read any of the three derived types through a BaseImportSettings reference.
 */
using System.Xml.Serialization;
using ModPlusAPI.Mvvm;

namespace dorsaNix.Models.SettingsParts
{
    [XmlInclude(typeof(RoomMatrixImportSettings))]
    [XmlInclude(typeof(FlatTypesImportSettings))]
    [XmlInclude(typeof(TypicalFloorImportSettings))]
    public abstract class BaseImportSettings : ObservableObject
    {
        private int _startRow = 3;
        private bool _setTableNameBySheetName;

        public int StartRow
        {
            // A stored 0 reads back as 3. The setter compares against the raw field, so setting 3
            // after 0 still stores the value and notifies, even though the getter returned 3 both
            // times.
            get => _startRow == 0 ? 3 : _startRow;
            set
            {
                if (_startRow == value)
                    return;
                _startRow = value;
                OnPropertyChanged();
            }
        }

        public bool SetTableNameBySheetName
        {
            get => _setTableNameBySheetName;
            set
            {
                if (_setTableNameBySheetName == value)
                    return;
                _setTableNameBySheetName = value;
                OnPropertyChanged();
            }
        }
    }
}
