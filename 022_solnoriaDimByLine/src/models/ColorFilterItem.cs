/*
 * Filter entry for one colour, holding its display name and its red, green and blue bytes. Colours
 * from the drawing are turned into RGB on construction, with indexed colours going through the
 * palette. The bytes are stored in XML as a semicolon-separated string and shown in the window as
 * a brush, and equality and hashing use both the name and the bytes.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;
using Teigha.Colors;
using Color = Teigha.Colors.Color;

namespace solnoriaDimByLine.models
{
    /// <summary>
    /// Элемент фильтра по цвету
    /// </summary>
    public class ColorFilterItem : FilterItem
    {
        /// <summary>
        /// Holds exactly three bytes, or null when the colour has no RGB of its own.
        /// </summary>
        private byte[] _rgbColor = new byte[3];

        /// <summary>
        /// Инициализирует новый экземпляр
        /// </summary>
        public ColorFilterItem(Color color) : base(color.ColorNameForDisplay.Replace(',', '.'))
        {
            _rgbColor = GetRGBColor(color);
        }

        /// <summary>
        /// Инициализирует новый экземпляр
        /// </summary>
        public ColorFilterItem()
        {
        }
        
        /// <summary>RGB цвет</summary>
        [XmlIgnore]
        public byte[] RGBColor
        {
            get => _rgbColor;
            set
            {
                // Arrays of any other length are ignored and the old value is kept; null is
                // accepted.
                if (value != null && value.Length != 3)
                    return;

                _rgbColor = value;
            }
        }
        
        /// <summary>RGB цвет</summary>
        [XmlElement("RGBColor")]
        public string RGBColorString
        {
            // E.g. the bytes 255, 0 and 128 are written as 255;0;128.
            get => _rgbColor != null ? string.Join(";", _rgbColor) : null;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _rgbColor = null;
                }
                else
                {
                    // A string that is not exactly three byte values leaves the current colour
                    // unchanged.
                    string[] split = value.Split(';');
                    if (split.Length == 3 &&
                        byte.TryParse(split[0], out var r) &&
                        byte.TryParse(split[1], out var g) &&
                        byte.TryParse(split[2], out var b))
                    {
                        _rgbColor = new[] { r, g, b };
                    }
                }
            }
        }
        
        /// <summary>Цвет для отображения в окне</summary>
        [XmlIgnore]
        public Brush WindowColor
        {
            get
            {
                // A colour without RGB is shown as transparent.
                if (_rgbColor == null)
                    return new SolidColorBrush(System.Windows.Media.Colors.Transparent);

                return new SolidColorBrush(System.Windows.Media.Color.FromRgb(_rgbColor[0], _rgbColor[1], _rgbColor[2]));
            }
        }
        
        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (!(obj is ColorFilterItem cti))
                return false;

            return cti.Name == Name && cti.RGBColor.SequenceEqual(RGBColor);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Starts from 21, adds the name hash, then folds in each byte as hash * 23 + byte,
            // using the same fields that Equals compares.
            int hash = 21;
            hash += Name?.GetHashCode() ?? 0;
            if (RGBColor != null)
            {
                foreach (byte b in RGBColor)
                    hash = hash * 23 + b.GetHashCode();
            }

            return hash;
        }
        
        /// <inheritdoc />
        public override FilterItem Clone()
        {
            // The default constructor sets IsSaved, so the source values are assigned afterwards.
            // IsSaved is assigned after IsEnabled, so it ends as in the source even when setting
            // IsEnabled changes it. The clone gets the same byte array instance as the source.
            return new ColorFilterItem()
            {
                Name = Name,
                IsEnabled = IsEnabled,
                ExistsInCurrentDocument = ExistsInCurrentDocument,
                IsSaved = IsSaved,
                RGBColor = _rgbColor
            };
        }

        private byte[] GetRGBColor(Color color)
        {
            if (!color.IsByAci)
                return new[]
                {
                    color.Red,
                    color.Green,
                    color.Blue
                };

            // An indexed colour is turned into RGB through the palette; LookUpRgb packs red in
            // bits 16-23, green in 8-15 and blue in 0-7. Index 256 (by layer) does not fit in a
            // byte and has no RGB of its own.
            if (color.ColorIndex > byte.MaxValue)
                return null;

            byte index = Convert.ToByte(color.ColorIndex);
            int val = EntityColor.LookUpRgb(index);
            // Example: a packed 0xFF8000 splits into red 255, green 128 and blue 0.
            long b = val & 0xff;
            long green = (val & 0xff00) >> 8;
            long r = val >> 16;
            return new[] { (byte)r, (byte)green, (byte)b };
        }
    }
}
