/*
 * An observable, user-defined paper format that is edited in the UI and saved to XML. Name, Width
 * and Height raise PropertyChanged only when the value really changes, and UserFormatSettings
 * listens to that to revalidate the list. WarningMessage and Validated carry the validation state
 * and are marked XmlIgnore, so only the name and sizes are saved.
 */
using System.Xml.Serialization;
using ModPlusAPI.Mvvm;

namespace mideDor.Model.Printer
{
    /// <summary>
    /// Пользовательский формат
    /// </summary>
    public class UserPrinterFormFormat : ObservableObject
    {
        private string _name;
        /// <summary>
        /// A new format starts at 50 × 50 with a null name.
        /// </summary>
        private int _width = 50;
        private int _height = 50;
        private string _warningMessage;

        /// <summary>
        /// Имя формата
        /// </summary>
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

        /// <summary>
        /// Ширина формата
        /// </summary>
        public int Width
        {
            get => _width;
            set
            {
                if (_width == value)
                    return;
                _width = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Высота формата
        /// </summary>
        public int Height
        {
            get => _height;
            set
            {
                if (_height == value)
                    return;
                _height = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Текст уведомления в случае, если формат не прошёл валидацию
        /// </summary>
        [XmlIgnore]
        public string WarningMessage
        {
            get => _warningMessage;
            set
            {
                // Raises a notification even when the value is unchanged. It also notifies
                // IsVisibleWarning, because that property is computed from this one.
                _warningMessage = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsVisibleWarning));
            }
        }

        /// <summary>
        /// Checked by the UserFormatSettings.Formats getter, which validates every format whose
        /// flag is still false.
        /// </summary>
        [XmlIgnore]
        public bool Validated { get; set; }

        public bool IsVisibleWarning => !string.IsNullOrEmpty(WarningMessage);

        /// <summary>
        /// The same values 
        /// </summary>
        public bool Equals(UserPrinterFormFormat format)
        {
            // Compares all three saved values, name included, unlike PrintFormat equality. Import
            // uses it to skip entries that already exist. The argument must not be null.
            return Width == format.Width && Height == format.Height && Name == format.Name;
        }
    }
}
