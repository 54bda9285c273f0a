/*
 * One row of a typical floor table, pairing a floor with the typical floor it maps to. IsChecked
 * and ErrorMessage are XmlIgnore, so only the two floor values are stored in XML.
 * TypicalFloorTable.Validate fills ErrorMessage.
 */
using System.Xml.Serialization;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace dorsaNix.Models
{
    public class TypicalFloorEntry : ObservableObject, ICloneable<TypicalFloorEntry>
    {
        private string _floor;
        private string _typicalFloor;
        private bool _isChecked;
        private string _errorMessage;

        public string Floor
        {
            get => _floor;
            set
            {
                if (_floor == value)
                    return;
                _floor = value;
                OnPropertyChanged();
            }
        }

        public string TypicalFloor
        {
            get => _typicalFloor;
            set
            {
                if (_typicalFloor == value)
                    return;
                _typicalFloor = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (_errorMessage == value)
                    return;
                _errorMessage = value;
                OnPropertyChanged();
                // HasError is derived from the message, so it is notified along with it. Both an
                // empty string and null clear the error.
                OnPropertyChanged(nameof(HasError));
            }
        }

        /// <summary>
        /// Because it is get-only, XmlSerializer skips it, just as it skips the XmlIgnore members.
        /// </summary>
        public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

        /// <inheritdoc />
        public TypicalFloorEntry Clone()
        {
            // The copy takes both floors and the error message but not IsChecked, which starts
            // false.
            return new TypicalFloorEntry
            {
                Floor = Floor,
                TypicalFloor = TypicalFloor,
                ErrorMessage = ErrorMessage
            };
        }
    }
}
