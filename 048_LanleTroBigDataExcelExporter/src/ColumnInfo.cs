/*
 * Sets one column's width by its 1-based number; a NaN width leaves the column unchanged.
 */
using System;

namespace LanleTro.BigDataExcelExporter
{
    /// <summary>
    /// Описание параметров столбца
    /// </summary>
    [Serializable]
    public class ColumnInfo
    {
        public int Number { get; set; }

        public double WidthInPixel { get; set; } = double.NaN;
    }
}
