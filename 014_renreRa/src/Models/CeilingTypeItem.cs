/*
 * Observable settings for one ceiling type: the type name, whether its height is taken from the
 * level or the room top, and offsets from the level, the room top and the boundary. Setters ignore
 * unchanged values and raise change notifications. Changing OffsetOrigin also announces IsRoomTop,
 * which derives from it. IsValid reflects only whether a type name is set and is updated from the
 * type name setter. Clone copies every setting into a new instance.
 */
using System.Xml.Serialization;
using ModPlusAPI.Mvvm;

namespace renreRa.Models
{
    /// <inheritdoc />
    public class CeilingTypeItem : ObservableObject
    {
        /// <summary>
        /// The field starts null, so a new instance is invalid until a non-null type name is
        /// assigned.
        /// </summary>
        private TypeNameItem _ceilingTypeName;
        private Enums.CeilingOffsetOrigin _offsetOrigin;
        private double _levelOffset = 2000;
        private double _topOffset;
        private double _boundaryOffset;

        /// <summary>
        ///     Имя типа потолка
        /// </summary>
        public TypeNameItem CeilingTypeName
        {
            get => _ceilingTypeName;
            set
            {
                if (Equals(value, _ceilingTypeName))
                    return;
                _ceilingTypeName = value;
                CheckIsValid();
                OnPropertyChanged(nameof(CeilingTypeName));
            }
        }

        /// <summary>
        ///     Смещение потолка по высоте
        /// </summary>
        public Enums.CeilingOffsetOrigin OffsetOrigin
        {
            get => _offsetOrigin;
            set
            {
                if (value == _offsetOrigin)
                    return;
                _offsetOrigin = value;
                OnPropertyChanged(nameof(OffsetOrigin));
                // IsRoomTop is computed from OffsetOrigin and has no setter, so its notification
                // has to be raised here.
                OnPropertyChanged(nameof(IsRoomTop));
            }
        }

        /// <summary>
        ///     Показывать точку привязки по отметке верха помещения
        /// </summary>
        [XmlIgnore]
        public bool IsRoomTop => OffsetOrigin == Enums.CeilingOffsetOrigin.RoomTop;

        /// <summary>
        ///     Доступно только при смещении от уровня или отрицательном смещении от отметки верха
        /// </summary>
        public double LevelOffset
        {
            get => _levelOffset;
            set
            {
                if (value.Equals(_levelOffset))
                    return;
                _levelOffset = value;
                OnPropertyChanged(nameof(LevelOffset));
            }
        }

        /// <summary>
        ///     Доступно только при положительном смещении от отметки верха
        /// </summary>
        public double TopOffset
        {
            get => _topOffset;
            set
            {
                if (value.Equals(_topOffset))
                    return;
                _topOffset = value;
                OnPropertyChanged(nameof(TopOffset));
            }
        }

        /// <summary>
        ///     Смещение от элемента границы
        /// </summary>
        public double BoundaryOffset
        {
            get => _boundaryOffset;
            set
            {
                if (value.Equals(_boundaryOffset))
                    return;
                _boundaryOffset = value;
                OnPropertyChanged(nameof(BoundaryOffset));
            }
        }

        /// <summary>
        /// Is valid ceiling type
        /// </summary>
        [XmlIgnore]
        public bool IsValid { get; set; }

        private void CheckIsValid()
        {
            // The field is read directly, which gives the same result as the property getter.
            IsValid = _ceilingTypeName != null;
            OnPropertyChanged(nameof(IsValid));
        }

        /// <summary>
        /// Clone ceiling type
        /// </summary>
        public CeilingTypeItem Clone()
        {
            // When the source name is null, the setter returns early and never recomputes
            // validity, so the explicit IsValid assignment is what carries the state into the
            // copy. Otherwise that assignment overwrites the value the setter computed.
            return new CeilingTypeItem
            {
                CeilingTypeName = CeilingTypeName?.Clone(),
                OffsetOrigin = OffsetOrigin,
                LevelOffset = LevelOffset,
                TopOffset = TopOffset,
                BoundaryOffset = BoundaryOffset,
                IsValid = IsValid
            };
        }
    }
}
