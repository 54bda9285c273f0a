/*
 * Holds the state shared by every cell built from one imported worksheet range: source names, the
 * range address, print scale, derived pixel metrics, the cell and picture lists, and the
 * workbook's theme colors. XCell, XFont and XFill read these values from the table passed to them,
 * so a table must exist before its cells are built.
 */
namespace fenlaLor.Model.ExcelToView
{
	using ClosedXML.Excel;
	using Enums;
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using Utils;

	public class XTable
	{
		public XTable(
			IXLWorksheet worksheet,
			ImportRange importRange,
			IXLRange range,
			IXLWorkbook workbook,
			string fileName,
			double scalingFactor,
			double printScale)
		{
			ExcelSheetName = worksheet.Name;
			SourceFileName = fileName;
			ImportRange = importRange;
			ImportRangeAddress = range.RangeAddress.ToString(XLReferenceStyle.A1);
			PrintScale = printScale;
			// Text margin, grid line and indent are pixel widths multiplied by both scaling factor
			// and print scale. For example, a 3 px margin at scaling 1.25 and print scale 0.8
			// stays 3 px.
			TextMargin = ExcelUtils.GetTextMarginInPixels(worksheet) * scalingFactor * PrintScale;
			GridLineWidth = 1 * scalingFactor * PrintScale;
			IndentWidth = ExcelUtils.GetIndentWidthInPixels(worksheet) * scalingFactor * PrintScale;

			// Both lists start empty; the constructor adds nothing to them.
			Cells = new List<XCell>();
			Pictures = new List<XPicture>();

			ThemeColors = new List<XThemeColor>();
			// Adds one entry per theme-color enum value, each resolved against this workbook's
			// theme.
			foreach (var c in Enum.GetValues(typeof(XLThemeColor)).OfType<XLThemeColor>())
			{
				ThemeColors.Add(new XThemeColor(c, GetByTheme(c, workbook)));
			}
		}

		public string ExcelSheetName { get; }
		public string SourceFileName { get; }
		public ImportRange ImportRange { get; }
		public string ImportRangeAddress { get; }
		public double PrintScale { get; }
		public double TextMargin { get; }
		public double GridLineWidth { get; }
		public double IndentWidth { get; }
		public List<XCell> Cells { get; }
		public List<XPicture> Pictures { get; }
		public List<XThemeColor> ThemeColors { get; }

		/// <summary>
		/// Any theme color not listed below resolves to black.
		/// </summary>
		private static Color GetByTheme(XLThemeColor themeColor, IXLWorkbook workbook)
		{
			switch (themeColor)
			{
				case XLThemeColor.Accent1:
					return workbook.Theme.Accent1.Color;
				case XLThemeColor.Accent2:
					return workbook.Theme.Accent2.Color;
				case XLThemeColor.Accent3:
					return workbook.Theme.Accent3.Color;
				case XLThemeColor.Accent4:
					return workbook.Theme.Accent4.Color;
				case XLThemeColor.Accent5:
					return workbook.Theme.Accent5.Color;
				case XLThemeColor.Accent6:
					return workbook.Theme.Accent6.Color;
				case XLThemeColor.Background1:
					return workbook.Theme.Background1.Color;
				case XLThemeColor.Background2:
					return workbook.Theme.Background2.Color;
				case XLThemeColor.FollowedHyperlink:
					return workbook.Theme.FollowedHyperlink.Color;
				case XLThemeColor.Hyperlink:
					return workbook.Theme.Hyperlink.Color;
				case XLThemeColor.Text1:
					return workbook.Theme.Text1.Color;
				case XLThemeColor.Text2:
					return workbook.Theme.Text2.Color;
				default:
					return Color.Black;
			}
		}
	}
}
