/*
 * Holds the area-calculation settings. These are the source used for flat area and for living
 * area, plus the identifier and name of the room parameter that supplies area. Every setter raises
 * PropertyChanged only when the value actually changes. Two read-only properties are derived from
 * the stored identifier and name and are excluded from XML serialization. Clone builds an
 * independent copy through the setters.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace dorsaNix.Models.SettingsParts
{
    /// <summary>
    /// Настройки вычисления площади
    /// </summary>
    public class ComputeAreaSettings : ObservableObject, ICloneable<ComputeAreaSettings>
    {
        /// <summary>
        /// This identifier marks the built-in room area parameter. It is also the default
        /// identifier for new instances.
        /// </summary>
        public const string BuiltInRoomAreaParameterIdentifier = "ROOM_AREA";
        
        /// <summary>
        /// Both area sources start as RoundedAreaWithFactor until they are changed or loaded.
        /// </summary>
        private Enums.SourceArea _flatArea = Enums.SourceArea.RoundedAreaWithFactor;
        private Enums.SourceArea _livingArea = Enums.SourceArea.RoundedAreaWithFactor;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _roomAreaParameterIdentifier = BuiltInRoomAreaParameterIdentifier;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _roomAreaParameterName = string.Empty;
        
        /// <summary>
        /// Площадь квартиры
        /// </summary>
        public Enums.SourceArea FlatArea
        {
            get => _flatArea;
            set
            {
                if (_flatArea == value) return;
                _flatArea = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Жилая площадь квартиры
        /// </summary>
        public Enums.SourceArea LivingArea
        {
            get => _livingArea;
            set
            {
                if (_livingArea == value) return;
                _livingArea = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Идентификатор параметра помещений, используемого для вычисления площади
        /// </summary>
        public string RoomAreaParameterIdentifier
        {
            get => _roomAreaParameterIdentifier;
            set
            {
                if (_roomAreaParameterIdentifier == value)
                    return;
                _roomAreaParameterIdentifier = value;
                OnPropertyChanged();
                // IsBuiltInRoomAreaParameter is computed from the identifier, so it must be
                // announced too. Otherwise bound UI would keep the old flag.
                OnPropertyChanged(nameof(IsBuiltInRoomAreaParameter));
            }
        }

        /// <summary>
        /// Имя параметра помещений, используемого для вычисления площади
        /// </summary>
        public string RoomAreaParameterName
        {
            get => _roomAreaParameterName;
            set
            {
                if (_roomAreaParameterName == value)
                    return;
                _roomAreaParameterName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Используется ли встроенный параметр
        /// </summary>
        [XmlIgnore]
        public bool IsBuiltInRoomAreaParameter => string.IsNullOrEmpty(RoomAreaParameterIdentifier) || RoomAreaParameterIdentifier == BuiltInRoomAreaParameterIdentifier;

        /// <summary>
        /// Отображаемое имя параметра помещений, используемого для вычисления площади
        /// </summary>
        [XmlIgnore]
        public string RoomAreaParameterDisplayName
            => string.IsNullOrEmpty(RoomAreaParameterName) ? RoomAreaParameterIdentifier : RoomAreaParameterName;

        /// <inheritdoc />
        public ComputeAreaSettings Clone()
        {
            // Property setters are used here, so the copy shares no state with this instance. Its
            // change events fire only for values that differ from the defaults.
            return new ComputeAreaSettings
            {
                FlatArea = FlatArea,
                LivingArea = LivingArea,
                RoomAreaParameterIdentifier = RoomAreaParameterIdentifier,
                RoomAreaParameterName = RoomAreaParameterName
            };
        }
    }
}
