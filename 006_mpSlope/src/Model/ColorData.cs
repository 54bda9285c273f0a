namespace mpSlope.Model;

using System;
using Autodesk.AutoCAD.Colors;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

/// <summary>
/// Color data
/// </summary>
public class ColorData : ObservableObject, ICloneable<ColorData>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ColorData"/> class.
    /// </summary>
    public ColorData()
    {
        // The default color is white, given as RGB, with no book name or original method.
        Color color = Color.FromColor(System.Drawing.Color.White);
        ColorNameForDisplay = color.ColorNameForDisplay;
        ColorName = string.Empty;
        ColorBookName = string.Empty;
        OrigColorMethod = ColorMethod.None;
        ColorIndex = color.ColorIndex;
        Red = color.Red;
        Green = color.Green;
        Blue = color.Blue;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ColorData"/> class.
    /// </summary>
    /// <param name="color">Color</param>
    /// <param name="name">ColorNameForDisplay</param>
    public ColorData(Color color, string? name = null)
    {
        ColorNameForDisplay = name ?? color.ColorNameForDisplay;
        ColorName = color.ColorName;
        ColorBookName = color.BookName;
        OrigColorMethod = color.ColorMethod;
        ColorIndex = color.ColorIndex;
        Red = color.Red;
        Green = color.Green;
        Blue = color.Blue;
        // For index colors, the stored RGB is replaced by the value looked up from the index.
        if (color.IsByAci && color.ColorIndex <= byte.MaxValue)
        {
            byte index = Convert.ToByte(color.ColorIndex);
            long rgb = EntityColor.LookUpRgb(index);
            // Red is read from the low byte and assigned to Blue, and the high byte goes to Red.
            // The byte order is swapped.
            long r = rgb & 255L;
            long g = (rgb & 65280L) >> 8;
            long b = rgb >> 16;
            Red = (byte)b;
            Green = (byte)g;
            Blue = (byte)r;
        }
    }

    /// <summary>
    /// Gets window color brush
    /// </summary>
    public System.Windows.Media.Brush WindowColor
        => new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color
            .FromRgb(Red, Green, Blue));

    /// <summary>
    /// Color name for display in window
    /// </summary>
    public string ColorNameForDisplay { get; set; }

    /// <summary>
    /// Gets or sets color name
    /// <para>Example: Pantone Burgundy C</para>
    /// </summary>
    public string ColorName { get; set; }

    /// <summary>
    /// Gets or sets color book name
    /// <para>Example: PANTONE+ Solid Coated</para>
    /// </summary>
    public string ColorBookName { get; set; }

    /// <summary>
    /// Gets or sets orig color method for support AutoCAD color
    /// When created from ColorDlg
    /// </summary>
    public ColorMethod OrigColorMethod { get; set; }

    /// <summary>
    /// Gets or sets color index
    /// </summary>
    public int ColorIndex { get; set; }

    /// <summary>
    /// Gets or sets color red part
    /// </summary>
    public byte Red { get; set; }

    /// <summary>
    /// Gets or sets color green part
    /// </summary>
    public byte Green { get; set; }

    /// <summary>
    /// Gets or sets color blue part
    /// </summary>
    public byte Blue { get; set; }

    /// <summary>
    /// Get color by current data
    /// </summary>
    /// <returns>Color</returns>
    public Color GetColor()
    {
        // A book color is used only when both names are set and the lookup succeeds. Otherwise the
        // code falls through.
        if (!string.IsNullOrWhiteSpace(ColorName) &&
            !string.IsNullOrWhiteSpace(ColorBookName) && TryGetBookColor(out var bookColor))
        {
            return bookColor;
        }

        if (OrigColorMethod is ColorMethod.ByAci or ColorMethod.ByBlock or ColorMethod.ByLayer)
        {
            // Index 0 means ByBlock and index 256 means ByLayer, whatever the original method was.
            if (ColorIndex == 0)
                return Color.FromColorIndex(ColorMethod.ByBlock, (short)ColorIndex);
            if (ColorIndex == 256)
                return Color.FromColorIndex(ColorMethod.ByLayer, (short)ColorIndex);
            return Color.FromColorIndex(ColorMethod.ByAci, (short)ColorIndex);
        }

        // Any other method is rebuilt from the stored RGB.
        return Color.FromRgb(Red, Green, Blue);
    }

    private bool TryGetBookColor(out Color bookColor)
    {
        try
        {
            bookColor = Color.FromNames(ColorName, ColorBookName);
            return true;
        }
        catch
        {
            bookColor = null!;
            return false;
        }
    }

    /// <inheritdoc/>
    public override bool Equals(object? obj)
    {
        if (obj is not ColorData colorData)
        {
            return false;
        }

        // Only RGB and the two names are compared. The method, index and book name are ignored.
        // GetHashCode is not overridden.
        return Red.Equals(colorData.Red) &&
               Green.Equals(colorData.Green) &&
               Blue.Equals(colorData.Blue) &&
               ColorName.Equals(colorData.ColorName) &&
               ColorNameForDisplay.Equals(colorData.ColorNameForDisplay);
    }

    public ColorData Clone()
    {
        return new ColorData
        {
            ColorNameForDisplay = ColorNameForDisplay,
            ColorName = ColorName,
            ColorBookName = ColorBookName,
            OrigColorMethod = OrigColorMethod,
            ColorIndex = ColorIndex,
            Red = Red,
            Green = Green,
            Blue = Blue
        };
    }
}
