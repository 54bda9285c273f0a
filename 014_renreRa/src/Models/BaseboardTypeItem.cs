/*
 * Observable settings for one baseboard type: the chosen type name, height, offset origin and
 * offset. Each setter returns early when the value is unchanged and otherwise raises a change
 * notification so bound views refresh. IsValid is recomputed only through the type name setter.
 * IsOffsetVisible is derived from the offset origin, so it is re-announced whenever that changes.
 * Clone builds a new instance with the same settings.
 */
using System.Xml.Serialization;
using ModPlusAPI.Mvvm;

namespace renreRa.Models
{
    /// <inheritdoc />
    public class BaseboardTypeItem : ObservableObject
    {
        /// <summary>
        /// The field starts as an empty item, not null, but IsValid stays false until the type name
        /// setter assigns a different value.
        /// </summary>
        private TypeNameItem _baseboardTypeName = new TypeNameItem();
        private double _height = 50;
        private Enums.BaseboardOffsetOrigin _offsetOrigin;
        private double _offset;

        /// <summary>
        ///     Baseboard type
        /// </summary>
        public TypeNameItem BaseboardTypeName
        {
            get => _baseboardTypeName;
            set
            {
                if (Equals(value, _baseboardTypeName))
                    return;
                _baseboardTypeName = value;
                // Validity is recomputed before the name notification, so listeners reacting to
                // BaseboardTypeName already see the current IsValid.
                CheckIsValid();
                OnPropertyChanged(nameof(BaseboardTypeName));
            }
        }

        /// <summary>
        ///     Height
        /// </summary>
        public double Height
        {
            get => _height;
            set
            {
                if (value.Equals(_height))
                    return;
                _height = value;
                OnPropertyChanged(nameof(Height));
            }
        }

        /// <summary>
        ///     Offset origin
        /// </summary>
        public Enums.BaseboardOffsetOrigin OffsetOrigin
        {
            get => _offsetOrigin;
            set
            {
                if (value == _offsetOrigin)
                    return;
                _offsetOrigin = value;
                OnPropertyChanged(nameof(OffsetOrigin));
                // IsOffsetVisible has no setter of its own, so its notification has to come from
                // here.
                OnPropertyChanged(nameof(IsOffsetVisible));
            }
        }

        /// <summary>
        ///     Offset
        /// </summary>
        public double Offset
        {
            get => _offset;
            set
            {
                if (value.Equals(_offset))
                    return;
                _offset = value;
                OnPropertyChanged(nameof(Offset));
            }
        }

        /// <summary>
        ///     Show offset
        /// </summary>
        [XmlIgnore]
        public bool IsOffsetVisible => OffsetOrigin != Enums.BaseboardOffsetOrigin.FromLevel;

        /// <summary>
        ///     Is valid baseboard type
        /// </summary>
        [XmlIgnore]
        public bool IsValid { get; set; }

        private void CheckIsValid()
        {
            // Only a null type name counts as invalid; any non-null item, even an empty one,
            // passes.
            IsValid = BaseboardTypeName != null;
            OnPropertyChanged(nameof(IsValid));
        }

        /// <summary>
        ///     Creates the new object that is a copy of the current instance.
        /// </summary>
        public BaseboardTypeItem Clone()
        {
            // The initializer runs the setters in order: the type name setter sets IsValid, and
            // the later IsValid assignment then overwrites it with the source's value. A null
            // source name stays null in the copy.
            return new BaseboardTypeItem
            {
                BaseboardTypeName = BaseboardTypeName?.Clone(),
                Height = Height,
                OffsetOrigin = OffsetOrigin,
                Offset = Offset,
                IsValid = IsValid
            };
        }
    }
}
