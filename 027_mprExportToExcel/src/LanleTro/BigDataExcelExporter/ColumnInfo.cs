/*
 * Gives a column number and an optional pixel width; NaN leaves the width unchanged.
 */
using System;

namespace LanleTro.BigDataExcelExporter
{
    [Serializable]
    public class ColumnInfo
    {
        public int Number { get; set; }

        public double WidthInPixel { get; set; } = double.NaN;
    }
}
