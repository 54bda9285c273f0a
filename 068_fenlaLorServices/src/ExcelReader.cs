/*
 * Opens an Excel workbook with ClosedXML and turns a chosen sheet range into an XTable of
 * positioned cells and pictures. GetExcelReader builds the reader, and if the file cannot be
 * opened directly it reads a temporary copy instead. Each Convert overload first resolves which
 * range to import, then calls the private Convert. That method walks the range cell by cell,
 * expands merged regions into border cells and sizes every cell with GetCellRectangle. The print
 * scales read from the file at construction are shared state, and XTable is replaced on every
 * conversion and cleared on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using ClosedXML.Excel.Drawings;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Models.Excel;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using fenlaLor.Enums;
using fenlaLor.Model.ExcelToView;
using fenlaLor.Utils;
using fenlaLor.View.ExcelToView;

namespace fenlaLor.Services;

public class ExcelReader : IDisposable
{
    /// <summary>
    /// Always holds the path the caller asked for, even when the workbook was loaded from a
    /// temporary copy, so logs, XTable and picture names refer to the real file.
    /// </summary>
    private readonly string _sourceFileName;

    /// <summary>
    /// Fully loaded in the constructor, so it does not depend on the file stream, which is closed
    /// when the constructor ends; released only by Dispose.
    /// </summary>
    private readonly IXLWorkbook _workbook;

    /// <summary>
    /// Соответствие имени листа и масштаба печати на нем
    /// </summary>
    private readonly Dictionary<string, int> _printScales;

    /// <summary>
    /// Reads the file twice from one stream: first the print scales, then the workbook itself.
    /// </summary>
    private ExcelReader(string fileName)
    {
        _sourceFileName = fileName;

        using FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);

        _printScales = PrintScaleReader.Read(fs);
        // Rewinds the stream after PrintScaleReader has read it, so the workbook load starts from
        // the first byte.
        fs.Position = 0;
        _workbook = new XLWorkbook(fs);
    }

    /// <summary>
    /// Used for the copy fallback: reads the data from fileName but records sourceFileName as the
    /// workbook's identity.
    /// </summary>
    private ExcelReader(string fileName, string sourceFileName)
    {
        _sourceFileName = sourceFileName;

        using FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);

        _printScales = PrintScaleReader.Read(fs);
        fs.Position = 0;
        _workbook = new XLWorkbook(fs);
    }

    /// <summary>
    /// Конвертированная таблица
    /// </summary>
    public XTable XTable { get; private set; }

    /// <summary>
    /// Getting workbook reader
    /// </summary>
    /// <param name="fileName">Excel file name</param>
    public static ExcelReader GetExcelReader(string fileName)
    {
        // Never throws to the caller: any failure is logged, shown in an exception box and turned
        // into a null result, so callers must check for null.
        try
        {
            PluginLogger.Info(
                $"Плагин {typeof(ExcelReader).Assembly.GetName().Version}, " +
                $"Revit 2027. " +
                $"Открытие файла \"{fileName}\"",
                nameof(GetExcelReader));

            ExcelReader result = null;

            string copyFileName = string.Empty;
            var opened = false;

            try
            {
                // Only an IOException, such as a file locked by another program, leads to the copy
                // fallback; any other exception goes straight to the outer catch.
                result = new ExcelReader(fileName);
                opened = true;
            }
            catch (IOException exIo)
            {
                // Файл может быть заблокирован другим приложением - читаем его копию
                PluginLogger.Warning($"Файл не удалось открыть напрямую, будет прочитана копия: {exIo.Message}", nameof(GetExcelReader));
            }

            if (!opened)
            {
                try
                {
                    var fileInfo = new FileInfo(fileName);
                    // The copy goes to the temp folder under a unique name with the file's extension.
                    copyFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + fileInfo.Extension);
                    // File.Copy can read a file that FileMode.Open with read access could not,
                    // which is why the copy path is tried.
                    File.Copy(fileName, copyFileName);
                    result = new ExcelReader(copyFileName, fileName);
                }
                finally
                {
                    // Deleting the copy right after construction is possible because the
                    // constructor has already loaded the whole workbook into memory and closed its
                    // stream.
                    if (File.Exists(copyFileName))
                        File.Delete(copyFileName);
                }
            }

            return result;
        }
        catch (Exception exception)
        {
            PluginLogger.Error(exception, $"Ошибка открытия файла \"{fileName}\"", nameof(GetExcelReader));
            exception.ShowInExceptionBox();
            return null;
        }
    }

    /// <summary>
    /// Worksheets names with used range
    /// </summary>
    public List<string> GetWorksheetsNames()
    {
        // Keeps a sheet that has no used cells but holds pictures, because the conversion also
        // imports pictures.
        return _workbook.Worksheets
            .Where(s => s.RangeUsed() != null || s.Pictures.Count > 0)
            .Select(worksheet => worksheet.Name)
            .ToList();
    }

    public List<string> GetPrintAreas(string sheetName)
    {
        // First throws InvalidOperationException when no sheet has this exact name.
        IXLWorksheet ws = _workbook.Worksheets.First(s => s.Name == sheetName);
        return ws.PageSetup.PrintAreas.Select(a => a.RangeAddress.ToString(XLReferenceStyle.A1)).ToList();
    }

    public string GetUsedRangeAddress(string sheetName)
    {
        IXLWorksheet ws = _workbook.Worksheets.First(s => s.Name == sheetName);

        // Returns an empty string for a sheet with no used cells, instead of throwing.
        return ws.RangeUsed()?.RangeAddress.ToString(XLReferenceStyle.A1) ?? string.Empty;
    }

    public void Convert(
        string worksheetName,
        ImportRange importRange,
        string importRangeAddress,
        IProgressWindow progressWindow,
        ResultService resultService)
    {
        try
        {
            IXLWorksheet workSheet = _workbook.Worksheet(worksheetName);
            // An empty address falls back to the used range even when a fixed range was requested;
            // a completely empty sheet falls back to the single cell A1, so the conversion always
            // has a range to work on.
            IXLRange range = importRange == ImportRange.UsedArea || string.IsNullOrEmpty(importRangeAddress)
                ? workSheet.RangeUsed() ?? workSheet.Range("A1")
                : workSheet.Range(importRangeAddress);
            Convert(workSheet, importRange, range, progressWindow, resultService);
        }
        catch (Exception exception)
        {
            // On failure the previous table is dropped and XTable is set to null, so callers can
            // tell that this conversion failed.
            PluginLogger.Error(exception, $"Ошибка конвертации листа \"{worksheetName}\"", nameof(Convert));
            resultService.Add($"{Language.GetItem("m6")} \"{worksheetName}\". {Language.GetCommonItem("error")}: {exception.Message}", ResultItemType.Error);
            XTable = null;
        }
    }

    /// <summary>
    /// Refreshes a stored table: the resolved range is written back into excelTable, and hasSheet
    /// is false when the sheet is missing or the conversion fails.
    /// </summary>
    public void Convert(ExcelTable excelTable, IProgressWindow progressWindow, ResultService resultService, out bool hasSheet)
    {
        try
        {
            IXLWorksheet workSheet = _workbook.Worksheet(excelTable.SourceSheet);
            if (workSheet != null)
            {
                hasSheet = true;
                IXLRange range;
                if (excelTable.ImportRange == ImportRange.UsedArea)
                {
                    range = workSheet.RangeUsed() ?? workSheet.Range("A1");
                }
                else
                {
                    if (string.IsNullOrEmpty(excelTable.ImportRangeAddress))
                    {
                        // Changes the stored table's mode to UsedArea, so later refreshes also
                        // follow the used range.
                        excelTable.ImportRange = ImportRange.UsedArea;
                        range = workSheet.RangeUsed() ?? workSheet.Range("A1");
                    }
                    else
                        range = workSheet.Range(excelTable.ImportRangeAddress);
                }

                // Stores the address that was actually imported, for example "B2:F10", so the
                // stored table keeps the real extent even when the used range has grown or shrunk.
                excelTable.ImportRangeAddress = range.RangeAddress.ToString(XLReferenceStyle.A1);
                Convert(workSheet, excelTable.ImportRange, range, progressWindow, resultService);
            }
            else
            {
                PluginLogger.Warning($"Лист \"{excelTable.SourceSheet}\" отсутствует в файле \"{_sourceFileName}\"", nameof(Convert));
                hasSheet = false;
            }
        }
        catch (Exception exception)
        {
            PluginLogger.Error(exception, $"Ошибка конвертации листа \"{excelTable.SourceSheet}\" при обновлении", nameof(Convert));
            resultService.Add($"{Language.GetItem("m6")} \"{excelTable.SourceSheet}\". {Language.GetCommonItem("error")}: {exception.Message}", ResultItemType.Error);
            XTable = null;
            hasSheet = false;
        }
    }

    /// <summary>
    /// Returns raw cell text without any geometry; unlike Convert, exceptions are not caught here.
    /// </summary>
    public ExcelSheetData GetData(string worksheetName, string importRange)
    {
        return GetData(_workbook.Worksheet(worksheetName), importRange);
    }

    #region helpers

    /// <summary>
    /// Copies the displayed value of every cell in the range row by row into a grid, including
    /// cells in hidden rows and columns; merged regions are not expanded, so only the cell holding
    /// the value has text.
    /// </summary>
    private static ExcelSheetData GetData(IXLWorksheet workSheet, string importRange)
    {
        ExcelSheetData result = new ExcelSheetData(workSheet.Name);

        IXLRange range = string.IsNullOrEmpty(importRange) ? workSheet.RangeUsed() ?? workSheet.Range("A1") : workSheet.Range(importRange);
        int firstRow = range.FirstRow().RowNumber();
        int lastRow = range.LastRow().RowNumber();
        int firstColumn = range.FirstColumn().ColumnNumber();
        int lastColumn = range.LastColumn().ColumnNumber();
        for (int rNumber = firstRow; rNumber <= lastRow; rNumber++)
        {
            var rowData = new List<ExcelCellData>();
            for (int cNumber = firstColumn; cNumber <= lastColumn; cNumber++)
            {
                // Each cell contributes its Value converted to a string, so an empty cell gives an
                // empty string and the grid stays rectangular.
                rowData.Add(new ExcelCellData(workSheet.Cell(rNumber, cNumber).Value.ToString()));
            }

            result.Add(rowData);
        }

        return result;
    }

    private static bool IsAvailableCellSize(XCellRectangle rectangle)
    {
        // A cell is kept if either side is larger than 0.01, so a zero-width cell in a tall row
        // still passes; it is dropped only when both sides are effectively zero.
        return Math.Abs(rectangle.Height) > 0.01 || Math.Abs(rectangle.Width) > 0.01;
    }

    private static bool Intersect(IXLRangeBase range, IXLCell cell)
    {
        // Tests containment, not overlap, so for a single cell it finds the merged region that the
        // cell belongs to.
        return range.Contains(cell);
    }

    /// <summary>
    /// Sets XTable and fills it with cells and pictures; GetCellRectangle reads XTable.PrintScale,
    /// so XTable must be created before the cell loop.
    /// </summary>
    private void Convert(IXLWorksheet ws, ImportRange importRange, IXLRange range, IProgressWindow progressWindow, ResultService resultService)
    {
        var scalingFactor = UnitConverters.GetScalingAtMouse();

        // Масштаб печати из файла (настройка печати) приоритетнее значения "вычисляемого" по разрешению принтера
        double printScale;
        // A print scale stored in the file's page setup is used first; ExcelUtils.GetPrintScale is
        // used only when the sheet has no entry.
        if (_printScales.TryGetValue(ws.Name, out int printScalePercent))
            printScale = printScalePercent / 100.0;
        else
            printScale = ExcelUtils.GetPrintScale(ws);

        XTable = new XTable(ws, importRange, range, _workbook, _sourceFileName, scalingFactor, printScale);

        // Logged before conversion so that sizing details are recorded even if a later step fails.
        LogWorksheetInfo(ws, importRange, range, scalingFactor, printScale);

        // Holds the addresses of merged-region cells that are already handled; Contains is a
        // linear search, so cost grows with the number of merged cells.
        var checkedCells = new List<string>();
        // The progress maximum counts every cell in the range, and progress moves on for skipped
        // cells too, so it reaches the maximum exactly at the end.
        progressWindow.SetSecondProgressMaximum(range.Cells().Count());
        var progress = 1;
        var firstRow = range.FirstRow().RowNumber();
        var lastRow = range.LastRow().RowNumber();
        var firstColumn = range.FirstColumn().ColumnNumber();
        var lastColumn = range.LastColumn().ColumnNumber();
        for (int rNumber = firstRow; rNumber <= lastRow; rNumber++)
        {
            for (int cNumber = firstColumn; cNumber <= lastColumn; cNumber++)
            {
                progressWindow.SetSecondProgressValue(progress++);
                var cell = ws.Cell(rNumber, cNumber);

                // Hidden rows and columns produce no cells, but the positions of later cells still
                // come from ExcelUtils, so they are computed independently of this skip.
                if (cell.WorksheetColumn().IsHidden || cell.WorksheetRow().IsHidden)
                    continue;
                if (checkedCells.Contains(cell.Address.ToString()))
                    continue;

                IXLRange mergedRange = null;
                // The first cell of a merged region that the scan reaches expands the whole
                // region; the other cells of that region are then skipped by checkedCells.
                if (cell.IsMerged())
                {
                    foreach (IXLRange mr in ws.MergedRanges)
                    {
                        if (Intersect(mr, cell))
                        {
                            mergedRange = mr;
                            break;
                        }
                    }

                    if (mergedRange != null)
                    {
                        // Объединенные ячейки
                        for (int rm = mergedRange.FirstRow().RowNumber(); rm <= mergedRange.LastRow().RowNumber(); rm++)
                        {
                            var cm = mergedRange.FirstColumn().ColumnNumber();
                            while (cm <= mergedRange.LastColumn().ColumnNumber())
                            {
                                var mergedCell = ws.Cell(rm, cm);
                                if (!checkedCells.Contains(mergedCell.Address.ToString()))
                                {
                                    checkedCells.Add(mergedCell.Address.ToString());

                                    // Each part of the merge is sized as a plain cell, with
                                    // isMerged false, so the border pieces tile the region
                                    // exactly.
                                    var mergedCellRectangle = GetCellRectangle(ws, mergedCell, false, scalingFactor);

                                    // A part with no size is still marked as checked but adds no
                                    // border piece.
                                    if (!IsAvailableCellSize(mergedCellRectangle))
                                    {
                                        cm++;
                                        continue;
                                    }

                                    try
                                    {
                                        var mca = XCell.CreateForBorder(mergedCell, XTable, mergedCellRectangle, rm, cm);

                                        // Removes the borders that lie between parts of the merge.
                                        // For a 2×3 merge, cells in the first column lose their
                                        // right border, the middle column loses left and right,
                                        // and the last column loses its left, so only the outer
                                        // outline remains.
                                        if (mergedRange.ColumnCount() > 1)
                                        {
                                            if (cm == mergedRange.FirstColumn().ColumnNumber())
                                                mca.Borders.RightBorder = XLBorderStyleValues.None;
                                            if (cm > mergedRange.FirstColumn().ColumnNumber() &&
                                                cm < mergedRange.LastColumn().ColumnNumber())
                                            {
                                                mca.Borders.RightBorder = XLBorderStyleValues.None;
                                                mca.Borders.LeftBorder = XLBorderStyleValues.None;
                                            }

                                            if (cm == mergedRange.LastColumn().ColumnNumber())
                                                mca.Borders.LeftBorder = XLBorderStyleValues.None;
                                        }

                                        // The same rule applies vertically: the top row loses its
                                        // bottom border, the middle rows lose both, and the last
                                        // row loses its top.
                                        if (mergedRange.RowCount() > 1)
                                        {
                                            if (rm == mergedRange.FirstRow().RowNumber())
                                                mca.Borders.BottomBorder = XLBorderStyleValues.None;
                                            if (rm > mergedRange.FirstRow().RowNumber() &&
                                                rm < mergedRange.LastRow().RowNumber())
                                            {
                                                mca.Borders.BottomBorder = XLBorderStyleValues.None;
                                                mca.Borders.TopBorder = XLBorderStyleValues.None;
                                            }

                                            if (rm == mergedRange.LastRow().RowNumber())
                                                mca.Borders.TopBorder = XLBorderStyleValues.None;
                                        }

                                        // Any exception from creating a border piece is logged and
                                        // reported, and the scan goes on with the next part.
                                        XTable.Cells.Add(mca);
                                    }
                                    catch (Exception exception)
                                    {
                                        PluginLogger.Error(exception, $"Ошибка чтения ячейки {mergedCell.Address} (объединенная область {mergedRange.RangeAddress})", nameof(Convert));
                                        resultService.Add($"{Language.GetItem("m15")}: {exception.Message}", cell.Address.ToString(), ResultItemType.Error);
                                    }
                                }

                                cm++;
                            }
                        }
                    }
                }

                // Besides the border pieces, the cell that triggered the merge also gets one XCell
                // that spans the whole region and carries mergedRange; for an unmerged cell
                // mergedRange stays null.
                var cellRectangle = GetCellRectangle(ws, cell, cell.IsMerged(), scalingFactor);
                if (IsAvailableCellSize(cellRectangle))
                {
                    try
                    {
                        XTable.Cells.Add(XCell.Create(cell, XTable, cellRectangle, mergedRange, rNumber, cNumber));
                    }
                    catch (Exception exception)
                    {
                        PluginLogger.Error(exception, $"Ошибка чтения ячейки {cell.Address}", nameof(Convert));
                        resultService.Add($"{Language.GetItem("m15")}: {exception.Message}", cell.Address.ToString(), ResultItemType.Error);
                    }
                }
            }
        }

        // Only BMP, JPEG and PNG pictures are imported; other formats are skipped without a
        // message.
        foreach (IXLPicture picture in ws.Pictures)
        {
            switch (picture.Format)
            {
                case XLPictureFormat.Bmp:
                case XLPictureFormat.Jpeg:
                case XLPictureFormat.Png:
                    XTable.Pictures.Add(new XPicture(picture, scalingFactor, XTable.PrintScale,
                        Path.GetFileNameWithoutExtension(_sourceFileName)));
                    break;
            }
        }

        PluginLogger.Info($"Конвертация листа \"{ws.Name}\" завершена: ячеек {XTable.Cells.Count} (для границ {XTable.Cells.Count(c => c.IsForBorderCreation)}), изображений {XTable.Pictures.Count}", nameof(Convert));
        // Shows the collected messages once per sheet, after both cells and pictures are done.
        resultService.Show(ModPlus.GetRevitWindowHandle());
    }

    /// <summary>
    /// Записать параметры листа и таблицы в лог просмотра для разбора проблем с размерами
    /// </summary>
    private void LogWorksheetInfo(IXLWorksheet ws, ImportRange importRange, IXLRange range, double scalingFactor, double printScale)
    {
        // Any error here is only logged, so diagnostic logging can never stop a conversion.
        try
        {
            int dpi = ExcelUtils.GetPrinterDpi(ws);
            IXLFont stdFont = _workbook.Style.Font;

            // Invariant formatting keeps decimal points and number formats the same whatever the
            // current culture.
            PluginLogger.Info(
                FormattableString.Invariant($"Лист \"{ws.Name}\", область {importRange}: {range.RangeAddress.ToString(XLReferenceStyle.A1)}. ") +
                FormattableString.Invariant($"Масштаб экрана {scalingFactor}, масштаб печати {printScale} (из файла: {_printScales.ContainsKey(ws.Name)}), ") +
                FormattableString.Invariant($"DPI принтера {dpi} (в файле: {ws.PageSetup.HorizontalDpi}), ") +
                FormattableString.Invariant($"MDW 96 DPI = {ExcelUtils.GetMaxDigitWidth(_workbook, 96)}, MDW {dpi} DPI = {ExcelUtils.GetMaxDigitWidth(_workbook, dpi)}, ") +
                FormattableString.Invariant($"шрифт \"{stdFont.FontName}\" {stdFont.FontSize}, ширина столбца по умолчанию {ws.ColumnWidth}, высота строки по умолчанию {ws.RowHeight}"),
                nameof(LogWorksheetInfo));

            var firstColumn = range.FirstColumn().ColumnNumber();
            var lastColumn = range.LastColumn().ColumnNumber();
            var columnsInfo = new List<string>();
            for (var cNumber = firstColumn; cNumber <= lastColumn; cNumber++)
            {
                IXLColumn column = ws.Column(cNumber);
                columnsInfo.Add(FormattableString.Invariant($"{column.ColumnLetter()} = {column.Width:0.####} ({ExcelUtils.GetWidthInPixels(column)} px){(column.IsHidden ? " скрыт" : string.Empty)}"));
            }

            PluginLogger.Info($"Столбцы Excel (ширина в ClosedXML, px при 96 DPI): {string.Join("; ", columnsInfo)}", nameof(LogWorksheetInfo));

            var firstRow = range.FirstRow().RowNumber();
            var lastRow = range.LastRow().RowNumber();
            var rowsInfo = new List<string>();
            for (var rNumber = firstRow; rNumber <= lastRow; rNumber++)
            {
                IXLRow row = ws.Row(rNumber);
                rowsInfo.Add(FormattableString.Invariant($"{rNumber} = {row.Height:0.##} pt{(row.IsHidden ? " скрыта" : string.Empty)}"));
            }

            PluginLogger.Info($"Строки Excel (высота): {string.Join("; ", rowsInfo)}", nameof(LogWorksheetInfo));

            // Lists only merged regions that overlap the imported range, even partly.
            var merges = ws.MergedRanges
                .Where(m => m.Intersects(range))
                .Select(m => m.RangeAddress.ToString(XLReferenceStyle.A1))
                .ToList();
            PluginLogger.Info($"Объединенные ячейки ({merges.Count}): {string.Join(", ", merges)}", nameof(LogWorksheetInfo));
        }
        catch (Exception exception)
        {
            PluginLogger.Error(exception, "Ошибка записи в лог параметров листа", nameof(LogWorksheetInfo));
        }
    }

    /// <summary>
    /// Returns the cell's box in screen pixels. Left and width come from ExcelUtils in pixels,
    /// while top and height are in points and are converted vertically. Every part is then
    /// multiplied by the screen scaling and the print scale; for example, a 64 px column with
    /// scaling 1.25 and print scale 0.85 becomes 64 × 1.25 × 0.85 = 68.
    /// </summary>
    private XCellRectangle GetCellRectangle(IXLWorksheet ws, IXLCell cell, bool isMerged, double scalingFactor)
    {
        double height = 0;
        int width = 0;
        var top = ExcelUtils.GetTop(cell);
        var left = ExcelUtils.GetLeftInPixels(cell);

        // For a merged cell the size covers the whole region: the heights of all its rows are
        // added up in points, and the widths of all its columns are added up in pixels.
        if (isMerged)
        {
            foreach (IXLRange mr in ws.MergedRanges)
            {
                if (Intersect(mr, cell))
                {
                    // Each row's Height is in points; the total is converted to pixels only once,
                    // below.
                    for (int rNumber = mr.FirstRow().RowNumber(); rNumber <= mr.LastRow().RowNumber(); rNumber++)
                    {
                        height += ws.Row(rNumber).Height;
                    }

                    width = ExcelUtils.GetColumnsWidthInPixels(ws, mr.FirstColumn().ColumnNumber(),
                        mr.LastColumn().ColumnNumber());

                    break;
                }
            }
        }
        else
        {
            width = ExcelUtils.GetWidthInPixels(cell.WorksheetColumn());
            height = cell.WorksheetRow().Height;
        }

        double printScale = XTable.PrintScale;

        // The top comes from the cell itself even in the merged case, so the box starts at the
        // cell passed in.
        var xCellRectangle = new XCellRectangle(
            left * scalingFactor * printScale,
            UnitConverters.ConvertPtToPx_Vertical(top, scalingFactor) * printScale,
            width * scalingFactor * printScale,
            UnitConverters.ConvertPtToPx_Vertical(height, scalingFactor) * printScale);
        return xCellRectangle;
    }

    #endregion

    /// <summary>
    /// Dispose
    /// </summary>
    public void Dispose()
    {
        // Releases the workbook; after this the reader's other methods cannot be used.
        _workbook.Dispose();
    }
}
