using System.ComponentModel;
#if NANOCAD
using Teigha.Colors;
using Teigha.DatabaseServices;
#else
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
#endif
using ModPlusAPI;
using ModPlusAPI.Models;
#if NANOCAD
using solnoriaSlope.Enum;
using solnoriaSlope.Model;
#else
using mpSlope.Enum;
using mpSlope.Model;
#endif

#if NANOCAD
namespace solnoriaSlope.Settings
#else
namespace mpSlope.Settings
#endif
{
    using ModPlusAPI.Abstractions;

    /// <summary>
    /// One named pattern configuration bound to the settings dialog; every setter raises
    /// PropertyChanged so the view model can refresh derived brushes and flags.
    /// </summary>
    public class PatternSettings : BaseConfiguration, ICloneable<PatternSettings>
    {
        private PatternType _patternType = PatternType.Standard;
        private PatternGroupingType _patternGroupingType = PatternGroupingType.None;
        private double _patternStep = 5;
        private double _bottomOffset = 5;
        private bool _bottomOffsetAbsolute = true;
        private double _shortMarkLength = 5;
        /// <summary>
        /// Absolute is false by default, unlike BottomOffset, so the short mark length of 5 starts
        /// out relative rather than in drawing units.
        /// </summary>
        private bool _shortMarkLengthAbsolute = false;
        /// <summary>
        /// Colour index 256 with ByLayer means the lines take the layer colour.
        /// </summary>
        private ColorData _mainLineColor = new ColorData(Color.FromColorIndex(ColorMethod.ByLayer, 256), null);
        private ColorData _secondaryLineColor = new ColorData(Color.FromColorIndex(ColorMethod.ByLayer, 256), null);
        private bool _moveToSetLayer = false;
        private string _layerName;
        private bool _maskNeeded = false;

        /// <inheritdoc />
        public PatternSettings Clone()
        {
            // Colours are cloned so that editing the copy's colour does not change the source; the
            // other members are value types or strings.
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

        public PatternType PatternType
        {
            get => _patternType;
            set
            {
                if (value == _patternType)
                    return;
                _patternType = value;
                OnPropertyChanged(nameof(PatternType));
            }
        }

        public PatternGroupingType PatternGroupingType
        {
            get => _patternGroupingType;
            set
            {
                if (value == _patternGroupingType)
                    return;
                _patternGroupingType = value;
                OnPropertyChanged(nameof(PatternGroupingType));
            }
        }

        /// <summary>
        /// Numeric setters have no equality check and always raise PropertyChanged, even for an
        /// unchanged value; no range is checked, so zero or negative steps pass through.
        /// </summary>
        public double PatternStep
        {
            get => _patternStep;
            set
            {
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

        public bool BottomOffsetAbsolute
        {
            get => _bottomOffsetAbsolute;
            set
            {
                if (value == _bottomOffsetAbsolute)
                    return;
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
                if (value == _shortMarkLengthAbsolute)
                    return;
                _shortMarkLengthAbsolute = value;
                OnPropertyChanged(nameof(ShortMarkLengthAbsolute));
            }
        }

        /// <summary>
        /// Reassigning the whole ColorData is what refreshes the preview brush; changing fields
        /// inside it raises nothing here.
        /// </summary>
        public ColorData MainLineColor
        {
            get => _mainLineColor;
            set
            {
                _mainLineColor = value;
                OnPropertyChanged(nameof(MainLineColor));
            }
        }

        public ColorData SecondaryLineColor
        {
            get => _secondaryLineColor;
            set
            {
                _secondaryLineColor = value;
                OnPropertyChanged(nameof(SecondaryLineColor));
            }
        }

        public bool MoveToSetLayer
        {
            get => _moveToSetLayer;
            set
            {
                if (value == _moveToSetLayer)
                    return;
                _moveToSetLayer = value;
                OnPropertyChanged(nameof(MoveToSetLayer));
            }
        }

        public string LayerName
        {
            get => _layerName;
            set
            {
                // String comparison is by value, so setting the same text again raises no
                // notification; null is allowed.
                if (value == _layerName)
                    return;
                _layerName = value;
                OnPropertyChanged(nameof(LayerName));
            }
        }

        public bool MaskNeeded
        {
            get => _maskNeeded;
            set
            {
                if (value == _maskNeeded)
                    return;
                _maskNeeded = value;
                OnPropertyChanged(nameof(MaskNeeded));
            }
        }
    }
}
