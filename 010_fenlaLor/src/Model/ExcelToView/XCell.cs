/*
 * Turns one spreadsheet cell into a snapshot for drawing: display text and font, rich-text runs,
 * alignment, wrapping, indent, borders, fill, merge span and pixel rectangle. Create reads a full
 * cell, while CreateForBorder records only address, borders and rectangle. The display string
 * comes from trying number and then date formatting with the cell's style, before falling back to
 * the library's formatted string. GetTextWidthInFeet measures that text with System.Drawing and
 * limits wrapped text to the cell.
 */
namespace fenlaLor.Model.ExcelToView
{
	using ClosedXML.Excel;
	using Enums;
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using Utils;

	public class XCell
	{
		public XTable XTable { get; private set; }
		public bool IsForBorderCreation { get; private set; }
		public XCellRectangle CellRectangle { get; private set; }
		public XText Text { get; private set; }
		public bool HasRichText { get; private set; }
		public string CellAddress { get; private set; }
		public int RowNumber { get; private set; }
		public int ColumnNumber { get; private set; }
		public IXLBorder Borders { get; private set; }
		public XFill Fill { get; private set; }
		public int Indent { get; private set; }
		public CellRepresentorHorizontalAlignment HorizontalAlignment { get; private set; }
		public CellRepresentorVerticalAlignment VerticalAlignment { get; private set; }
		public bool WrapText { get; private set; }
		public bool IsMerged { get; private set; }
		public int ColumnsCount { get; private set; }
		public int RowsCount { get; private set; }
		public int TextRotation { get; private set; }

		/// <summary>
		/// Filled only by Create when the cell has rich text, one entry per run; it stays empty
		/// otherwise.
		/// </summary>
		public List<XText> RichText { get; } = new List<XText>();

		/// <summary>
		/// Расчет ширины или высоты в футах с учетом максимальной ширины и жесткого перевода значения высоты в футы
		/// </summary>
		/// <param name="byWidth">true - по ширине, false - по высоте</param>
		public double GetTextWidthInFeet(bool byWidth, out bool widthByCell)
		{
			// Only the right edge of the measured bounds is used as the text extent; empty text
			// measures as an empty rectangle, giving 0.
			var rect = MeasureDisplayString();
			var width = rect.Right;
			if (byWidth)
			{
				if (WrapText && width > CellRectangle.Width)
				{
					widthByCell = true;
					var usefulWidthInPixels = CellRectangle.Width
						- 2 * XTable.TextMargin
						- XTable.GridLineWidth
						- (Indent * XTable.IndentWidth);
					return UnitConverters.ConvertPxToFt_Horizontal(usefulWidthInPixels);
				}

				widthByCell = false;
				return UnitConverters.ConvertPxToFt_Horizontal(width);
			}

			// Height mode compares the same measured right edge with the cell height; for wrapped
			// text that exceeds it, the cell height is returned instead.
			if (WrapText && width > CellRectangle.Height)
			{
				widthByCell = true;
				return UnitConverters.ConvertPxToFt_Vertical(CellRectangle.Height);
			}

			widthByCell = false;
			return UnitConverters.ConvertPxToFt_Vertical(width);
		}

		/// <summary>
		/// For a merged cell this tests the whole merge span, otherwise only the cell's own row and
		/// column. Example: a merge at row 2, column 3 spanning 2 rows and 3 columns covers rows
		/// 2–3 and columns 3–5.
		/// </summary>
		public bool InAdress(int rowNumber, int columnNumber)
		{
			if (IsMerged)
			{
				var maxColumnNumber = ColumnNumber + ColumnsCount - 1;
				var maxRowNumber = RowNumber + RowsCount - 1;
				return rowNumber >= RowNumber && rowNumber <= maxRowNumber && columnNumber >= ColumnNumber &&
					!(columnNumber > maxColumnNumber);
			}

			return RowNumber == rowNumber && ColumnNumber == columnNumber;
		}

		public override string ToString()
		{
			return IsForBorderCreation ? $"{CellAddress} IsForBorderCreation" : CellAddress;
		}

