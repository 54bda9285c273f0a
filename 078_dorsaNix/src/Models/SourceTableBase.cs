/*
 * Common base for the room matrix, flat type and typical floor tables: a name and a current-table
 * flag, both with change notification. The XmlInclude attributes let XmlSerializer handle the
 * derived tables through a SourceTableBase reference.
 */
using System.Xml.Serialization;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace dorsaNix.Models
{
    [XmlInclude(typeof(RoomMatrix))]
    [XmlInclude(typeof(FlatTypeTable))]
    [XmlInclude(typeof(TypicalFloorTable))]
    public abstract class SourceTableBase : ObservableObject
    {
        private string _name;
        private bool _isCurrent;

        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged();
            }
        }

        public bool IsCurrent
        {
            get => _isCurrent;
            set
            {
                if (_isCurrent == value)
                    return;
                _isCurrent = value;
                OnPropertyChanged();
            }
        }
    }
}
