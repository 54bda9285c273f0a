/*
 * Builds Excel workbooks with ClosedXML from DataTables. Each schedule's rows are inserted at A1
 * of a new sheet, and any table themes are cleared. Format then styles the sheet in layers: column
 * defaults, widths, a thin grid over the used range, per-cell overrides, wrapping for multi-line
 * text, and merges last. One Run writes one schedule to its own file; the other collects several
 * schedules into one workbook. The screen's vertical DPI is read once at construction and used for
 * every row-height conversion.
 */
using ClosedXML.Excel;
using System;
using System.Drawing;
using System.Linq;

namespace LanleTro.BigDataExcelExporter
{
    [Serializable]
    internal class ScheduleExporter : MarshalByRefObject, IExtension
    {
        private readonly float _dpiY;

        public ScheduleExporter()
        {
            _dpiY = GetDpiY();
        }

        /// <summary>
        /// The schedule, its DataTable and its FileInfo are dereferenced without null checks,
        /// unlike the array overload, which skips null tables.
        /// </summary>
        public void Run(ScheduleExportInfo schedule)
        {
            using (XLWorkbook workbook = new XLWorkbook())
            {
                IXLWorksheet worksheet = workbook.AddWorksheet(schedule.SheetName);
                worksheet.FirstRow().FirstCell().InsertData(schedule.DataTable.Rows);

                // Clears the theme of any table on the sheet so that only Format's styling shows.
                foreach (IXLTable table in worksheet.Tables)
                {
                    table.Theme = XLTableTheme.None;
                }

                Format(worksheet, schedule.ColumnInfos, schedule.CellInfos, schedule.MergeCellInfos);
                workbook.SaveAs(schedule.FileInfo.FullName);
            }
        }

        public void Run(ScheduleExportInfo[] scheduleWrappers, string path)
        {
            using (XLWorkbook workbook = new XLWorkbook())
            {
                foreach (ScheduleExportInfo scheduleWrapper in scheduleWrappers)
                {
                    if (scheduleWrapper.DataTable == null)
                        continue;

                    IXLWorksheet worksheet = workbook.AddWorksheet(scheduleWrapper.SheetName);
                    worksheet.FirstRow().FirstCell().InsertData(scheduleWrapper.DataTable.Rows);

                    foreach (IXLTable table in worksheet.Tables)
                    {
                        table.Theme = XLTableTheme.None;
                    }

                    Format(worksheet, scheduleWrapper.ColumnInfos, scheduleWrapper.CellInfos, scheduleWrapper.MergeCellInfos);
                }

                // If every schedule was skipped, nothing is saved and nothing at path is written.
                if (workbook.Worksheets.Any())
                    workbook.SaveAs(path);
            }
        }

        /// <summary>
        /// Later steps override earlier ones on the same cell. For example, a CellInfo left at its
        /// defaults has all four border types set to None, so it erases the grid border around that
        /// cell. It also forces bold and italic off.
        /// </summary>
        private void Format(IXLWorksheet worksheet, ColumnInfo[] columnInfos, CellInfo[] cellInfos, MergeCellInfo[] mergeCellInfos)
        {
            var lastUsedRow = worksheet.LastRowUsed();
            var lastUsedColumn = worksheet.LastColumnUsed();
            // An empty sheet has no used row or column, so all formatting, including cell
            // overrides and merges, is skipped.
            if (lastUsedRow == null || lastUsedColumn == null)
                return;
            // Data starts at A1, so the last used row and column double as counts. For example, 10
            // and 4 give the range A1:D10.
            var rowsCount = lastUsedRow.RowNumber();
            var colsCount = lastUsedColumn.ColumnNumber();

            // columns: align left and center vertically
            for (var i = 1; i <= colsCount; i++)
            {
                worksheet.Column(i).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
                worksheet.Column(i).Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
            }

            // Column's width
            if (columnInfos != null)
            {
                foreach (ColumnInfo columnInfo in columnInfos)
                {
                    // The pixel width is divided by 7, so 140 px gives a width of 20.
                    if (!double.IsNaN(columnInfo.WidthInPixel))
                        worksheet.Column(columnInfo.Number).Width = columnInfo.WidthInPixel / 7;
                }
            }
            
            worksheet.Range(1, 1, rowsCount, colsCount).Style.Border.TopBorder = XLBorderStyleValues.Thin;
            worksheet.Range(1, 1, rowsCount, colsCount).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
            worksheet.Range(1, 1, rowsCount, colsCount).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
            worksheet.Range(1, 1, rowsCount, colsCount).Style.Border.RightBorder = XLBorderStyleValues.Thin;
            worksheet.Range(1, 1, 1, colsCount).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);