		public static XCell Create(
			IXLCell cell,
			XTable xTable,
			XCellRectangle cellRectangle,
			IXLRange mergeArea,
			int rowNumber,
			int columnNumber)
		{
			var xCell = new XCell
			{
				IsForBorderCreation = false,
				XTable = xTable,
				CellRectangle = cellRectangle,
				Indent = cell.Style.Alignment.Indent,
				VerticalAlignment = GetVerticalAlignment(cell.Style.Alignment.Vertical),
				WrapText = cell.Style.Alignment.WrapText,
				CellAddress = cell.Address.ToString(),
				TextRotation = cell.Style.Alignment.TextRotation,
				RowNumber = rowNumber,
				ColumnNumber = columnNumber
			};
			// Text must exist before the next line, because horizontal alignment inspects the
			// displayed string to decide on numeric right alignment.
			RetrieveValue(xCell, cell, xTable);
			xCell.HorizontalAlignment = GetHorizontalAlignment(cell, xCell.Text.Text);

			if (cell.HasRichText)
			{
				xCell.HasRichText = true;
				foreach (var rt in cell.GetRichText())
				{
					xCell.RichText.Add(new XText(rt, xTable));
				}
			}

			// The merge span is recorded only when a merge area is passed; a merged cell without
			// one is treated as a single cell. Borders come from the whole merge area, but fill
			// still comes from the cell itself.
			if (cell.IsMerged() && mergeArea != null)
			{
				xCell.ColumnsCount = mergeArea.ColumnCount();
				xCell.RowsCount = mergeArea.RowCount();
				xCell.IsMerged = true;
				xCell.Borders = mergeArea.Style.Border;
				xCell.Fill = new XFill(cell.Style.Fill, xTable);
			}
			else
			{
				xCell.IsMerged = false;
				xCell.Borders = cell.Style.Border;
				xCell.Fill = new XFill(cell.Style.Fill, xTable);
			}
			return xCell;
		}

		/// <summary>
		/// Border-only cells leave text, fill, alignment and merge data unset, so Text stays null
		/// and such cells cannot be measured as text.
		/// </summary>
		public static XCell CreateForBorder(
			IXLCell cell,
			XTable xTable,
			XCellRectangle cellRectangle,
			int rowNumber,
			int columnNumber)
		{
			return new XCell
			{
				IsForBorderCreation = true,
				XTable = xTable,
				CellAddress = cell.Address.ToString(),
				Borders = cell.Style.Border,
				CellRectangle = cellRectangle,
				RowNumber = rowNumber,
				ColumnNumber = columnNumber
			};
		}

		/// <summary>
		/// A non-empty cached value is tried as a number, then as a date, each with the cell's
		/// style, else used as is. Without one, numbers and dates are formatted by data type. Other
		/// values are read through GetValue and get the same number-then-date attempts before the
		/// library's formatted string.
		/// </summary>
		private static void RetrieveValue(XCell xCell, IXLCell cell, XTable xTable)
		{
			string value;
			if (!string.IsNullOrEmpty(cell.CachedValue.ToString()))
			{
				var sCachedValue = cell.CachedValue.ToString();
				if (ModPlusAPI.IO.String.TryToDouble(sCachedValue, out var dValue)
					&& TryGetFormattedNumber(dValue, cell.Style.NumberFormat, out var s))
				{
					value = s;
				}
				else if (DateTime.TryParse(sCachedValue, out var dateTime)
					&& TryGetFormattedDate(dateTime, cell.Style.DateFormat, out var s1))
				{
					value = s1;
				}
				else
				{
					value = sCachedValue;
				}
			}
			else
			{
				// TryGetValue skips cells typed Number whose value cannot be read as a double.
				if (cell.DataType == XLDataType.Number && cell.TryGetValue<double>(out _))
				{
					value = GetFormattedNumber(cell);
				}
				else if (cell.DataType == XLDataType.DateTime)
				{
					value = GetFormattedDate(cell);
				}
				else
				{
					var s = GetValue(cell);
					if (ModPlusAPI.IO.String.TryToDouble(s.ToString(), out var dValue)
						&& TryGetFormattedNumber(dValue, cell.Style.NumberFormat, out var s1))
					{
						value = s1;
					}
					else if (DateTime.TryParse(s.ToString(), out var dateTime)
						&& TryGetFormattedDate(dateTime, cell.Style.DateFormat, out var s2))
					{
						value = s2;
					}
					else
					{
						value = cell.GetFormattedString();
					}
				}
			}

			xCell.Text = new XText(value, cell.Style.Font, xTable);
		}

