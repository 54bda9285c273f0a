/*
 * Holds the area settings: which source area feeds flat area and living area, and which room area
 * parameter to read, by identifier and optional name. Setters notify only when the value really
 * changes. Changing the identifier also notifies the derived IsBuiltInRoomAreaParameter. The two
 * derived properties are excluded from XML, so only the four stored values serialize, and Clone
 * copies those four.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using dorsaNix.Enums;

namespace dorsaNix.Models.SettingsParts
{
    public class ComputeAreaSettings : ObservableObject, ICloneable<ComputeAreaSettings>
    {
        private SourceArea _flatArea = SourceArea.RoundedAreaWithFactor;

        private SourceArea _livingArea = SourceArea.RoundedAreaWithFactor;

        /// <summary>
        /// Starts at the built-in identifier, so a new instance counts as using the built-in room
        /// area parameter.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _roomAreaParameterIdentifier = BuiltInRoomAreaParameterIdentifier;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _roomAreaParameterName = string.Empty;
        
        /// <summary>
        /// Marks the built-in room area parameter. IsBuiltInRoomAreaParameter compares the
        /// identifier against it.
        /// </summary>
        public const string BuiltInRoomAreaParameterIdentifier = "ROOM_AREA";
        
        public SourceArea FlatArea
        {
            get => _flatArea;
            set
            {
                if (_flatArea == value)
                    return;

                _flatArea = value;
                OnPropertyChanged();
            }
        }

        public SourceArea LivingArea
        {
            get => _livingArea;
            set
            {
                if (_livingArea == value)
                    return;

                _livingArea = value;
                OnPropertyChanged();
            }
        }

        public string RoomAreaParameterIdentifier
        {
            get => _roomAreaParameterIdentifier;
            set
            {
                if (_roomAreaParameterIdentifier == value)
                    return;

                _roomAreaParameterIdentifier = value;
                OnPropertyChanged();
                // IsBuiltInRoomAreaParameter has no field and depends on this value, so bindings
                // to it are told separately.
                OnPropertyChanged(nameof(IsBuiltInRoomAreaParameter));
            }
        }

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
        /// True for a null or empty identifier as well as for the built-in constant. Any other
        /// identifier makes it false.
        /// </summary>
        [XmlIgnore]
        public bool IsBuiltInRoomAreaParameter =>
            string.IsNullOrEmpty(RoomAreaParameterIdentifier) ||
            RoomAreaParameterIdentifier == BuiltInRoomAreaParameterIdentifier;
        
        /// <summary>
        /// Prefers the stored name. For example, an empty name with the identifier "ROOM_AREA"
        /// displays "ROOM_AREA".
        /// </summary>
        [XmlIgnore]
        public string RoomAreaParameterDisplayName =>
            string.IsNullOrEmpty(RoomAreaParameterName) ?
                RoomAreaParameterIdentifier :
                RoomAreaParameterName;

        /// <summary>
        /// Assigns through the setters, so the copy is independent and raises no events, because
        /// nothing is subscribed yet.
        /// </summary>
        public ComputeAreaSettings Clone()
        {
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
