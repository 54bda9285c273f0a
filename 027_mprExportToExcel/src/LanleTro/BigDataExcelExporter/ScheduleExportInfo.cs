/*
 * Bundles one table of values with its sheet name, target file and optional column, cell and merge
 * formatting, which the exporter writes as one worksheet.
 */
using System;
using System.Data;
using System.IO;

namespace LanleTro.BigDataExcelExporter
{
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
