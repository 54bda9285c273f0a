/*
 * Captures a cell fill's pattern type and its background color, converted to a System.Drawing
 * color through ColorUtils with the table.
 */
namespace fenlaLor.Model.ExcelToView
{
	using ClosedXML.Excel;
	using System.Drawing;
	using Utils;

	public class XFill
	{
		public XFill(IXLFill xlFill, XTable xTable)
		{
			PatternType = xlFill.PatternType;
			BackgroundColor = ColorUtils.Convert(xlFill.BackgroundColor, xTable, false);
		}

		public XLFillPatternValues PatternType { get; }
		public Color BackgroundColor { get; }
	}
}
