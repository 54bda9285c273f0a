/*
 * Carries the styling for one worksheet cell, addressed by 1-based row and column number, which
 * the exporter lays over its default formatting.
 */
using System;

namespace LanleTro.BigDataExcelExporter
{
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
        /// Colour arrays are read as red, green and blue from their first three bytes; a null
        /// background or foreground leaves that colour as it was.
        /// </summary>
        public byte[] BackgroundColor { get; set; }

        public byte[] ForegroundColor { get; set; }

        public double TextSize { get; set; }

        /// <summary>
        /// NaN means the row height is left unchanged.
        /// </summary>
        public double HeightInPixel { get; set; } = double.NaN;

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
