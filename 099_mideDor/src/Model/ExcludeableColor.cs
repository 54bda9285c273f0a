/*
 * Stores an RGB color as three serialized byte components, with a derived Color property for WPF
 * bindings; changing either side raises notifications for the other so bound views stay in step.
 */
using System.Windows.Media;
using System.Xml.Serialization;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace mideDor.Model
{
    /// <summary> Исключаемый цвет </summary>
#pragma warning disable CS0618
    public class ExcludeableColor : ObservableObject, ICloneable<ExcludeableColor>
#pragma warning restore CS0618
    {
        private byte _red;
        private byte _green;
        /// <summary>
        /// With red and green at zero, a new instance starts as pure blue (0, 0, 255).
        /// </summary>
        private byte _blue = 255;
        
        /// <summary> Цвет </summary>
        [XmlIgnore]
        public Color Color
        {
            // Built from the components on each read, so Color is never stored and cannot drift
            // from Red, Green and Blue; FromRgb always makes it fully opaque.
            get => Color.FromRgb(Red, Green, Blue);
            set
            {
                // Writes the fields directly and raises all four notifications itself, with no
                // equality check, so every assignment notifies even when the color is the same;
                // the incoming alpha is dropped.
                _red = value.R;
                _green = value.G;
                _blue = value.B;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Red));
                OnPropertyChanged(nameof(Green));
                OnPropertyChanged(nameof(Blue));
            }
        }

        /// <summary> Красная компонента </summary>
        public byte Red
        {
            get => _red; 
            set
            {
                if (_red == value) 
                    return;
                _red = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Color));
            }
        }

        /// <summary> Зеленая компонента </summary>
        public byte Green
        {
            get => _green; 
            set
            {
                if (_green == value) 
                    return;
                _green = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Color));
            }
        }

        /// <summary> Синяя компонента </summary>
        public byte Blue
        {
            get => _blue; 
            set
            {
                if (_blue == value) 
                    return;
                _blue = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Color));
            }
        }
        
        /// <inheritdoc />
        public ExcludeableColor Clone()
        {
            return (ExcludeableColor)MemberwiseClone();
        }
    }
}
