/*
 * Builds an Excel workbook with ClosedXML from schedule data. Each table's rows are written from
 * cell A1 of a new worksheet, then Format lays default alignment and thin borders over the used
 * range, applies column widths and per-cell styles, wraps multi-line text and merges ranges. One
 * Run saves a single schedule to its own file, the other saves many sheets to one path. Screen DPI
 * is read once at construction for pixel-to-point row heights.
 */
using System;
using System.Drawing;
using System.Linq;
using ClosedXML.Excel;

namespace LanleTro.BigDataExcelExporter
{
    [Serializable]
    internal class ScheduleExporter : MarshalByRefObject, IExtension
    {
        /// <summary>
        /// Vertical screen resolution in dots per inch, used for every row-height conversion made
        /// by this instance.
        /// </summary>
        private readonly float _dpiY;

        public ScheduleExporter()
        {
            _dpiY = GetDpiY();
        }

        /// <summary>
        /// Writes one schedule to the file named by its FileInfo; DataTable, FileInfo and SheetName
        /// are all expected to be set.
        /// </summary>
        public void Run(ScheduleExportInfo schedule)
        {
            using (var xlWorkbook = new XLWorkbook())
            {
                var ws = xlWorkbook.AddWorksheet(schedule.SheetName);
                ws.FirstRow().FirstCell().InsertData(schedule.DataTable.Rows);
                // Any table on the sheet has its theme cleared, so only the styles set in Format
                // show.
                foreach (var table in ws.Tables)
                {
                    // set th.. https://github.com/ClosedXML/ClosedXML/wiki/Tables#remove-table-style «tableStyle»
                    table.Theme = XLTableTheme.None;
                }

                Format(ws, schedule.ColumnInfos, schedule.CellInfos, schedule.MergeCellInfos);
                
                xlWorkbook.SaveAs(schedule.FileInfo.FullName);
            }
        }

        /// <summary>
        /// Writes several schedules as sheets of one workbook at path; entries with no DataTable
        /// are skipped, and if none remain nothing is saved, so no file is created.
        /// </summary>
        public void Run(ScheduleExportInfo[] scheduleWrappers, string path)
        {
            using (var xlWorkbook = new XLWorkbook())
            {
                foreach (var scheduleWrapper in scheduleWrappers)
                {
                    if (scheduleWrapper.DataTable == null)
                        continue;
                    var ws = xlWorkbook.AddWorksheet(scheduleWrapper.SheetName);
                    ws.FirstRow().FirstCell().InsertData(scheduleWrapper.DataTable.Rows);
                    foreach (var table in ws.Tables)
                    {
                        // set th.. https://github.com/ClosedXML/ClosedXML/wiki/Tables#remove-table-style «tableStyle»
                        table.Theme = XLTableTheme.None;
                    }

                    Format(ws, scheduleWrapper.ColumnInfos, scheduleWrapper.CellInfos, scheduleWrapper.MergeCellInfos);
                }

                if (xlWorkbook.Worksheets.Any())
                    xlWorkbook.SaveAs(path);
            }
        }

        /// <summary>
        /// Steps run in order so later ones win: column defaults, widths, range borders and header
        /// alignment, per-cell overrides, wrap for multi-line text, then merges.
        /// </summary>
        private void Format(IXLWorksheet worksheet, ColumnInfo[] columnInfos, CellInfo[] cellInfos, MergeCellInfo[] mergeCellInfos)
        {
            var lastRow = worksheet.LastRowUsed();
            var lastColumn = worksheet.LastColumnUsed();
            // An empty sheet has no used row or column; the method then returns before any styling
            // or merging.
            if (lastRow == null || lastColumn == null)
                return;
            var rowsCount = lastRow.RowNumber();
            var colsCount = lastColumn.ColumnNumber();
            // Every used column starts left-aligned and vertically centred; per-cell alignment
            // below can override the horizontal part.
            for (int i = 1; i <= colsCount; i++)
            {
                worksheet.Column(i).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
                worksheet.Column(i).Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
            }

            if (columnInfos != null)
            {
                foreach (var columnInfo in columnInfos)
                {
                    // Width is in character units, taken here as 7 pixels per character: a
                    // 140-pixel column becomes width 20.
                    if (!double.IsNaN(columnInfo.WidthInPixel))
                        // Тоже глюк! https://github.com/ClosedXML/ClosedXML/issues/990
                        worksheet.Column(columnInfo.Number).Width = columnInfo.WidthInPixel / 7;
                }
            }

            // Thin borders cover every side of every cell from A1 to the last used row and column.
            worksheet.Range(1, 1, rowsCount, colsCount).Style.Border.TopBorder = XLBorderStyleValues.Thin;
            worksheet.Range(1, 1, rowsCount, colsCount).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
            worksheet.Range(1, 1, rowsCount, colsCount).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
            worksheet.Range(1, 1, rowsCount, colsCount).Style.Border.RightBorder = XLBorderStyleValues.Thin;
            worksheet.Range(1, 1, 1, colsCount).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);