		/// <summary>
		/// Recalculates the formula before reading; if that throws for any reason, the last cached
		/// value is returned instead.
		/// </summary>
		private static object GetValue(IXLCell cell)
		{
			try
			{
				cell.InvalidateFormula();
				return cell.Value;
			}
			catch
			{
				return cell.CachedValue;
			}
		}

		/// <summary>
		/// An explicit format string wins; otherwise the built-in format id is mapped through
		/// GetFormat, and an unmapped id falls back to the library's formatted string.
		/// </summary>
		private static string GetFormattedNumber(IXLCell cell)
		{
			if (!string.IsNullOrEmpty(cell.Style.NumberFormat.Format))
				return cell.GetDouble().ToString(cell.Style.NumberFormat.Format);
			var f = GetFormat(cell.Style.NumberFormat.NumberFormatId);
			return !string.IsNullOrEmpty(f) ? cell.GetDouble().ToString(f) : cell.GetFormattedString();
		}

		/// <summary>
		/// Follows the same order as GetFormattedNumber but never throws: a format that .NET
		/// rejects is skipped, and false with an empty result means neither format applied.
		/// </summary>
		private static bool TryGetFormattedNumber(double value, IXLNumberFormatBase numberFormat, out string result)
		{
			if (!string.IsNullOrEmpty(numberFormat.Format))
			{
				if (TryToString(value, numberFormat.Format, out result))
					return true;
			}

			var f = GetFormat(numberFormat.NumberFormatId);
			if (!string.IsNullOrEmpty(f))
			{
				if (TryToString(value, f, out result))
					return true;
			}

			result = string.Empty;
			return false;
		}

		/// <summary>
		/// Date counterpart of GetFormattedNumber, using the date format's string or id.
		/// </summary>
		private static string GetFormattedDate(IXLCell cell)
		{
			if (!string.IsNullOrEmpty(cell.Style.DateFormat.Format))
				return cell.GetDateTime().ToString(cell.Style.DateFormat.Format);
			var f = GetFormat(cell.Style.DateFormat.NumberFormatId);
			return !string.IsNullOrEmpty(f) ? cell.GetDateTime().ToString(f) : cell.GetFormattedString();
		}

		private static bool TryGetFormattedDate(DateTime dateTime, IXLNumberFormatBase numberFormat, out string result)
		{
			if (!string.IsNullOrEmpty(numberFormat.Format))
			{
				if (TryToString(dateTime, numberFormat.Format, out result))
					return true;
			}

			var f = GetFormat(numberFormat.NumberFormatId);
			if (!string.IsNullOrEmpty(f))
			{
				if (TryToString(dateTime, f, out result))
					return true;
			}

			result = string.Empty;
			return false;
		}

		/// <summary>
		/// Maps a built-in format id to a .NET format string; any id not listed returns an empty
		/// string, which callers treat as no format.
		/// </summary>
		private static string GetFormat(int formatNumber)
		{
			switch (formatNumber)
			{
				case 0: return "G";
				case 1: return "0";
				case 2: return "0.00";
				case 3: return "#,##0";
				case 4: return "#,##0.00";
				case 9: return "0%";
				case 10: return "0.00%";
				case 11: return "0.00E+00";
				case 12: return "# ?/?";
				case 13: return "# ??/??";
				case 14: return "d/m/yyyy";
				case 15: return "d-mmm-yy";
				case 16: return "d-mmm";
				case 17: return "mmm-yy";
				case 18: return "h:mm tt";
				case 19: return "h:mm:ss tt";
				case 20: return "H:mm";
				case 21: return "H:mm:ss";
				case 22: return "m/d/yyyy H:mm";
				case 37: return "#,##0 ;(#,##0)";
				case 38: return "#,##0 ;[Red](#,##0)";
				case 39: return "#,##0.00;(#,##0.00)";
				case 40: return "#,##0.00;[Red](#,##0.00)";
				case 45: return "mm:ss";
				case 46: return "[h]:mm:ss";
				case 47: return "mmss.0";
				case 48: return "##0.0E+0";
				default: return string.Empty;
			}
		}

