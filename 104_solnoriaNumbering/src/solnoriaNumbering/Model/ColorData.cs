using System;
using System.Windows.Media;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using Teigha.Colors;
using Color = Teigha.Colors.Color;

namespace solnoriaNumbering.Model;

/// <summary>
/// Данные цвета примитивов для выбора в фильтре
/// </summary>
public class ColorData : ObservableObject, IWindowData, ICloneable<ColorData>
{
    private bool? _isChecked;
    private bool _isVisible;

    /// <summary>
    /// Белый цвет (и основа для копии)
    /// </summary>
    public ColorData()
    {
        var color = Color.FromColor(System.Drawing.Color.White);
        Name = color.ColorNameForDisplay;
        ColorName = string.Empty;
        ColorIndex = color.ColorIndex;
        IsChecked = false;
        Red = color.Red;
        Green = color.Green;
        Blue = color.Blue;
    }

    public ColorData(Color color, string name, bool isChecked)
    {
        Name = name;
        ColorName = color.ColorName;
        ColorIndex = color.ColorIndex;
        IsChecked = isChecked;
        Red = color.Red;
        Green = color.Green;
        Blue = color.Blue;

        // An index colour keeps no RGB of its own: the swatch takes it from the index table,
        // packed as 0xRRGGBB.
        if (color.IsByAci && color.ColorIndex <= byte.MaxValue)
        {
            long colorsValue = EntityColor.LookUpRgb(Convert.ToByte(color.ColorIndex));
            Red = (byte)(colorsValue >> 16);
            Green = (byte)((colorsValue & 0xFF00) >> 8);
            Blue = (byte)(colorsValue & 0xFF);
        }
    }

    /// <summary>
    /// Образец цвета в окне
    /// </summary>
    public Brush WindowColor => new SolidColorBrush(System.Windows.Media.Color.FromRgb(Red, Green, Blue));

    /// <summary>
    /// Имя для показа (по слою, по блоку, индекс или RGB)
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Имя цвета (есть только у именованных цветов)
    /// </summary>
    public string ColorName { get; set; }

    public int ColorIndex { get; set; }

    public byte Red { get; set; }

    public byte Green { get; set; }

    public byte Blue { get; set; }

    public bool? IsChecked
    {
        get => _isChecked;
        set
        {
            _isChecked = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Не скрыт поиском в окне
    /// </summary>
    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            _isVisible = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Равны цвета с одними составляющими и именами; отметка и индекс не сравниваются
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is ColorData other &&
               Red == other.Red &&
               Green == other.Green &&
               Blue == other.Blue &&
               ColorName == other.ColorName &&
               Name == other.Name;
    }

    public override int GetHashCode() => HashCode.Combine(Red, Green, Blue, ColorName, Name);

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