            if (cellInfos != null)
            {
                foreach (var cellInfo in cellInfos)
                {
                    var c = worksheet.Cell(cellInfo.RowNumber, cellInfo.ColumnNumber);
                    // Pixels become points as pixels times 72 over DPI: at 96 DPI, 32 pixels give
                    // 24 points. The height goes on the whole row, so the last CellInfo in a row
                    // with a height wins.
                    if (!double.IsNaN(cellInfo.HeightInPixel))
                    {
                        // https://github.com/ClosedXML/ClosedXML/issues/1371 - Incorrect 31px conversion for point to pixel
                        c.WorksheetRow().Height = cellInfo.HeightInPixel * 72 / _dpiY;
                    }

                    // Alignment values other than these three leave the column default in place.
                    switch (cellInfo.HorizontalAlignment)
                    {
                        case HorizontalAlignment.Left:
                            c.Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                            break;
                        case HorizontalAlignment.Center:
                            c.Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);
                            break;
                        case HorizontalAlignment.Right:
                            c.Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);
                            break;
                    }

                    // Font name, bold, italic and size are always written, so a CellInfo replaces
                    // them outright; underline is only ever turned on, never cleared.
                    c.Style.Font.SetFontName(cellInfo.FontName);
                    c.Style.Font.Bold = cellInfo.IsBold;
                    c.Style.Font.Italic = cellInfo.IsItalic;
                    if (cellInfo.IsUnderline)
                        c.Style.Font.Underline = XLFontUnderlineValues.Single;
                    if (cellInfo.BackgroundColor != null)
                        c.Style.Fill.SetBackgroundColor(ToColor(cellInfo.BackgroundColor));
                    if (cellInfo.ForegroundColor != null)
                        c.Style.Font.SetFontColor(ToColor(cellInfo.ForegroundColor));
                    c.Style.Font.SetFontSize(cellInfo.TextSize);

                    c.Style.Border.SetLeftBorder(GetBorderStyle(cellInfo.LeftBorderLineType));
                    c.Style.Border.SetTopBorder(GetBorderStyle(cellInfo.TopBorderLineType));
                    c.Style.Border.SetRightBorder(GetBorderStyle(cellInfo.RightBorderLineType));
                    c.Style.Border.SetBottomBorder(GetBorderStyle(cellInfo.BottomBorderLineType));

                    // Each border colour goes through ToColor unconditionally, so every CellInfo
                    // needs all four border colour arrays with at least three bytes.
                    c.Style.Border.SetLeftBorderColor(ToColor(cellInfo.LeftBorderColor));
                    c.Style.Border.SetTopBorderColor(ToColor(cellInfo.TopBorderColor));
                    c.Style.Border.SetRightBorderColor(ToColor(cellInfo.RightBorderColor));
                    c.Style.Border.SetBottomBorderColor(ToColor(cellInfo.BottomBorderColor));
                }
            }
            
            // Any cell whose text holds a CRLF break gets wrap text and top alignment, replacing
            // the centred vertical default.
            foreach (var cell in worksheet.Cells())
            {
                if (cell.Value.ToString().Contains("\r\n"))
                {
                    cell.Style.Alignment.SetWrapText();
                    cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
                }
            }

            // Merging runs after all styling; each MergeCellInfo becomes an inclusive range from
            // Top, Left to Bottom, Right.
            if (mergeCellInfos != null)
            {
                foreach (var mci in mergeCellInfos)
                {
                    var range = worksheet.Range(mci.Top, mci.Left, mci.Bottom, mci.Right);
                    if (range == null)
                    {
                        continue;
                    }

                    range.Merge();
                }
            }
        }

        /// <summary>
        /// Builds an opaque colour from the first three bytes as red, green, blue; any further
        /// bytes are ignored.
        /// </summary>
        private XLColor ToColor(byte[] rgb)
        {
            return XLColor.FromArgb(rgb[0], rgb[1], rgb[2]);
        }

        /// <summary>
        /// Unrecognised line types fall back to a thin border.
        /// </summary>
        private XLBorderStyleValues GetBorderStyle(BorderLineType borderLineType)
        {
            return borderLineType switch
            {
                BorderLineType.None => XLBorderStyleValues.None,
                BorderLineType.Thin => XLBorderStyleValues.Thin,
                BorderLineType.Thick => XLBorderStyleValues.Thick,
                _ => XLBorderStyleValues.Thin
            };
        }

        /// <summary>
        /// Reads the vertical DPI through a graphics object for the desktop window handle,
        /// disposing it afterwards.
        /// </summary>
        private static float GetDpiY()
        {
            using (var gfx = Graphics.FromHwnd(IntPtr.Zero))
            {
                return gfx.DpiY;
            }
        }
    }
}
