/*
 * Represents one part of a finishing layer on a page: the chosen wall type, the list of types to
 * choose from, a height and computed UI flags. IsTop and IsToRoomTop decide whether the height can
 * be edited and whether the actual height is shown. Their setters raise notifications for those
 * computed flags. The validity of the chosen type is stored in IsValidFinishingWallType and
 * recomputed only by CheckIsValidFinishingWallType, which the type setter calls.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

namespace renreRa.Models
{
    /// <summary>
    /// Элемент на странице фиишного слоя
    /// </summary>
    public class FinishingPartItem : ObservableObject
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TypeNameItem _finishingTypeNameItem;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ObservableCollection<TypeNameItem> _finishingWallTypeNames;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _height;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isTop;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isToRoomTop;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _actualHeight;

        public TypeNameItem FinishingTypeNameItem
        {
            get => _finishingTypeNameItem;
            set
            {
                if (Equals(value, _finishingTypeNameItem)) return;
                _finishingTypeNameItem = value;
                // Validity is recomputed before the type's own notification. The check reads
                // ActualHeight and IsToRoomTop as they stand at that moment.
                CheckIsValidFinishingWallType();
                OnPropertyChanged(nameof(FinishingTypeNameItem));
            }
        }

        public ObservableCollection<TypeNameItem> FinishingWallTypeNames
        {
            get => _finishingWallTypeNames;
            set
            {
                if (Equals(value, _finishingWallTypeNames)) return;
                _finishingWallTypeNames = value;
                OnPropertyChanged(nameof(FinishingWallTypeNames));
            }
        }

        /// <summary>
        /// Высота
        /// </summary>
        public double Height
        {
            get => _height;
            set
            {
                if (value.Equals(_height)) return;
                _height = value;
                OnPropertyChanged(nameof(Height));
            }
        }

        /// <summary>
        /// Смещение (снизу) отделочной стены от основания
        /// </summary>
        public double BottomOffset { get; internal set; }

        /// <summary>
        /// Признак того, что страйт отделочной стены --- верхний
        /// </summary>
        public bool IsTop
        {
            get => _isTop;
            // Only same-assembly code sets this. IsHeightEditable and IsActualHeightVisible are
            // derived from it, so both are refreshed here.
            internal set
            {
                if (value == _isTop)
                    return;
                _isTop = value;
                OnPropertyChanged(nameof(IsTop));
                OnPropertyChanged(nameof(IsHeightEditable));
                OnPropertyChanged(nameof(IsActualHeightVisible));
            }
        }

        public bool IsToRoomTop
        {
            get => _isToRoomTop;
            internal set
            {
                if (value == _isToRoomTop)
                    return;
                _isToRoomTop = value;
                OnPropertyChanged(nameof(IsToRoomTop));
                OnPropertyChanged(nameof(IsActualHeightVisible));
            }
        }

        public double ActualHeight
        {
            get => _actualHeight;
            // Changing ActualHeight does not rerun the validity check. Call
            // CheckIsValidFinishingWallType after setting it or IsToRoomTop.
            internal set
            {
                if (value.Equals(_actualHeight)) return;
                _actualHeight = value;
                OnPropertyChanged(nameof(ActualHeight));
            }
        }

        public bool IsHeightEditable => !IsTop;

        /// <summary>
        /// The actual height is shown only for a top part that does not reach the room top. IsTop
        /// true with IsToRoomTop false gives true.
        /// </summary>
        public bool IsActualHeightVisible => IsTop && !IsToRoomTop;

        public bool IsValidFinishingWallType { get; private set; }

        public string ValidationTooltip
        {
            get
            {
                // When the part does not reach the room top and has no positive actual height, the
                // tooltip text depends on IsTop. Otherwise one common text is used.
                if (!IsToRoomTop && ActualHeight <= 0)
                {
                    return IsTop ? Language.GetItem("t91") : Language.GetItem("t90");
                }

                return Language.GetItem("t26");
            }
        }

        public void CheckIsValidFinishingWallType()
        {
            // A valid part needs both a height condition and a found type. IsToRoomTop false with
            // ActualHeight 0 is invalid whatever the type. ActualHeight 2.5 with a type whose
            // IsNotFound is false is valid, and a null type is invalid.
            IsValidFinishingWallType = (IsToRoomTop || ActualHeight > 0) && FinishingTypeNameItem is { IsNotFound: false };
            OnPropertyChanged(nameof(IsValidFinishingWallType));
            OnPropertyChanged(nameof(ValidationTooltip));
        }

        /// <summary>
        /// Copies only the type, the type list (item by item, or null) and Height; BottomOffset,
        /// IsTop, IsToRoomTop and ActualHeight stay at their defaults. Setting the type on the copy
        /// therefore checks validity with ActualHeight 0 and IsToRoomTop false. This leaves the
        /// copy invalid until CheckIsValidFinishingWallType runs again.
        /// </summary>
        public FinishingPartItem Clone()
        {
            return new FinishingPartItem
            {
                FinishingTypeNameItem = FinishingTypeNameItem?.Clone(),
                FinishingWallTypeNames = FinishingWallTypeNames == null
                    ? null
                    : new ObservableCollection<TypeNameItem>(FinishingWallTypeNames.Select(item => item.Clone())),
                Height = Height
            };
        }
    }
}
