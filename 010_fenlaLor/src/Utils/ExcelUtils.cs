using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using ClosedXML.Excel;
using ClosedXML.Graphics;

namespace fenlaLor.Utils;

/// <summary>Методики работы с Excel</summary>
public static class ExcelUtils
{
    /// <summary>Размер линии сетки в пикселях на экране.</summary>
    public const double GridLineWidthInPixels = 1;
    
    /// <summary>
    /// Widths are computed at printer DPI and then scaled to this screen DPI.
    /// </summary>
    private const double ScreenDpi = 96.0;
    private const int DefaultPrinterDpi = 600;
    
    /// <summary>
    /// Added to an explicitly set column width to turn it into the stored file width.
    /// </summary>
    private const double WidthDeviation = 0.710625;

    /// <summary>Смещение сверху конкретной ячейки</summary>
    /// <param name="cell">Ячейка Excel</param>
    public static double GetTop(this IXLCell cell)
    {
        var ws = cell.Worksheet;
        double top = 0;
        // Row numbers are one-based; hidden rows above the cell add nothing to the offset.
        for (int index = 1; index < cell.Address.RowNumber; index++)
        {
            if (ws.Row(index).IsHidden)
                continue;
            var rowHeight = ws.Row(index).Height;
            top += rowHeight;
        }

        return top;
    }
    
    /// <summary>Смещение слева конкретной ячейки</summary>
    /// <param name="cell">Ячейка Excel</param>
    public static int GetLeftInPixels(this IXLCell cell)
    {
        var ws = cell.Worksheet;
        int leftPx = 0;
        for (int index = 1; index < cell.Address.ColumnNumber; index++)
        {
            var column = ws.Column(index);
            if (column.IsHidden)
                continue;
            leftPx += column.GetWidthInPixels();
        }

        return leftPx;
    }

    /// <summary>Суммарная ширина диапазона столбцов в пикселях на экране.</summary>
    /// <param name="ws">Рабочий лист</param>
    /// <param name="firstColumn">Номер первого столбца диапазона</param>
    /// <param name="lastColumn">Номер последнего столбца диапазона</param>
    public static int GetColumnsWidthInPixels(this IXLWorksheet ws, int firstColumn, int lastColumn)
    {
        int totalWidthPx = 0;
        for (int columnNumber = firstColumn; columnNumber <= lastColumn; columnNumber++)
        {
            var column = ws.Column(columnNumber);
            if (column.IsHidden)
                continue;
            totalWidthPx += column.GetWidthInPixels();
        }

        return totalWidthPx;
    }

    /// <summary>Ширина столбца в пикселях на экране.</summary>
    /// <param name="column">Столбец Excel</param>
    public static int GetWidthInPixels(this IXLColumn column)
    {
        var ws = column.Worksheet;
        // Excel считает ширину столбца в файле в единицах символа "0",
        // а в окне отображает её как ширину в пикселях печати с DPI принтера.
        int mdw = ws.Workbook.GetMaxDigitWidth((int)ScreenDpi);
        double displayedWidth = column.Width;
        // Zero or negative width is treated as an invisible column.
        if (displayedWidth <= 0)
            return 0;

        // A column at the sheet's default width is converted from character count; any other width
        // is already close to the file width.
        double fileWidth = Math.Abs(displayedWidth - ws.ColumnWidth) < 1e-9
            ? NoCToFileWidth(displayedWidth, mdw)
            : displayedWidth + WidthDeviation;

        int printerDpi = ws.GetPrinterDpi();

        int printWidthPx = FileWidthToPixels(fileWidth, ws.Workbook.GetMaxDigitWidth(printerDpi));
        // Example: 700 printer pixels at 600 DPI give 112 screen pixels.
        double displayWidthPx = printWidthPx * ScreenDpi / printerDpi;
        return (int)Math.Round(displayWidthPx, MidpointRounding.AwayFromZero);
    }

