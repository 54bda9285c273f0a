/*
 * Pairs a theme color name with the color it resolves to in a workbook.
 */
namespace fenlaLor.Model.ExcelToView
{
	using ClosedXML.Excel;
	using System.Drawing;

	public class XThemeColor
	{
		public XThemeColor(XLThemeColor name, Color color)
		{
			Name = name;
			Color = color;
		}

		public XLThemeColor Name { get; }
		public Color Color { get; }
	}
}
