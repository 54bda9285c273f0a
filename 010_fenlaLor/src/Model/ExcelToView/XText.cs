/*
 * Holds a run of display text with its font, taken from either a rich-text run or a plain string.
 * It turns the font's cap height into a text height in millimetres and feet. Windows line breaks
 * are reduced to a single carriage return.
 */
namespace fenlaLor.Model.ExcelToView
{
	using ClosedXML.Excel;
	using RenbeRia.Utils;
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Media;
	using Utils;

	public class XText
	{
		public XText(IXLRichString xlRichString, XTable xTable)
		{
			Text = xlRichString.Text.Replace("\r\n", "\r");
			XFont = new XFont(xlRichString, xTable);
		}

		public XText(string text, IXLFont font, XTable xTable)
		{
			Text = text.Replace("\r\n", "\r");
			XFont = new XFont(font, xTable);
		}

		public string Text { get; }

		public XFont XFont { get; }

		/// <summary>
		/// Returns false for null, empty or whitespace text, or for a font of size zero.
		/// </summary>
		public bool CanCreateTextNote()
		{
			if (string.IsNullOrWhiteSpace(Text))
				return false;
			if (XFont.Font.Size == 0)
				return false;
			return true;
		}

		public double GetTextHeightInFeet(out double heightInMm)
		{
			var pixels = CalculateFontHeightInPixels();
			// Millimetres are rounded to two places, with midpoints rounded away from zero, before
			// conversion, and the rounded value is also returned.
			heightInMm = Math.Round(UnitConverters.ConvertPxToMm_Vertical(pixels), 2, MidpointRounding.AwayFromZero);
			return heightInMm.MmToFt();
		}

		private double CalculateFontHeightInPixels()
		{
			var emHeight = XFont.Font.FontFamily.GetEmHeight(XFont.Font.Style);
			var fontFamily = new FontFamily(XFont.Font.Name);
			var fontStyle = FontStyles.Normal;
			if(XFont.Font.Italic)
				fontStyle = FontStyles.Italic;
			var fontWeight = FontWeights.Normal;
			if(XFont.Font.Bold)
				fontWeight = FontWeights.Bold;
			var fontStretch = FontStretches.Normal;

			var typeface = new Typeface(fontFamily, fontStyle, fontWeight, fontStretch);
			var formattedText = new FormattedText(
				Text,
				CultureInfo.GetCultureInfo("en-us"),
				FlowDirection.LeftToRight,
				typeface,
				emHeight,
				Brushes.Black);
			var baseLine = formattedText.Baseline;
			var bottomOfCapsRelativeToTop = baseLine + typeface.CapsHeight * emHeight;
			var capsHeight = bottomOfCapsRelativeToTop - baseLine;
			// The baseline terms cancel, so the result is the pixel font size times the typeface's
			// cap-height ratio; for example, 20 px with a ratio of 0.7 gives 14 px.
			var fontHeight = XFont.Font.Size * capsHeight / emHeight;
			return fontHeight;
		}
	}
}
