/*
 * Holds one floor type choice for processing: the type name, a level offset and whether the floor
 * goes under walls, with a notification on each change. IsValid records whether a type name is set
 * and is refreshed by the FloorTypeName setter.
 */
using ModPlusAPI.Mvvm;

namespace renreRa.Models
{
    /// <summary>
    /// Тип пола для обработки
    /// </summary>
    public class FloorTypeItem : ObservableObject
    {
        private double _levelOffset;
        private TypeNameItem _floorTypeName;
        private bool _isUnderWalls = true;

        public TypeNameItem FloorTypeName
        {
            get => _floorTypeName;
            set
            {
                // The comparison uses ==. When the new value counts as equal, CheckIsValid is not
                // run and IsValid keeps its value.
                if (value == _floorTypeName) return;
                _floorTypeName = value;
                CheckIsValid();
                OnPropertyChanged(nameof(FloorTypeName));
            }
        }

        public double LevelOffset
        {
            get => _levelOffset;
            set
            {
                if (value.Equals(_levelOffset)) return;
                _levelOffset = value;
                OnPropertyChanged(nameof(LevelOffset));
            }
        }

        public bool IsUnderWalls
        {
            get => _isUnderWalls;
            set
            {
                if (value == _isUnderWalls)
                    return;
                _isUnderWalls = value;
                OnPropertyChanged(nameof(IsUnderWalls));
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsValid { get; set; }

        private void CheckIsValid()
        {
            IsValid = _floorTypeName != null;
            OnPropertyChanged(nameof(IsValid));
        }

        /// <summary>
        /// Создает копию текущего объекта
        /// </summary>
        /// <returns></returns>
        public FloorTypeItem Clone()
        {
            // The initializer assignments run in order. Setting FloorTypeName runs CheckIsValid,
            // then IsValid is overwritten with the source's value, so the copy keeps the source's
            // flag. If the source name is null, the setter returns early and only the copied
            // IsValid applies.
            return new FloorTypeItem
            {
                FloorTypeName = FloorTypeName?.Clone(),
                LevelOffset = LevelOffset,
                IsUnderWalls = IsUnderWalls,
                IsValid = IsValid
            };
        }
    }
}
