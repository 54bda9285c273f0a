/*
 * Loads an Excel workbook through ClosedXML, together with per-sheet print scales read from the
 * raw package, and turns a chosen worksheet range into an XTable of positioned cells and pictures.
 * GetExcelReader opens the file directly or, when that raises an IOException, from a temporary
 * copy. Later calls read sheet names, print areas or raw cell text, or run Convert. Convert
 * resolves the range and hands it to the private Convert. That method creates XTable first,
 * because GetCellRectangle reads XTable.PrintScale, then walks the range row by row, emitting
 * border-only cells for each member of a merged range and one content cell per handled cell.
 * Problems are collected in the ResultService and shown at the end, a failed conversion leaves
 * XTable null, and the reader owns the workbook until Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using ClosedXML.Excel.Drawings;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Models.Excel;
using ModPlusAPI.Services;
using fenlaLor.Enums;
using fenlaLor.Model.ExcelToView;
using fenlaLor.Utils;
using fenlaLor.View.ExcelToView;
using ModPlusAPI.Windows;

namespace fenlaLor.Services
{
    public class ExcelReader : IDisposable
    {
        /// <summary>
        /// Path recorded as the workbook's origin. When reading from a temporary copy it stays the
        /// user's original path, so XTable and picture names refer to the real file.
        /// </summary>
        private readonly string _sourceFileName;
        private readonly IXLWorkbook _workbook;
        /// <summary>
        /// Maps sheet name to print scale percent, matched case-insensitively. Sheets without a
        /// positive stored scale are absent here and fall back to ExcelUtils.GetPrintScale.
        /// </summary>
        private readonly Dictionary<string, int> _printScales;

        private ExcelReader(string fileName)
        {
            _sourceFileName = fileName;
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                _printScales = PrintScaleReader.Read(stream);
                // PrintScaleReader leaves the stream open but moves its position, so it is rewound
                // before ClosedXML reads the same bytes. The workbook is built before the using
                // block closes the stream.
                stream.Position = 0;
                _workbook = new XLWorkbook(stream);
            }
        }

        /// <summary>
        /// Reads from fileName, a temporary copy, while recording sourceFileName as the origin.
        /// </summary>
        private ExcelReader(string fileName, string sourceFileName)
        {
            _sourceFileName = sourceFileName;
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                _printScales = PrintScaleReader.Read(stream);
                stream.Position = 0;
                _workbook = new XLWorkbook(stream);
            }
        }

        /// <summary>
        /// Result of the last Convert. It is null before any conversion and after a failed one.
        /// </summary>
        public XTable XTable { get; private set; }

        /// <summary>
        /// Получить объект для работы с эксел-таблицей
        /// </summary>
        /// <param name="fileName">Полное имя файла</param>
        public static ExcelReader GetExcelReader(string fileName)
        {
            try
            {
                ExcelReader excelReader = null;
                string tempFileName = string.Empty;
                var full = false;
                // An IOException, such as one for a file held open by another program, is not
                // fatal here: full stays false and the copy path below is tried. Any other
                // exception goes to the outer handler.
                try
                {
                    excelReader = new ExcelReader(fileName);
                    full = true;
                }
                catch (IOException)
                {
                    // ignore
                }

                if (!full)
                {
                    try
                    {
                        var fileInfo = new FileInfo(fileName);
                        // The copy gets a unique GUID name in the temp folder plus the original
                        // extension, such as .xlsx, so ClosedXML still sees the right file type.
                        tempFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + fileInfo.Extension);
                        File.Copy(fileName, tempFileName);
                        excelReader = new ExcelReader(tempFileName, fileName);
                    }
                    finally
                    {
                        // The copy is removed whether loading succeeded or not. The constructor
                        // has already closed its stream on it, so the reader no longer needs the
                        // file.
                        if (File.Exists(tempFileName))
                            File.Delete(tempFileName);
                    }
                }

                return excelReader;
            }
            catch (Exception exception)
            {
                // Errors, including a failed copy, are shown to the user and turn into a null
                // result, so callers must check for null.
                ExceptionBox.ShowInExceptionBox(exception);
                return null;
            }
        }

        /// <summary>
        /// Получить список всех рабочих листов
        /// </summary>
        public List<string> GetWorksheetsNames() =>
            _workbook.Worksheets
                .Where(s => s.RangeUsed() != null || s.Pictures.Count > 0)
                .Select(worksheet => worksheet.Name)
                .ToList();

        /// <summary>
        /// Получить список областей печати для рабочего листа
        /// </summary>
        /// <param name="sheetName">Имя рабочего листа</param>
        public List<string> GetPrintAreas(string sheetName) =>
            _workbook.Worksheets.First(s => s.Name == sheetName)
                .PageSetup.PrintAreas.Select(a => a.RangeAddress.ToString(XLReferenceStyle.A1))
                .ToList();

        /// <summary>
        /// Returns the used range in A1 form, such as A1:F20. First throws if no sheet has exactly
        /// this name.
        /// </summary>
        public string GetUsedRangeAddress(string sheetName) =>
            _workbook.Worksheets.First(s => s.Name == sheetName)
                .RangeUsed().RangeAddress.ToString(XLReferenceStyle.A1);

        /// <summary>
        /// Uses the used range when importRange is UsedArea or no address is given, otherwise the
        /// explicit address, then delegates to the private Convert.
        /// </summary>
        public void Convert(
            string worksheetName, ImportRange importRange, string importRangeAddress, IProgressWindow progressWindow,
            ResultService resultService)
        {
            try
            {
                var ws = _workbook.Worksheet(worksheetName);
                var range = importRange == ImportRange.UsedArea || string.IsNullOrEmpty(importRangeAddress)
                    ? ws.RangeUsed()
                    : ws.Range(importRangeAddress);
                Convert(ws, importRange, range, progressWindow, resultService);
            }
            catch (Exception exception)
            {
                // Message
                resultService.Add($"{Language.GetItem("m6")} \"{worksheetName}\". {Language.GetCommonItem("error")}: {exception.Message}",
                    ResultItemType.Critical);
                // Reset so a failed conversion never leaves a previous or partly built table
                // visible to callers.
                XTable = null;
            }
        }

        /// <summary>
        /// Works like the other overload but on a stored ExcelTable, writing the resolved choice
        /// back into it. hasSheet tells the caller whether the sheet was found and converted
        /// without an exception.
        /// </summary>
        public void Convert(
            ExcelTable excelTable, IProgressWindow progressWindow, ResultService resultService, out bool hasSheet)
        {
            try
            {
                var ws = _workbook.Worksheet(excelTable.SourceSheet);
                if (ws != null)
                {
                    hasSheet = true;
                    IXLRange range;
                    if (excelTable.ImportRange == ImportRange.UsedArea)
                    {
                        range = ws.RangeUsed();
                    }
                    else if (string.IsNullOrEmpty(excelTable.ImportRangeAddress))
                    {
                        // A range mode without an address is switched to UsedArea in the passed
                        // ExcelTable itself, so the stored settings match what is imported.
                        excelTable.ImportRange = ImportRange.UsedArea;
                        range = ws.RangeUsed();
                    }
                    else
                    {
                        range = ws.Range(excelTable.ImportRangeAddress);
                    }

                    // Stores the actual address, e.g. A1:D12 for a used range, so the table keeps
                    // the range that was really read.
                    excelTable.ImportRangeAddress = range.RangeAddress.ToString(XLReferenceStyle.A1);
                    Convert(ws, excelTable.ImportRange, range, progressWindow, resultService);
                }
                else
                {
                    hasSheet = false;
                }
            }
            catch (Exception exception)
            {
                // Message
                resultService.Add($"{Language.GetItem("m6")} \"{excelTable.SourceSheet}\". {Language.GetCommonItem("error")}: {exception.Message}",
                    ResultItemType.Critical);
                XTable = null;
                // Any exception, including one thrown after the sheet was found, reports hasSheet
                // as false.
                hasSheet = false;
            }
        }

        /// <summary>
        /// Reads raw cell text. importRange is an A1 address, or empty to use the used range.
        /// </summary>
        public ExcelSheetData GetData(string worksheetName, string importRange) =>
            GetData(_workbook.Worksheet(worksheetName), importRange);

        public void Dispose()
        {
            _workbook.Dispose();
        }

        #region private

        /// <summary>
        /// Builds a row-major grid of value strings covering the whole rectangle, hidden rows and
        /// columns included. For B2:C3 it yields two rows, B2,C2 and then B3,C3.
        /// </summary>
        private static ExcelSheetData GetData(IXLWorksheet workSheet, string importRange)
        {
            var data = new ExcelSheetData(workSheet.Name);
            var range = string.IsNullOrEmpty(importRange) ? workSheet.RangeUsed() : workSheet.Range(importRange);
            var firstRow = range.FirstRow().RowNumber();
            var lastRow = range.LastRow().RowNumber();
            var firstColumn = range.FirstColumn().ColumnNumber();
            var lastColumn = range.LastColumn().ColumnNumber();
            for (int i = firstRow; i <= lastRow; i++)
            {
                var row = new List<ExcelCellData>();
                for (int c = firstColumn; c <= lastColumn; c++)
                {
                    row.Add(new ExcelCellData(workSheet.Cell(i, c).Value.ToString()));
                }

                data.Add(row);
            }

            return data;
        }

        /// <summary>
        /// A rectangle is kept when either side exceeds 0.01 px. With w=0 and h=20 it is kept, and
        /// with both sides 0, as when no merged range was found, it is dropped.
        /// </summary>
        private static bool IsAvailableCellSize(XCellRectangle rectangle) =>
            Math.Abs(rectangle.Height) > 0.01 || Math.Abs(rectangle.Width) > 0.01;

        /// <summary>
        /// Membership test used to find the merged range that holds a cell.
        /// </summary>
        private static bool Intersect(IXLRangeBase range, IXLCell cell) =>
            range.Contains(cell);

        /// <summary>
        /// Progress counts every visited cell, hidden and already covered ones included, so the bar
        /// ends at the range's cell count.
        /// </summary>
        private void Convert(
            IXLWorksheet ws, ImportRange importRange, IXLRange range, IProgressWindow progressWindow,
            ResultService resultService)
        {
            // Display scaling of the monitor under the mouse, e.g. 1.25 at 125 %, applied to
            // horizontal pixel values.
            var scalingFactor = UnitConverters.GetScalingAtMouse();
            // A stored pageSetup scale of 85 gives 0.85. Sheets missing from _printScales use
            // ExcelUtils.GetPrintScale instead.
            double printScale =
                _printScales.TryGetValue(ws.Name, out int scale) ? scale / 100.0 : ExcelUtils.GetPrintScale(ws);
            // XTable must exist before the loop because GetCellRectangle reads XTable.PrintScale
            // and each XCell is created with it.
            XTable = new XTable(ws, importRange, range, _workbook, _sourceFileName, scalingFactor, printScale);
            // Holds addresses of cells already emitted as members of a merged range. They are
            // skipped when the walk reaches them, so each merged range is processed once.
            var addresses = new List<string>();
            progressWindow.SetSecondProgressMaximum(range.Cells().Count());
            int progress = 1;
            var firstRow = range.FirstRow().RowNumber();
            var lastRow = range.LastRow().RowNumber();
            var firstColumn = range.FirstColumn().ColumnNumber();
            var lastColumn = range.LastColumn().ColumnNumber();
            for (int rowNumber = firstRow; rowNumber <= lastRow; rowNumber++)
            {
                for (int columnNumber = firstColumn; columnNumber <= lastColumn; columnNumber++)
                {
                    progressWindow.SetSecondProgressValue(progress++);
                    var cell = ws.Cell(rowNumber, columnNumber);
                    // Cells in hidden rows or columns produce nothing.
                    if (cell.WorksheetColumn().IsHidden || cell.WorksheetRow().IsHidden)
                        continue;
                    if (addresses.Contains(cell.Address.ToString()))
                        continue;
                    IXLRange mergedRange = null;
                    // The first visible cell of a merged range reached in row-major order,
                    // normally its top-left, triggers border cells for every member and marks all
                    // members as done.
                    if (cell.IsMerged())
                    {
                        foreach (var ixlRange in ws.MergedRanges)
                        {
                            if (Intersect(ixlRange, cell))
                            {
                                mergedRange = ixlRange;
                                break;
                            }
                        }

                        // If no merged range contains the cell, no border cells are made and the
                        // cell is still handled below.
                        if (mergedRange != null)
                        {
                            for (int r = mergedRange.FirstRow().RowNumber(); r <= mergedRange.LastRow().RowNumber(); r++)
                            {
                                for (int c = mergedRange.FirstColumn().ColumnNumber(); c <= mergedRange.LastColumn().ColumnNumber(); c++)
                                {
                                    var c1 = ws.Cell(r, c);
                                    if (addresses.Contains(c1.Address.ToString()))
                                        continue;
                                    addresses.Add(c1.Address.ToString());
                                    // Each member gets its own unmerged rectangle, so the border
                                    // cells line up with the underlying grid.
                                    var rc = GetCellRectangle(ws, c1, false, scalingFactor);
                                    if (!IsAvailableCellSize(rc))
                                        continue;
                                    try
                                    {
                                        var xc = XCell.CreateForBorder(c1, XTable, rc, r, c);
                                        // Inner borders between members are cleared so only the
                                        // outline of the merged area remains. For B2:D2, B loses
                                        // its right border, C both sides and D its left; rows are
                                        // handled the same way with top and bottom.
                                        if (mergedRange.ColumnCount() > 1)
                                        {
                                            if (c == mergedRange.FirstColumn().ColumnNumber())
                                                xc.Borders.RightBorder = XLBorderStyleValues.None;
                                            if (c > mergedRange.FirstColumn().ColumnNumber() && c < mergedRange.LastColumn().ColumnNumber())
                                            {
                                                xc.Borders.RightBorder = XLBorderStyleValues.None;
                                                xc.Borders.LeftBorder = XLBorderStyleValues.None;
                                            }
                                            if (c == mergedRange.LastColumn().ColumnNumber())
                                                xc.Borders.LeftBorder = XLBorderStyleValues.None;
                                        }
                                        if (mergedRange.RowCount() > 1)
                                        {
                                            if (r == mergedRange.FirstRow().RowNumber())
                                                xc.Borders.BottomBorder = XLBorderStyleValues.None;
                                            if (r > mergedRange.FirstRow().RowNumber() && r < mergedRange.LastRow().RowNumber())
                                            {
                                                xc.Borders.BottomBorder = XLBorderStyleValues.None;
                                                xc.Borders.TopBorder = XLBorderStyleValues.None;
                                            }
                                            if (r == mergedRange.LastRow().RowNumber())
                                                xc.Borders.TopBorder = XLBorderStyleValues.None;
                                        }
                                        XTable.Cells.Add(xc);
                                    }
                                    catch (Exception exception)
                                    {
                                        // The error is reported under the address of the cell
                                        // being visited, not the member that failed.
                                        resultService.Add(Language.GetItem("m15") + ": " + exception.Message,
                                            cell.Address.ToString(), ResultItemType.Critical);
                                    }
                                }
                            }
                        }
                    }

                    // The cell that triggered the merged pass gets a rectangle spanning the whole
                    // merged area and carries the content. Later members never get here because
                    // their addresses were recorded.
                    var cellRectangle = GetCellRectangle(ws, cell, cell.IsMerged(), scalingFactor);
                    if (IsAvailableCellSize(cellRectangle))
                    {
                        try
                        {
                            XTable.Cells.Add(XCell.Create(cell, XTable, cellRectangle, mergedRange, rowNumber, columnNumber));
                        }
                        catch (Exception exception)
                        {
                            resultService.Add(Language.GetItem("m15") + ": " + exception.Message, cell.Address.ToString(),
                                ResultItemType.Critical);
                        }
                    }
                }
            }

            // Pictures are taken from the whole sheet, not only the imported range. Only BMP, JPEG
            // and PNG are imported, and other formats are skipped without a message.
            foreach (var worksheetPicture in ws.Pictures)
            {
                if (worksheetPicture.Format == XLPictureFormat.Bmp
                    || worksheetPicture.Format == XLPictureFormat.Jpeg
                    || worksheetPicture.Format == XLPictureFormat.Png)
                {
                    XTable.Pictures.Add(new XPicture(worksheetPicture, scalingFactor, XTable.PrintScale, Path.GetFileNameWithoutExtension(_sourceFileName)));
                }
            }

            // Show error
            resultService.Show(ModPlus.GetRevitWindowHandle(), null, "; ");
        }

        /// <summary>
        /// Returns the top-left x and y plus width and height in pixels, all multiplied by
        /// XTable.PrintScale. Top and row heights are in points and go through
        /// ConvertPtToPx_Vertical, while left and widths are already pixels and are multiplied by
        /// scalingFactor.
        /// </summary>
        private XCellRectangle GetCellRectangle(IXLWorksheet ws, IXLCell cell, bool isMerged, double scalingFactor)
        {
            double height = 0;
            int width = 0;
            var top = ExcelUtils.GetTop(cell);
            var left = ExcelUtils.GetLeftInPixels(cell);
            // For a merged cell the height sums every row of the merged range and the width spans
            // its columns. If no merged range contains the cell, both stay 0.
            if (isMerged)
            {
                foreach (var mergedRange in ws.MergedRanges)
                {
                    if (Intersect(mergedRange, cell))
                    {
                        for (int r = mergedRange.FirstRow().RowNumber(); r <= mergedRange.LastRow().RowNumber(); r++) 
                            height += ws.Row(r).Height;
                        width = ExcelUtils.GetColumnsWidthInPixels(ws, mergedRange.FirstColumn().ColumnNumber(),
                            mergedRange.LastColumn().ColumnNumber());
                        break;
                    }
                }
            }
            else
            {
                width = ExcelUtils.GetWidthInPixels(cell.WorksheetColumn());
                height = cell.WorksheetRow().Height;
            }

            var basePrintScale = XTable.PrintScale;
            // Example at 96 DPI with print scale 0.85: a 15 pt row gives 20 px, then 17 px. A 64
            // px column at scalingFactor 1.25 gives 80 and then 68.
            var y = top.ConvertPtToPx_Vertical(scalingFactor) * basePrintScale;
            var x = left * scalingFactor * basePrintScale;
            // Height
            var h = height.ConvertPtToPx_Vertical(scalingFactor) * basePrintScale;
            // Width
            var w = width * scalingFactor * basePrintScale;

            return new XCellRectangle(x, y, w, h);
        }

        #endregion
    }
}
