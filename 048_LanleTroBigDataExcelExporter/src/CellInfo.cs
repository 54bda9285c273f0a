/*
 * Carries styling for one worksheet cell, found by 1-based row and column numbers. The exporter
 * applies these values after the default thin grid border, so they replace that border on this
 * cell.
 */
using System;

namespace LanleTro.BigDataExcelExporter
{
    /// <summary>
    /// Описание параметров ячейки
    /// </summary>
    [Serializable]
    public class CellInfo
    {
        public int RowNumber { get; set; }

        public int ColumnNumber { get; set; }

        public string FontName { get; set; }

        public bool IsBold { get; set; }

        public bool IsItalic { get; set; }

        public bool IsUnderline { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        /// <summary>
        /// NaN leaves the row height as it is; any other value is converted from pixels to points
        /// using the screen DPI.
        /// </summary>
        public double HeightInPixel { get; set; } = double.NaN;

        /// <summary>
        /// Only the first three bytes are read, as red, green and blue; null leaves the fill
        /// unchanged.
        /// </summary>
        public byte[] BackgroundColor { get; set; }

        public byte[] ForegroundColor { get; set; }

        public double TextSize { get; set; }

        public BorderLineType LeftBorderLineType { get; set; }

        public BorderLineType TopBorderLineType { get; set; }

        public BorderLineType RightBorderLineType { get; set; }

        public BorderLineType BottomBorderLineType { get; set; }

        public byte[] LeftBorderColor { get; set; }

        public byte[] TopBorderColor { get; set; }

        public byte[] RightBorderColor { get; set; }

        public byte[] BottomBorderColor { get; set; }
    }
}
