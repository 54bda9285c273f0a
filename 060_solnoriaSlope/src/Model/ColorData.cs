/*
 * Holds a CAD colour in editable form for a WPF view and rebuilds a CAD colour from it. The
 * constructor that takes a colour copies its names, method, index and components; for indexed
 * colours it replaces the components with palette values so WindowColor can paint a preview.
 * GetColor goes the other way: it prefers a colour-book colour, then an index-based colour, then
 * plain RGB.
 */
using System;
using System.Windows.Media;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using Teigha.Colors;
using Color = Teigha.Colors.Color;

namespace solnoriaSlope.Model;

public class ColorData : ObservableObject, ICloneable<ColorData>
{
	/// <summary>
	/// Defaults to white with empty book names and method None, so GetColor returns an RGB colour
	/// built from white's components.
	/// </summary>
	public ColorData()
	{
		var color = Color.FromColor(System.Drawing.Color.White);

		ColorNameForDisplay = color.ColorNameForDisplay;
		ColorName = string.Empty;
		ColorBookName = string.Empty;
		OrigColorMethod = ColorMethod.None;
		ColorIndex = color.ColorIndex;
		Red = color.Red;
		Green = color.Green;
		Blue = color.Blue;
	}

	public ColorData(Color color, string name = null)
	{
		ColorNameForDisplay = name ?? color.ColorNameForDisplay;
		ColorName = color.ColorName;
		ColorBookName = color.BookName;
		OrigColorMethod = color.ColorMethod;
		ColorIndex = color.ColorIndex;
		Red = color.Red;
		Green = color.Green;
		Blue = color.Blue;
		// For ACI colours the RGB fields are replaced by the index's palette value, so the preview
		// brush shows the real colour.
		// Index 256 (by layer) has no entry in the lookup table and keeps the components above.
		if (color.IsByAci && color.ColorIndex <= byte.MaxValue)
		{
			// The guard above keeps the index within 0..255, so the byte conversion cannot
			// overflow.
			var index = Convert.ToByte(color.ColorIndex);
			var rgb = EntityColor.LookUpRgb(index);
			// The looked-up value packs red, green and blue into its low three bytes; for example
			// 0x00FF8000 gives red 255, green 128, blue 0.
			var blue = rgb & 0xff;
			var green = (rgb & 0xff00) >> 8;
			var red = rgb >> 16 & 0xff;
			Red = (byte)red;
			Green = (byte)green;
			Blue = (byte)blue;
		}
	}

	/// <summary>
	/// A new brush is built on each read from the current components.
	/// </summary>
	public Brush WindowColor => new SolidColorBrush(System.Windows.Media.Color.FromRgb(Red, Green, Blue));

	public string ColorNameForDisplay { get; set; }

	/// <summary>
	/// Name of color defined in acad book
	/// </summary>
	public string ColorName { get; set; }

	/// <summary>
	/// Schema name of acad book
	/// </summary>
	public string ColorBookName { get; set; }

	public ColorMethod OrigColorMethod { get; set; }

	/// <summary>
	/// Index of color
	/// </summary>
	public int ColorIndex { get; set; }

	public byte Red { get; set; }

	public byte Green { get; set; }

	public byte Blue { get; set; }

	public Color GetColor()
	{
		if (!string.IsNullOrWhiteSpace(ColorName) &&
		    !string.IsNullOrWhiteSpace(ColorBookName) &&
		    TryGetBookColor(out var color))
		    return color;

		// Index 0 maps to ByBlock and 256 to ByLayer; any other index becomes an ACI colour, even
		// when the original method was ByLayer or ByBlock. Every other method rebuilds the colour
		// from RGB.
		switch (OrigColorMethod)
		{
			case ColorMethod.ByLayer or ColorMethod.ByBlock or ColorMethod.ByAci:
				if (ColorIndex == 0)
					return Color.FromColorIndex(ColorMethod.ByBlock, (short)ColorIndex);
				if (ColorIndex == 256)
					return Color.FromColorIndex(ColorMethod.ByLayer, (short)ColorIndex);
				return Color.FromColorIndex(ColorMethod.ByAci, (short)ColorIndex);
			default:
				return Color.FromRgb(Red, Green, Blue);
		}
	}

	/// <summary>
	/// Any exception from the name lookup is swallowed and reported as false, so GetColor falls
	/// back to index or RGB.
	/// </summary>
	private bool TryGetBookColor(out Color bookColor)
	{
		try
		{
			bookColor = Color.FromNames(ColorName, ColorBookName);
			return true;
		}
		catch
		{
			// ignore
		}

		bookColor = null;
		return false;
	}

	/// <summary>
	/// Index, book name and colour method take no part in the comparison.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (obj is not ColorData colorData)
			return false;

		return Red.Equals(colorData.Red)
		       && Green.Equals(colorData.Green)
		       && Blue.Equals(colorData.Blue)
		       && ColorName.Equals(colorData.ColorName)
		       && ColorNameForDisplay.Equals(colorData.ColorNameForDisplay);
	}

	public ColorData Clone()
	{
		return new()
		{
			ColorNameForDisplay = ColorNameForDisplay,
			ColorName = ColorName,
			ColorBookName = ColorBookName,
			OrigColorMethod = OrigColorMethod,
			ColorIndex = ColorIndex,
			Red = Red,
			Green = Green,
			Blue = Blue,
		};
	}
}
