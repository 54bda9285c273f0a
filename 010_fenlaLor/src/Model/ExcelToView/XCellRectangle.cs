/*
 * Immutable rectangle of left, top, width and height; XCell compares measured text against Width
 * and Height and uses Width as the wrap limit.
 */
namespace fenlaLor.Model.ExcelToView
{
	/// <summary>
	/// Прямоугольник значения ячейки
	/// </summary>
	public class XCellRectangle
	{
		public XCellRectangle(
			double left,
			double top,
			double width,
			double height)
		{
			Left = left;
			Top = top;
			Width = width;
			Height = height;
		}

		public double Left { get; }
		public double Top { get; }
		public double Width { get; }
		public double Height { get; }

		public override string ToString()
		{
			return $"Left: {Left}, Top: {Top}, Width: {Width}, Height: {Height}";
		}
	}
}
