using System;
using System.Windows.Media;
using Autodesk.AutoCAD.Colors;
using Color = Autodesk.AutoCAD.Colors.Color;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace mpNumbering.Model
{
    /// <summary>
    /// Данные для выбора цвета примитива
    /// </summary>
    public class ColorData : ObservableObject, IWindowData, ICloneable<ColorData>
    {
        private bool? _isChecked;
        private bool _isVisible;

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="ColorData"/>
        /// </summary>
        public ColorData()
        {
            // Starts as white; the parameterless constructor is also what Clone uses before
            // copying every field over.
            var color = Color.FromColor(System.Drawing.Color.White);
            Name = color.ColorNameForDisplay; // По умолчанию устанавливается белый
            // Empty rather than null so that Equals can call ColorName.Equals without a null
            // check.
            ColorName = string.Empty;
            ColorIndex = color.ColorIndex;
            IsChecked = false;
            Red = color.Red;
            Green = color.Green;
            Blue = color.Blue;
        }

        /// <summary>
        /// Цвет
        /// </summary>
        public ColorData(Color color, string name, bool isChecked)
        {
            Name = name;
            ColorName = color.ColorName;
            ColorIndex = color.ColorIndex;
            IsChecked = isChecked;
            Red = color.Red;
            Green = color.Green;
            Blue = color.Blue;
            // ACI colours have no RGB of their own here, so the swatch takes its components from
            // the ACI lookup table instead of the Red/Green/Blue read above.
            // Index 256 (by layer) has no entry in the lookup table and keeps the components above.
            if (color.IsByAci && color.ColorIndex <= byte.MaxValue)
            {
                byte colorIndex = Convert.ToByte(color.ColorIndex);
                long colorsValue = EntityColor.LookUpRgb(colorIndex);
                // LookUpRgb packs the colour as 0xRRGGBB; e.g. 0xFF8000 gives red 255, green 128,
                // blue 0.
                long blue = colorsValue & 0xFF;
                long green = (colorsValue & 0xFF00) >> 8;
                long red = colorsValue >> 16;
                Red = (byte)red;
                Green = (byte)green;
                Blue = (byte)blue;
            }
        }

        /// <summary>Цвет окна</summary>
        public Brush WindowColor =>
            new SolidColorBrush(System.Windows.Media.Color.FromRgb(Red, Green, Blue));

        /// <summary>
        /// Имя (Цвет по слою и т.д.)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Имя цвета (не для всех, а только для именованных, например, белый)
        /// </summary>
        public string ColorName { get; set; }

        /// <summary>Индекс цвета</summary>
        public int ColorIndex { get; set; }

        /// <summary>Красная составляющая цвета</summary>
        public byte Red { get; set; }

        /// <summary>Зеленая составляющая цвета</summary>
        public byte Green { get; set; }

        /// <summary>Синия составляющая цвета</summary>
        public byte Blue { get; set; }

        /// <summary>Выбран</summary>
        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        /// <summary>Элемент видимый (не скрыт поиском)</summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>Сравнивается с текущим экземпляром</summary>
        public override bool Equals(object obj)
        {
            // ColorIndex and IsChecked take no part in equality; two entries with the same RGB and
            // names are equal. GetHashCode is not overridden, so hashed collections will not
            // honour this.
            if (!(obj is ColorData anotherColorData))
                return false;
            return
                Red.Equals(anotherColorData.Red) &&
                Green.Equals(anotherColorData.Green) &&
                Blue.Equals(anotherColorData.Blue) &&
                ColorName.Equals(anotherColorData.ColorName) &&
                Name.Equals(anotherColorData.Name);
        }

        /// <summary>
        /// A new instance from the parameterless constructor, with every stored field copied over
        /// it; IsVisible is not copied and stays false.
        /// </summary>
        public ColorData Clone()
        {
            return new ColorData
            {
                Name = Name,
                ColorName = ColorName,
                ColorIndex = ColorIndex,
                IsChecked = IsChecked,
                Red = Red,
                Green = Green,
                Blue = Blue
            };
        }
    }
}
