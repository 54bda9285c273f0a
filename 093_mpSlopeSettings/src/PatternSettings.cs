/*
 * Holds one named hatch-pattern configuration that the settings window edits and that can be
 * duplicated. Each property keeps a private backing field with a default and raises change
 * notification through the BaseConfiguration base, so bound controls and listeners learn of edits.
 * Clone builds an independent copy that gets its own color objects.
 */
using mpSlope.Enum;
using mpSlope.Model;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Models;

namespace mpSlope.Settings
{
    public class PatternSettings : BaseConfiguration, ICloneable<PatternSettings>
    {
        /// <summary>
        /// These defaults are what a newly constructed configuration starts with; Clone overwrites
        /// all of them from the source.
        /// </summary>
        private PatternType _patternType = PatternType.Standard;
        private PatternGroupingType _patternGroupingType = PatternGroupingType.None;
        private double _patternStep = 5;
        private double _bottomOffset = 5;
        private bool _bottomOffsetAbsolute = true;
        private double _shortMarkLength = 5;
        private bool _shortMarkLengthAbsolute = false;
        /// <summary>
        /// Color index 256 with ColorMethod.ByLayer is AutoCAD's ByLayer color, so both lines take
        /// their color from the layer until the user picks another.
        /// </summary>
        private ColorData _mainLineColor = new ColorData(Autodesk.AutoCAD.Colors.Color.FromColorIndex
            (Autodesk.AutoCAD.Colors.ColorMethod.ByLayer, 256));
        private ColorData _secondaryLineColor = new ColorData(Autodesk.AutoCAD.Colors.Color.FromColorIndex
            (Autodesk.AutoCAD.Colors.ColorMethod.ByLayer, 256));
        private bool _moveToSetLayer = false;
        /// <summary>
        /// Left null by default; because of the equality check in its setter, assigning null to a
        /// new instance raises no notification.
        /// </summary>
        private string _layerName;
        private bool _maskNeeded = false;

        public PatternType PatternType 
        { 
            get => _patternType;
            set
            {
                // The enum, bool and string setters skip notification when the value is unchanged,
                // so selecting the same item again fires no event.
                if (value == _patternType) return;
                _patternType = value;
                OnPropertyChanged(nameof(PatternType));
            }
        }

        public PatternGroupingType PatternGroupingType
        {
            get => _patternGroupingType;
            set
            {
                if (value == _patternGroupingType) return;
                _patternGroupingType = value;
                OnPropertyChanged(nameof(PatternGroupingType));
            }
        }
        
        public double PatternStep
        {
            get => _patternStep;
            set
            {
                // The numeric and color setters have no such check and notify on every assignment,
                // even when the same number is written again.
                _patternStep = value;
                OnPropertyChanged(nameof(PatternStep));
            }
        }

        public double BottomOffset 
        { 
            get => _bottomOffset;
            set
            {
                _bottomOffset = value;
                OnPropertyChanged(nameof(BottomOffset));
            }
        }

        /// <summary>
        /// Paired with BottomOffset; the flag is stored and notified separately, so toggling it
        /// does not change the offset value itself.
        /// </summary>
        public bool BottomOffsetAbsolute 
        {
            get => _bottomOffsetAbsolute;
            set
            {
                if (value == _bottomOffsetAbsolute) return;
                _bottomOffsetAbsolute = value;
                OnPropertyChanged(nameof(BottomOffsetAbsolute));
            }
        }

        public double ShortMarkLength
        {
            get => _shortMarkLength;
            set
            {
                _shortMarkLength = value;
                OnPropertyChanged(nameof(ShortMarkLength));
            }
        }

        public bool ShortMarkLengthAbsolute 
        { 
            get => _shortMarkLengthAbsolute;
            set
            {
                if (value == _shortMarkLengthAbsolute) return;
                _shortMarkLengthAbsolute = value;
                OnPropertyChanged(nameof(ShortMarkLengthAbsolute));
            }
        }

        public ColorData MainLineColor
        {
            get => _mainLineColor;
            set
            {
                // The incoming ColorData instance is stored as is, so later edits made inside that
                // object are not announced again by this setter.
                _mainLineColor = value;
                OnPropertyChanged(nameof(MainLineColor));
            }
        }

        /// <summary>
        /// Цвет вторичной линии.
        /// </summary>
        public ColorData SecondaryLineColor
        {
            get => _secondaryLineColor;
            set
            {
                _secondaryLineColor = value;
                OnPropertyChanged(nameof(SecondaryLineColor));
            }
        }

        /// <summary>
        /// Нужно ли переносить штриховку в указанный слой.
        /// </summary>
        public bool MoveToSetLayer
        {
            get => _moveToSetLayer;
            set
            {
                if (value == _moveToSetLayer) return;
                _moveToSetLayer = value;
                OnPropertyChanged(nameof(MoveToSetLayer));
            }
        }

        /// <summary>
        /// Имя слоя чертежа.
        /// </summary>
        public string LayerName
        {
            get => _layerName;
            set
            {
                if (value == _layerName) return;
                _layerName = value;
                OnPropertyChanged(nameof(LayerName));
            }
        }

        /// <summary>
        /// Нужна ли маскировка штриховки
        /// </summary>
        public bool MaskNeeded
        {
            get => _maskNeeded;
            set
            {
                if (value == _maskNeeded) return;
                _maskNeeded = value;
                OnPropertyChanged(nameof(MaskNeeded));
            }
        }

        /// <summary>
        /// Copies every property, including Id, Name and Description from the base. The two colors
        /// go through ColorData.Clone so the copy and the original do not share color instances,
        /// while the layer name string needs no copy. Because the object initializer runs the
        /// setters, the new instance raises change notifications while it is being filled, before
        /// anything can subscribe to it.
        /// </summary>
        public PatternSettings Clone()
        {
            return new PatternSettings
            {
                Id = Id,
                Name = Name,
                Description = Description,
                PatternType = PatternType,
                PatternGroupingType = PatternGroupingType,
                PatternStep = PatternStep,
                BottomOffset = BottomOffset,
                BottomOffsetAbsolute = BottomOffsetAbsolute,
                ShortMarkLength = ShortMarkLength,
                ShortMarkLengthAbsolute = ShortMarkLengthAbsolute,
                MainLineColor = MainLineColor.Clone(),
                SecondaryLineColor = SecondaryLineColor.Clone(),
                MoveToSetLayer = MoveToSetLayer,
                LayerName = LayerName,
                MaskNeeded = MaskNeeded
            };
        }
    }
}