    /// <summary>DPI принтера для листа (копия логики ColumnItem.PrinterDpi в ClosedXML).</summary>
    public static int GetPrinterDpi(this IXLWorksheet ws)
    {
        int dpi = ws.PageSetup.HorizontalDpi;
        // A missing or zero DPI in the page setup falls back to 600.
        return dpi > 0 ? dpi : DefaultPrinterDpi;
    }

    /// <summary>Горизонтальный отступ содержимого ячейки (converter._Margin): MDW/4.</summary>
    public static double GetTextMarginInPixels(this IXLWorksheet ws)
    {
        int printerDpi = ws.GetPrinterDpi();
        int mdw = ws.Workbook.GetMaxDigitWidth(printerDpi);
        return Math.Ceiling(mdw / 4.0) * ScreenDpi / printerDpi;
    }

    /// <summary>Шаг одного уровня отступа (RowCellCache.Indent: MaxDigitWidth).</summary>
    public static double GetIndentWidthInPixels(this IXLWorksheet ws)
    {
        int printerDpi = ws.GetPrinterDpi();
        return ws.Workbook.GetMaxDigitWidth(printerDpi) * ScreenDpi / printerDpi;
    }

    /// <summary>Коэффициент масштаба печати листа (доля от 1, т.е. PageSetup.Scale / 100).</summary>
    public static double GetPrintScale(this IXLWorksheet ws)
    {
        int scale = ws.PageSetup.Scale;
        // A zero scale is treated as 100 per cent.
        return scale > 0 ? scale / 100.0 : 1;
    }

    /// <summary>Кэш MDW на книгу: значение зависит только от DPI, WeakTable не даёт книге "протечь".</summary>
    private static readonly ConditionalWeakTable<IXLWorkbook, MdwHolder> MdwCache = new();

    /// <summary>Максимальная ширина цифры шрифта книги в пикселях на заданном DPI (converter._MaxDigitWidth).</summary>
    public static int GetMaxDigitWidth(this IXLWorkbook workbook, int dpi)
    {
        // The per-workbook holder disappears with the workbook; inside it each DPI is computed
        // only once.
        var holder = MdwCache.GetValue(workbook, _ => new MdwHolder());
        return holder.Values.GetOrAdd(dpi, d => CalculateMaxDigitWidth(workbook, d));
    }

    /// <summary>File = floor((256*W + floor(128/MDW))/256 * MDW) (converter.FileWidth_Xls).</summary>
    private static int FileWidthToPixels(double fileWidth, int mdw)
    {
        double nc = (256.0 * fileWidth + Math.Truncate(128.0 / mdw)) / 256.0;
        double emu = nc * mdw;
        // 1e-6 компенсирует погрешность double в целых значениях пикселей
        // (напр. C/4/Zoom даёт 11.999999999999998 вместо 12).
        return (int)Math.Truncate(emu + 1e-6);
    }

    /// <summary>Обратное к NoC: File = trunc((w*MDW + W)/MDW*256)/256 (NoC_Width).</summary>
    private static double NoCToFileWidth(double noc, int mdw)
    {
        // Padding is twice a quarter of MDW rounded up, plus one pixel; MDW 7 gives 5.
        int w = 2 * (int)Math.Ceiling(mdw / 4.0) + 1;
        return Math.Truncate((noc * mdw + w) / mdw * 256) / 256;
    }

    private static int CalculateMaxDigitWidth(IXLWorkbook workbook, int dpi)
    {
        try
        {
            double width = DefaultGraphicEngine.Instance.Value.GetMaxDigitWidth(workbook.Style.Font, dpi);
            int rounded = (int)Math.Round(width, MidpointRounding.AwayFromZero);
            if (rounded > 0)
                return rounded;
        }
        catch
        {
            // Движок может не загрузиться (напр. нет Skia в окружении) — берём эвристику ниже.
        }

        // Грубая эвристика по умолчанию: 7 пикселей на 96 DPI (ширина "0" типового шрифта).
        return Math.Max(1, (int)Math.Round(7.0 * dpi / ScreenDpi, MidpointRounding.AwayFromZero));
    }

    private sealed class MdwHolder
    {
        public ConcurrentDictionary<int, int> Values { get; } = new();
    }
}
