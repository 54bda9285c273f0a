/*
 * Filter entry for an AutoCAD colour, named after the colour's display name with commas turned
 * into dots. The colour is kept as a three-byte RGB array, or null when no RGB is known. XML
 * carries that array only through RGBColorString in the form "r;g;b", while RGBColor and
 * WindowColor are skipped. WindowColor gives a WPF brush, which is transparent for null. Equals
 * and GetHashCode both use the name plus the byte contents, so they agree for equal items.
 */
namespace mpDimByLine.models
{
    using System;
    using System.Linq;
    using System.Xml.Serialization;
    using Autodesk.AutoCAD.Colors;
    using ModPlusAPI;

    /// <summary>
    /// Цвет для фильтрации примитивов
    /// </summary>
    public class ColorFilterItem : FilterItem
    {
        /// <summary>
        /// Null stands for "no RGB", as for a by-layer index or an empty serialized string.
        /// </summary>
        private byte[] _rgbColor = new byte[3];

        /// <inheritdoc />
        /// <summary>Инициализирует новый экземпляр класса ColorFilterItem</summary>
        public ColorFilterItem(Color color)
            : base(color.ColorNameForDisplay.Replace(',', '.'))
        {
            _rgbColor = GetRGBColor(color);
        }

        /// <inheritdoc />
        /// <summary>Цвет фильтра</summary>
        public ColorFilterItem()
        {
        }

        /// <summary>Найтройки цвета</summary>
        [XmlIgnore]
        public byte[] RGBColor
        {
            get => _rgbColor;
            set
            {
                // Arrays whose length is not three are silently ignored and keep the old value.
                // Null is accepted.
                if (value != null && value.Length != 3)
                {
                    return;
                }

                _rgbColor = value;
            }
        }

        /// <summary>Строковое представление цвета</summary>
        [XmlElement("RGBColor")]
        public string RGBColorString
        {
            // For example, {255, 0, 0} serializes as "255;0;0".
            get => _rgbColor != null ? string.Join(";", _rgbColor) : null;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _rgbColor = null;
                }
                else
                {
                    // Malformed input such as "255;0" or "300;0;0" fails the checks and leaves the
                    // current colour unchanged.
                    var strC = value.Split(';');
                    if (strC.Length == 3 &&
                        byte.TryParse(strC[0], out var r) &&
                        byte.TryParse(strC[1], out var g) &&
                        byte.TryParse(strC[2], out var b))
                    {
                        _rgbColor = new byte[] { r, g, b };
                    }
                }
            }
        }

        /// <summary>Цвет для отображения</summary>
        [XmlIgnore]
        public System.Windows.Media.Brush WindowColor
        {
            get
            {
                if (_rgbColor == null)
                {
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                }

                return new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(_rgbColor[0], _rgbColor[1], _rgbColor[2]));
            }
        }

        /// <summary>Determines whether the specified object is equal to the current object.</summary>
        /// <returns>true if the specified object  is equal to the current object; otherwise, false.</returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj)
        {
            if (!(obj is ColorFilterItem other))
            {
                return false;
            }

            // Colours match when both are the same reference, including both null, or hold the
            // same bytes in order.
            return other.Name == Name &&
                   (other.RGBColor == RGBColor ||
                    (other.RGBColor != null && RGBColor != null && other.RGBColor.SequenceEqual(RGBColor)));
        }

        public override int GetHashCode()
        {
            // Example: with a name hash h and bytes {1, 2, 3}, the result is ((21 + h) × 23 + 1) ×
            // 23 + 2, then × 23 + 3, with overflow wrapping.
            var hashcode = 21;
            hashcode += Name?.GetHashCode() ?? 0;
            if (RGBColor != null)
            {
                foreach (var c in RGBColor)
                {
                    hashcode = (hashcode * 23) + c.GetHashCode();
                }
            }

            return hashcode;
        }

        public override FilterItem Clone()
        {
            // IsSaved is assigned after IsEnabled. The IsEnabled setter forces IsSaved to true, so
            // the later assignment copies the original's saved flag exactly.
            return new ColorFilterItem { Name = Name, IsEnabled = IsEnabled, ExistsInCurrentDocument = ExistsInCurrentDocument, IsSaved = IsSaved, RGBColor = _rgbColor };
        }

        private byte[] GetRGBColor(Color color)
        {
            // True colours carry their own components. Only ACI colours need a palette lookup.
            if (!color.IsByAci)
            {
                return new byte[] { color.Red, color.Green, color.Blue };
            }

            // ACI indices are 0..256; 256 (by layer) does not fit in a byte and has no RGB of its own.
            if (color.ColorIndex > byte.MaxValue)
            {
                return null;
            }

            // The index is at most 255 here, so the byte conversion cannot overflow.
            var aci = Convert.ToByte(color.ColorIndex);
            var rgb = EntityColor.LookUpRgb(aci);
            // LookUpRgb packs the colour as 0xRRGGBB. For example, 0xFF8000 unpacks to r = 255, g
            // = 128 and b = 0.
            byte b = (byte)(rgb & 0xFF);
            byte g = (byte)((rgb & 0xFF00) >> 8);
            byte r = (byte)((rgb & 0xFF0000) >> 16);

            return new[] { r, g, b };
        }
    }
}
