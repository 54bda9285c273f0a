/*
 * Turns one Excel cell's rectangle and border style into Revit lines in the XY plane. The
 * constructor first fixes the four corner points from the cell rectangle, then builds one line per
 * border side that has a style. Diagonal lines are added only when the matching diagonal flag is
 * set. GetLinesForCurveLoop later reuses these corners to give a closed four-edge outline for
 * solid-filled cells, or null.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using ClosedXML.Excel;
using fenlaLor.Utils;

#pragma warning disable CA1806

namespace fenlaLor.Model.ExcelToView
{
    public class CellBorderLines
    {
        /// <summary>
        /// Kept so that GetLinesForCurveLoop can read the cell's fill after construction.
        /// </summary>
        private readonly XCell _xCell;

        /// <summary>
        /// For: TopLeftPoint, TopRightPoint, BottomLeftPoint, BottomRightPoint
        /// </summary>
        /// <param name="border"></param>
        /// <param name="xCell"></param>
        public CellBorderLines(
            IXLBorder border, 
            XCell xCell)
        {
            _xCell = xCell;
            // Corners must be set before the border lines, since every line is built from them.
            DefinePoints(xCell.CellRectangle);
            
            // Sides run bottom-left, top-left, top-right, bottom-right and back, so each line ends
            // where the next starts and the four join into one closed loop.
            LeftLine = GetLineForBorderItem(border.LeftBorder, BottomLeftPoint, TopLeftPoint);
            TopLine = GetLineForBorderItem(border.TopBorder, TopLeftPoint, TopRightPoint);
            RightLine = GetLineForBorderItem(border.RightBorder, TopRightPoint, BottomRightPoint);
            BottomLine = GetLineForBorderItem(border.BottomBorder, BottomRightPoint, BottomLeftPoint);

            if (border.DiagonalUp)
                DiagonalUpLine = GetLineForBorderItem(border.DiagonalBorder, BottomLeftPoint, TopRightPoint);
            if (border.DiagonalDown)
                DiagonalDownLine = GetLineForBorderItem(border.DiagonalBorder, TopLeftPoint, BottomRightPoint);
        }

        public XYZ TopLeftPoint { get; private set; }
        public XYZ TopRightPoint { get; private set; }
        public XYZ BottomLeftPoint { get; private set; }
        public XYZ BottomRightPoint { get; private set; }

        public Line TopLine { get; }
        public Line BottomLine { get; }
        public Line LeftLine { get; }
        public Line RightLine { get; }
        public Line DiagonalUpLine { get; }
        public Line DiagonalDownLine { get; }

        public List<Line> GetLinesForCurveLoop()
        {
            var xFill = _xCell.Fill;
            if (xFill != null
                && xFill.PatternType == XLFillPatternValues.Solid)
            {
                // When all four border sides were drawn they already form the closed loop, so they
                // are reused.
                if (TopLine != null
                    && BottomLine != null
                    && LeftLine != null
                    && RightLine != null)
                {
                    return
                    [
                        LeftLine, 
                        TopLine, 
                        RightLine, 
                        BottomLine
                    ];
                }
                
                // Otherwise the outline is built from the corners whatever the border styles are,
                // so a filled cell with no borders still gets a loop.
                var left = TryCreateLine(BottomLeftPoint, TopLeftPoint);
                var top = TryCreateLine(TopLeftPoint, TopRightPoint);
                var right = TryCreateLine(TopRightPoint, BottomRightPoint);
                var bottom = TryCreateLine(BottomRightPoint, BottomLeftPoint);

                if (left != null && top != null && right != null && bottom != null)
                {
                    /*
                     * Чтобы замыкание было - нужно чтобы общая геометрия была какая-то, т.е. не нулевая
                     */
                    return
                    [
                        left,
                        top,
                        right,
                        bottom
                    ];
                }
            }

            // Also reached when the fill is missing or not solid, so callers must handle null.
            return null;
        }

        private Line GetLineForBorderItem(
            XLBorderStyleValues borderItem, 
            XYZ firstPoint, 
            XYZ secondPoint)
        {
            // A side with style None gets no line; any other style is drawn, and a degenerate side
            // is still null.
            if (borderItem != XLBorderStyleValues.None)
            {
                return TryCreateLine(firstPoint, secondPoint);
            }

            return null;
        }

        private void DefinePoints(XCellRectangle rectangle)
        {
            // Y is made negative by subtracting Top, so sheet rows going down become decreasing Y;
            // for Left 10, Top 20, Width 30, Height 40, the top-left point is (h(10), -v(20)) and
            // the bottom-right point is (h(10)+h(30), -v(20)-v(40)), where h and v are the
            // horizontal and vertical converters.
            var startPoint = XYZ.Zero;

            TopLeftPoint = new XYZ(
                startPoint.X + UnitConverters.ConvertPxToFt_Horizontal(rectangle.Left),
                startPoint.Y - UnitConverters.ConvertPxToFt_Vertical(rectangle.Top), 
                0);

            TopRightPoint = new XYZ(
                startPoint.X + UnitConverters.ConvertPxToFt_Horizontal(rectangle.Left) 
                + UnitConverters.ConvertPxToFt_Horizontal(rectangle.Width), 
                startPoint.Y - UnitConverters.ConvertPxToFt_Vertical(rectangle.Top), 
                0);

            BottomLeftPoint = new XYZ(
                startPoint.X + UnitConverters.ConvertPxToFt_Horizontal(rectangle.Left),
                startPoint.Y 
                - UnitConverters.ConvertPxToFt_Vertical(rectangle.Top) 
                - UnitConverters.ConvertPxToFt_Vertical(rectangle.Height), 
                0);

            BottomRightPoint = new XYZ(
                startPoint.X + UnitConverters.ConvertPxToFt_Horizontal(rectangle.Left)
                + UnitConverters.ConvertPxToFt_Horizontal(rectangle.Width),
                startPoint.Y
                - UnitConverters.ConvertPxToFt_Vertical(rectangle.Top)
                - UnitConverters.ConvertPxToFt_Vertical(rectangle.Height), 
                0);
        }

        private Line TryCreateLine(
            XYZ pt1,
            XYZ pt2)
        {
            try
            {
                // Points closer than 0.0001 give null instead of a line; any exception from
                // Line.CreateBound also gives null.
                if (System.Math.Abs(pt1.DistanceTo(pt2)) < 0.0001)
                    return null;

                return Line.CreateBound(pt1, pt2);
            }
            catch
            {
                return null;
            }
        }
    }
}
