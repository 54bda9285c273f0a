/*
 * Copies a spreadsheet font's name, styles and color, and builds a matching System.Drawing font
 * for measuring text. The size is first multiplied by the table's print scale in points, then
 * converted to pixels.
 */
namespace fenlaLor.Model.ExcelToView
{
	using ClosedXML.Excel;
	using System.Drawing;
	using System.Linq;
	using Utils;

	public class XFont
	{
		public XFont(IXLFontBase excelFont, XTable xTable)
		{
			Name = excelFont.FontName;
			Size = excelFont.FontSize * xTable.PrintScale;
			Color = ColorUtils.Convert(excelFont.FontColor, xTable, true);
			Bold = excelFont.Bold;
			Italic = excelFont.Italic;
			Strike = excelFont.Strikethrough;
			VerticalAlignment = excelFont.VerticalAlignment;
			Underline = excelFont.Underline != XLFontUnderlineValues.None;
			// Built once here, so later changes to Name, Size or the style flags do not rebuild
			// Font.
			Font = new Font(
				GetFontFamily(Name),
				(float)UnitConverters.ConvertPtToPx_Vertical(Size),
				GetFontStyle(),
				GraphicsUnit.Pixel);
		}

		public string Name { get; set; }
		public double Size { get; set; }
		public Color Color { get; }
		public bool Bold { get; set; }
		public bool Italic { get; set; }
		public bool Strike { get; set; }
		public bool Underline { get; set; }
		public Font Font { get; set; }
		public XLFontVerticalTextAlignmentValues VerticalAlignment { get; }

		/// <summary>
		/// Matches installed families by exact, case-sensitive name; when none matches, the
		/// installed family named Calibri is used.
		/// </summary>
		private static FontFamily GetFontFamily(string fontName)
		{
			foreach (var ff in FontFamily.Families)
			{
				if (ff.Name.Equals(fontName))
					return ff;
			}

			return FontFamily.Families.First(ff => ff.Name.Equals("Calibri"));
		}

		/// <summary>
		/// Combines the four flags into one style; for example, bold with underline gives Bold |
		/// Underline.
		/// </summary>
		private FontStyle GetFontStyle()
		{
			var fontStyle = FontStyle.Regular;
			if (Bold)
				fontStyle |= FontStyle.Bold;
			if (Italic)
				fontStyle |= FontStyle.Italic;
			if (Strike)
				fontStyle |= FontStyle.Strikeout;
			if (Underline)
				fontStyle |= FontStyle.Underline;
			return fontStyle;
		}
	}
}
