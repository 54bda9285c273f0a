namespace dorsaNix.Models
{
    using System;
    using System.Xml.Serialization;
    using Enums;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Элемент матрицы соответствия
    /// </summary>
    public class RoomMatrixEntry : ObservableObject, ICloneable<RoomMatrixEntry>
    {
        private string _name;
        private int _finishingThickness;
        private RoomType _roomType;
        private double _areaFactor = 1;
        private int _numberingPriority;
        private bool _isChecked;

        /// <summary>
        /// Название помещения
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                // The early return on an unchanged value avoids redundant change notifications;
                // the second notification refreshes the validity binding.
                if (_name == value)
                    return;

                _name = value;
                
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsValidName));
            }
        }

        /// <summary>
        /// Корректное имя
        /// </summary>
        public bool IsValidName => !string.IsNullOrWhiteSpace(Name);

        /// <summary>
        /// Толщина отделки. Если = 0, то у это элемента не учитывается толщина отделки
        /// </summary>
        public int FinishingThickness
        {
            // A value of -1 counts as invalid; 0 means finishing thickness is not applied to this
            // entry.
            get => _finishingThickness;
            set
            {
                if (_finishingThickness == value)
                    return;

                _finishingThickness = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsValidFinishingThickness));
            }
        }

        /// <summary>
        /// Корректная толщина отделки
        /// </summary>
        public bool IsValidFinishingThickness => FinishingThickness != -1;

        /// <summary>
        /// Тип помещения
        /// </summary>
        public RoomType RoomType
        {
            get => _roomType;
            set
            {
                if (_roomType == value)
                    return;

                _roomType = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsValidRoomType));
            }
        }

        /// <summary>
        /// Корректное тип помещения
        /// </summary>
        public bool IsValidRoomType => RoomType != RoomType.Unknown;

        /// <summary>
        /// Коэффициент приведения площади. По умолчанию - 1
        /// </summary>
        public double AreaFactor
        {
            get => _areaFactor;
            set
            {
                // Rounded to 4 decimals, so 0.123456 is stored as 0.1235. This setter has no
                // equality check and always notifies, even on an unchanged value.
                value = Math.Round(value, 4);

                _areaFactor = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsValidAreaFactor));
            }
        }

        /// <summary>
        /// Корректное значение коэффициент приведения площади
        /// </summary>
        public bool IsValidAreaFactor => AreaFactor != 0D;

        /// <summary>
        /// Приоритет нумерации. Чем выше - тем выше приоритет. Если 0 - то при определении номеров элемент игнорируется.
        /// </summary>
        public int NumberingPriority
        {
            // A higher value gives a higher priority, 0 excludes the entry from numbering, and -1
            // counts as invalid.
            get => _numberingPriority;
            set
            {
                if (_numberingPriority == value)
                    return;

                _numberingPriority = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsValidNumberingPriority));
            }
        }

        /// <summary>
        /// Корректное значение приоритета нумерации
        /// </summary>
        public bool IsValidNumberingPriority => NumberingPriority != -1;

        /// <summary>
        /// Флаг отмеченного чекбокса. Используется в окне создания и редактирования матрицы соответствия
        /// </summary>
        [XmlIgnore]
        public bool IsChecked
        {
            // Marked XmlIgnore, so the checkbox state is never serialized and is always false
            // after loading.
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;

                _isChecked = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Корректное состояние объекта
        /// </summary>
        public bool IsValid => IsValidName && IsValidFinishingThickness && IsValidRoomType
                                           && IsValidAreaFactor && IsValidNumberingPriority;

        /// <summary>
        /// Проверка, подходит ли переданное для помещения имя этой записи матрицы
        /// </summary>
        /// <param name="roomName">Имя помещения</param>
        public bool IsSuitableRoomName(string roomName)
        {
            // A null or empty name on either side never matches.
            if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(roomName))
                return false;
            
            /*
             * Вариант с "*" возможен, если после вычетания толщины отделки
             * по факту не удалось определить, какая запись матрицы соответсвует этому помещению
             */
            if (Name.EndsWith("*"))
            {
                // A trailing "*" turns the name into a substring pattern: "Кухня*" becomes "Кухня"
                // and matches "Кухня-столовая" ignoring case. Spaces before the star are trimmed.
                var name = Name.Substring(0, Name.Length - 1).Trim();

                // A name of just "*" trims to an empty pattern, and IndexOf of an empty string
                // returns 0, so it matches every non-empty room name.
                return roomName.IndexOf(name, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }

            return Name.Equals(roomName, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// IsChecked is not copied, so a clone always starts unchecked.
        /// </summary>
        public RoomMatrixEntry Clone()
        {
            return new RoomMatrixEntry()
            {
                Name = Name,
                FinishingThickness = FinishingThickness,
                RoomType = RoomType,
                AreaFactor = AreaFactor,
                NumberingPriority = NumberingPriority
            };
        }
    }
}
