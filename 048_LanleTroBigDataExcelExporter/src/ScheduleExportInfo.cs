/*
 * Bundles one sheet's data and formatting. Single export saves it to FileInfo; multi-sheet export
 * ignores FileInfo and skips entries whose DataTable is null.
 */
using System;
using System.Data;
using System.IO;

namespace LanleTro.BigDataExcelExporter
{
    /// <summary>Информация по выгружаемой спецификации</summary>
    [Serializable]
    public class ScheduleExportInfo
    {
        public DataTable DataTable { get; set; }

        public FileInfo FileInfo { get; set; }

        public string SheetName { get; set; }

        public ColumnInfo[] ColumnInfos { get; set; }

        public CellInfo[] CellInfos { get; set; }

        public MergeCellInfo[] MergeCellInfos { get; set; }
    }
}