		/// <summary>
		/// Explicit alignments map one to one. Under the default, a value that parses as a number
		/// is right-aligned unless the cell is plain text without a formula; everything else stays
		/// General.
		/// </summary>
		private static CellRepresentorHorizontalAlignment GetHorizontalAlignment(IXLCell excelCell, string value)
		{
			switch (excelCell.Style.Alignment.Horizontal)
			{
				case XLAlignmentHorizontalValues.Center:
					return CellRepresentorHorizontalAlignment.Center;
				case XLAlignmentHorizontalValues.CenterContinuous:
					return CellRepresentorHorizontalAlignment.CenterAcrossSelection;
				case XLAlignmentHorizontalValues.Distributed:
					return CellRepresentorHorizontalAlignment.Distributed;
				case XLAlignmentHorizontalValues.Fill:
					return CellRepresentorHorizontalAlignment.Fill;
				case XLAlignmentHorizontalValues.Justify:
					return CellRepresentorHorizontalAlignment.Justify;
				case XLAlignmentHorizontalValues.Left:
					return CellRepresentorHorizontalAlignment.Left;
				case XLAlignmentHorizontalValues.Right:
					return CellRepresentorHorizontalAlignment.Right;
				default:
					if (ModPlusAPI.IO.String.TryToDouble(value, out _))
					{
						if (excelCell.DataType != XLDataType.Text || excelCell.HasFormula)
						{
							return CellRepresentorHorizontalAlignment.Right;
						}
					}

					return CellRepresentorHorizontalAlignment.General;
			}
		}

		private static CellRepresentorVerticalAlignment GetVerticalAlignment(XLAlignmentVerticalValues xlVerAlignment)
		{
			switch (xlVerAlignment)
			{
				case XLAlignmentVerticalValues.Bottom:
					return CellRepresentorVerticalAlignment.Bottom;
				case XLAlignmentVerticalValues.Distributed:
					return CellRepresentorVerticalAlignment.Distributed;
				case XLAlignmentVerticalValues.Justify:
					return CellRepresentorVerticalAlignment.Justify;
				case XLAlignmentVerticalValues.Top:
					return CellRepresentorVerticalAlignment.Top;
				default:
					return CellRepresentorVerticalAlignment.Center;
			}
		}

		private static bool TryToString(DateTime date, string format, out string result)
		{
			try
			{
				result = date.ToString(format);
				return true;
			}
			catch
			{
				result = string.Empty;
				return false;
			}
		}

		private static bool TryToString(double d, string format, out string result)
		{
			try
			{
				result = d.ToString(format);
				return true;
			}
			catch
			{
				result = string.Empty;
				return false;
			}
		}

		/// <summary>
		/// Uses a screen-based Graphics and a 1000 by 1000 layout box to get the bounds of the
		/// whole string in the cell's font, with trailing spaces counted.
		/// </summary>
		private RectangleF MeasureDisplayString()
		{
			if (string.IsNullOrEmpty(Text.Text))
				return RectangleF.Empty;
			using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
			{
				var sf = new StringFormat(StringFormat.GenericDefault);

				var rect = new RectangleF(0, 0, 1000, 1000);

				var ranges = new[] { new CharacterRange(0, Text.Text.Length) };

				sf.SetMeasurableCharacterRanges(ranges);
				sf.FormatFlags = StringFormatFlags.MeasureTrailingSpaces;
				var regions = graphics.MeasureCharacterRanges(Text.Text, Text.XFont.Font, rect, sf);
				rect = regions[0].GetBounds(graphics);

				return rect;
			}
		}
	}
}