            if (cellInfos != null)
            {
                foreach (CellInfo cellInfo in cellInfos)
                {
                    IXLCell cell = worksheet.Cell(cellInfo.RowNumber, cellInfo.ColumnNumber);
                    // The height applies to the whole row, so when several CellInfos share a row,
                    // the last one wins. At 120 DPI, 40 px becomes 40 * 72 / 120 = 24 pt.
                    if (!double.IsNaN(cellInfo.HeightInPixel))
                    {
                        // 1 px = 0.75 pt
                        cell.WorksheetRow().Height = cellInfo.HeightInPixel * 72 / _dpiY;
                    }

                    // A value outside the three cases keeps the left alignment set earlier for the
                    // column.
                    switch (cellInfo.HorizontalAlignment)
                    {
                        case HorizontalAlignment.Left:
                            cell.Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                            break;
                        case HorizontalAlignment.Center:
                            cell.Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);
                            break;
                        case HorizontalAlignment.Right:
                            cell.Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);
                            break;
                    }

                    // Font name and size are applied even at their default values. Underline is
                    // only ever added, never removed.
                    cell.Style.Font.SetFontName(cellInfo.FontName);
                    cell.Style.Font.Bold = cellInfo.IsBold;
                    cell.Style.Font.Italic = cellInfo.IsItalic;
                    if (cellInfo.IsUnderline)
                        cell.Style.Font.Underline = XLFontUnderlineValues.Single;

                    if (cellInfo.BackgroundColor != null)
                        cell.Style.Fill.SetBackgroundColor(ToColor(cellInfo.BackgroundColor));

                    if (cellInfo.ForegroundColor != null)
                        cell.Style.Font.SetFontColor(ToColor(cellInfo.ForegroundColor));

                    cell.Style.Font.SetFontSize(cellInfo.TextSize);

                    // Border types always overwrite the grid set above; colours change only when
                    // an array is given.
                    cell.Style.Border.SetLeftBorder(GetBorderStyle(cellInfo.LeftBorderLineType));
                    cell.Style.Border.SetTopBorder(GetBorderStyle(cellInfo.TopBorderLineType));
                    cell.Style.Border.SetRightBorder(GetBorderStyle(cellInfo.RightBorderLineType));
                    cell.Style.Border.SetBottomBorder(GetBorderStyle(cellInfo.BottomBorderLineType));
                    if (cellInfo.LeftBorderColor != null)
                        cell.Style.Border.SetLeftBorderColor(ToColor(cellInfo.LeftBorderColor));
                    if (cellInfo.TopBorderColor != null)
                        cell.Style.Border.SetTopBorderColor(ToColor(cellInfo.TopBorderColor));
                    if (cellInfo.RightBorderColor != null)
                        cell.Style.Border.SetRightBorderColor(ToColor(cellInfo.RightBorderColor));
                    if (cellInfo.BottomBorderColor != null)
                        cell.Style.Border.SetBottomBorderColor(ToColor(cellInfo.BottomBorderColor));
                }
            }

            // Only text containing a CRLF pair gets wrapping; a bare LF does not match. Vertical
            // alignment for these cells moves from center to top.
            foreach (var cell in worksheet.Cells())
            {
                if (!cell.Value.ToString().Contains("\r\n"))
                    continue;

                cell.Style.Alignment.SetWrapText();
                cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top; // костыль
            }

            if (mergeCellInfos != null)
            {
                foreach (MergeCellInfo mergeCellInfo in mergeCellInfos)
                {
                    // The arguments are ordered row, column, row, column, so Top/Left is the first
                    // corner and Bottom/Right the opposite one.
                    var range = worksheet.Range(mergeCellInfo.Top, mergeCellInfo.Left, mergeCellInfo.Bottom, mergeCellInfo.Right);
                    if (range == null)
                        continue;
                    range.Merge();
                }
            }
        }

        private XLColor ToColor(byte[] rgb)
        {
            // Builds an opaque colour from bytes 0 to 2. Extra bytes are ignored, and an array
            // shorter than three throws IndexOutOfRangeException.
            return XLColor.FromArgb(rgb[0], rgb[1], rgb[2]);
        }

        private XLBorderStyleValues GetBorderStyle(BorderLineType borderLineType)
        {
            switch (borderLineType)
            {
                case BorderLineType.None:
                    return XLBorderStyleValues.None;
                case BorderLineType.Thin:
                    return XLBorderStyleValues.Thin;
                case BorderLineType.Thick:
                    return XLBorderStyleValues.Thick;
                // Any value outside the defined members falls back to a thin line.
                default:
                    return XLBorderStyleValues.Thin;
            }
        }

        /// <summary>
        /// Reads the DPI from a Graphics for the whole screen, using a zero window handle, and
        /// disposes it right after.
        /// </summary>
        private static float GetDpiY()
        {
            using (var g = Graphics.FromHwnd(IntPtr.Zero))
            {
                return g.DpiY;
            }
        }
    }
}
