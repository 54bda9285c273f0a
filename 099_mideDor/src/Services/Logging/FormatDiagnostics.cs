/*
 * Writes print-time diagnostics about whether the plugin's paper formats from FormatsService are
 * visible at three levels: Revit's PrintManager.PaperSizes, the Windows print-server forms for the
 * printer, and the driver's paper sizes read through System.Drawing PrinterSettings.
 * LogRevitPaperSizesSummary compares plugin format names with Revit's list by exact ordinal match.
 * Only when some names are missing does it call LogPluginFormatsState to check Windows forms and
 * the driver. LogFormatNotFound instead drills into a single format, running the Revit, driver and
 * Windows checks in turn, each reporting exact and look-alike name matches and, for the driver and
 * Windows levels, entries of the same size. All public entry points log through the shared
 * PrintCommand.Logger, return when it is null, and turn caught exceptions into warnings.
 */
namespace mideDor.Services.Logging;

using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using Abstractions;
using Autodesk.Revit.DB;
using Commands;
using Model.Printer;
using Services.Impl.Common;
using PaperSize = System.Drawing.Printing.PaperSize;

/// <summary>
/// Диагностика форматов, необходимых для печати.<br/>
/// Формат считается недоступным Revit-у, если его нет в списке
/// <see cref="PrintManager.PaperSizes"/>. Из-за этого все листы такого формата
/// не печатаются и не отображаются в диспетчере печати, при этом принтер
/// остается в списке и по нему печать проходит.<br/>
/// Поэтому при каждой печати в журнал записывается состояние форматов плагина:
/// какие форматы есть в списке Revit, а каких нет и почему.
/// </summary>
public static class FormatDiagnostics
{
    /// <summary>
    /// One hundredth of an inch is 25.4 / 100 = 0.254 mm. ToMm uses it because System.Drawing
    /// PaperSize reports Width and Height in hundredths of an inch.
    /// </summary>
    private const double MmPerHundredthInch = 0.254;
    /// <summary>
    /// Absolute tolerance for IsClose, which absorbs rounding from the inch conversion. For
    /// example, a driver width of 1169 hundredths converts to 296.926 mm, which is within 2 mm of
    /// 297.
    /// </summary>
    private const double SizeToleranceMm = 2.0;

    /// <summary>
    /// Похожие символы кириллического и латинского алфавитов. Используются
    /// только для поиска форматов с одинаково выглядящими именами.
    /// </summary>
    private static readonly Dictionary<char, char> Homoglyphs = new()
    {
        ['А'] = 'A', ['В'] = 'B', ['Е'] = 'E', ['К'] = 'K', ['М'] = 'M',
        ['Н'] = 'H', ['О'] = 'O', ['Р'] = 'P', ['С'] = 'C', ['Т'] = 'T',
        ['Х'] = 'X',
        ['а'] = 'a', ['е'] = 'e', ['о'] = 'o', ['р'] = 'p', ['с'] = 'c',
        ['у'] = 'y', ['х'] = 'x',
        ['×'] = 'x'
    };

    /// <summary> Имя в кавычках с указанием не-ASCII символов </summary>
    public static string DescribeName(string? name)
    {
        // A null name becomes a placeholder, so callers can pass any name straight into a log
        // line.
        if (name is null)
            return "<null>";

        // If anything below throws, the catch falls back to the plain quoted name without the
        // character annotation.
        try
        {
            // Collects each distinct character above 127, in order of first appearance, as
            // 'c'=U+XXXX with four uppercase hex digits. For example, Cyrillic 'А' becomes
            // 'А'=U+0410, which exposes Cyrillic letters hidden in a name that looks Latin.
            var nonAscii = name
                .Where(c => c > 127)
                .Distinct()
                .Select(c => $"'{c}'=U+{((int)c).ToString("X4", CultureInfo.InvariantCulture)}")
                .ToList();

            // Pure ASCII names are only quoted. Otherwise the list of non-ASCII characters is
            // appended after the name.
            return nonAscii.Count == 0
                ? $"\"{name}\""
                : $"\"{name}\" (не-ASCII: {string.Join(", ", nonAscii)})";
        }
        catch
        {
            return $"\"{name}\"";
        }
    }

    /// <summary> Описание формата для строчки в журнале </summary>
    public static string FormatLine(PrintFormat? format)
    {
        // Height is written before width. Both are interpolated with the current culture, unlike
        // DrawingLine and FormLine.
        return format is null
            ? "<null>"
            : $"{DescribeName(format.FormName)}, высота {format.HeightMm} мм, ширина {format.WidthMm} мм";
    }

    /// <summary>
    /// Сводка, которая пишется в журнал при каждой печати:
    /// какие форматы плагина есть в списке Revit, а каких нет.<br/>
    /// Дополнительные проверки (список форм Windows и драйвер принтера)
    /// выполняются только если есть расхождения со списком Revit.
    /// </summary>
    public static void LogRevitPaperSizesSummary(PrintManager? printManager, string printerName)
    {
        // The logger is a static shared with PrintCommand. Without it, or without a PrintManager,
        // nothing is logged.
        var logger = PrintCommand.Logger;
        if (logger is null || printManager is null)
            return;

        try
        {
            // The list is read once and reused for the count, the lookup set and the full dump
            // below.
            var revitSizes = GetRevitPaperSizeNames(printManager);

            logger.Info(
                $"[Форматы] Принтер в PrintManager: \"{printManager.PrinterName}\", принтер в настройках плагина: \"{printerName}\", " +
                $"форматов в PrintManager.PaperSizes: {revitSizes.Count}",
                nameof(LogRevitPaperSizesSummary));

            // Ordinal comparison. A mismatch only adds a warning, and the check still continues
            // with whatever list Revit returned.
            if (!string.Equals(printManager.PrinterName, printerName, StringComparison.Ordinal))
            {
                logger.Warn(
                    $"[Форматы] Принтер в PrintManager не совпадает с принтером в настройках плагина. " +
                    $"Revit отдает форматы другого принтера",
                    nameof(LogRevitPaperSizesSummary));
            }

            // The ordinal set means names differing only in case, spaces or look-alike letters
            // count as missing here. Fuzzy matching happens only in LogNameMatches. Duplicate
            // Revit names collapse into one entry.
            var revitSet = new HashSet<string>(revitSizes, StringComparer.Ordinal);

            // FormatsService.GetAllFormats is called again inside LogPluginFormatsState, so the
            // two passes each fetch the list separately.
            var allFormats = FormatsService.GetAllFormats();
            var missing = allFormats
                .Where(f => !revitSet.Contains(f.FormName))
                .ToList();

            // When nothing is missing, the method returns before the Windows and driver checks.
            // This includes the case of an empty plugin format list.
            if (missing.Count == 0)
            {
                logger.Info(
                    $"[Форматы] Все форматы плагина ({allFormats.Count}) есть в списке Revit",
                    nameof(LogRevitPaperSizesSummary));
                return;
            }

            // Reached only with at least one plugin format, because an empty list returned above.
            // When every format is absent, the entire Revit list is dumped instead of the missing
            // formats.
            if (missing.Count == allFormats.Count)
            {
                logger.Warn(
                    $"[Форматы] В списке Revit нет НИ ОДНОГО формата плагина ({allFormats.Count}). " +
                    $"Полный список PrintManager.PaperSizes:\n{string.Join("\n", revitSizes.Select(n => $"  \"{n}\""))}",
                    nameof(LogRevitPaperSizesSummary));
            }
            else
            {
                logger.Warn(
                    $"[Форматы] Нет в списке Revit: {missing.Count} из {allFormats.Count}. " +
                    "Листы этих форматов напечатать не удастся:\n" +
                    string.Join("\n", missing.Select(f => $"  {FormatLine(f)}")),
                    nameof(LogRevitPaperSizesSummary));
            }

            // Runs for both partial and total mismatch, so the Windows and driver levels are
            // examined whenever Revit lacks any plugin format.
            LogPluginFormatsState(printerName);
        }
        catch (Exception exception)
        {
            // Covers failures from the Revit API, FormatsService and the nested call alike,
            // reporting only the exception type and message.
            logger.Warn(
                $"[Форматы] Не удалось сравнить форматы плагина со списком Revit: {exception.GetType().Name}: {exception.Message}",
                nameof(LogRevitPaperSizesSummary));
        }
    }

    /// <summary>
    /// Состояние форматов плагина по формам Windows и драйверу принтера.
    /// </summary>
    public static void LogPluginFormatsState(string printerName)
    {
        var logger = PrintCommand.Logger;
        if (logger is null)
            return;

        try
        {
            // Groups all messages below under one scope that closes when the using block exits,
            // including on exceptions.
            using (logger.Scope(
                       $"Состояние форматов плагина для принтера \"{printerName}\"",
                       nameof(LogPluginFormatsState)))
            {
                // A failure to describe the printer is logged without stopping the form and driver
                // checks.
                try
                {
                    logger.Info(
                        $"Принтер: {WinApiManager.GetPrinterDescription(printerName)}",
                        nameof(LogPluginFormatsState));
                }
                catch (Exception exception)
                {
                    logger.Warn(
                        $"Не удалось получить сведения о принтере: {exception.GetType().Name}: {exception.Message}",
                        nameof(LogPluginFormatsState));
                }

                var allFormats = FormatsService.GetAllFormats();

                // Stays null if the forms cannot be read. The comparisons below then skip this
                // source instead of reporting every format as missing.
                HashSet<string>? windowsNames = null;
                try
                {
                    windowsNames = new HashSet<string>(
                        WinApiManager.EnumerateForms(printerName).Select(f => f.Name),
                        StringComparer.Ordinal);
                }
                catch (Exception exception)
                {
                    logger.Warn(
                        $"[Windows] Не удалось получить список форм: {exception.GetType().Name}: {exception.Message}",
                        nameof(LogPluginFormatsState));
                }

                // Same convention as windowsNames: null means the driver list was unavailable,
                // either because the printer is invalid or because the read threw.
                HashSet<string>? driverNames = null;
                try
                {
                    // GetDriverPaperSizes returns null when PrinterSettings reports the printer as
                    // invalid.
                    var driverSizes = GetDriverPaperSizes(printerName);
                    if (driverSizes is null)
                    {
                        logger.Warn(
                            $"[Драйвер] Принтер \"{printerName}\" недоступен (PrinterSettings.IsValid = False)",
                            nameof(LogPluginFormatsState));
                    }
                    else
                    {
                        driverNames = new HashSet<string>(driverSizes.Select(s => s.PaperName), StringComparer.Ordinal);
                        logger.Info(
                            $"[Драйвер] Форматов бумаги у драйвера: {driverSizes.Count}",
                            nameof(LogPluginFormatsState));

                        // The largest driver sizes are logged only when the driver list was
                        // obtained, and LogDriverLargest itself skips an empty list.
                        LogDriverLargest(logger, driverSizes);
                    }
                }
                catch (Exception exception)
                {
                    logger.Warn(
                        $"[Драйвер] Не удалось получить форматы бумаги: {exception.GetType().Name}: {exception.Message}",
                        nameof(LogPluginFormatsState));
                }

                // Lists plugin formats whose name has no exact ordinal match among the Windows
                // forms for this printer.
                if (windowsNames is not null)
                {
                    var notInWindows = allFormats
                        .Where(f => !windowsNames.Contains(f.FormName))
                        .ToList();
                    LogFormatsCount(
                        logger,
                        "[Windows] Форм Windows для форматов плагина",
                        allFormats.Count,
                        notInWindows,
                        "Нет в формах Windows");
                }

                // Lists plugin formats whose name has no exact ordinal match among the driver's
                // paper names.
                if (driverNames is not null)
                {
                    var notInDriver = allFormats
                        .Where(f => !driverNames.Contains(f.FormName))
                        .ToList();
                    LogFormatsCount(
                        logger,
                        "[Драйвер] Форматов плагина у драйвера",
                        allFormats.Count,
                        notInDriver,
                        "Нет у драйвера");
                }

                // Needs both sets. A format found among the Windows forms but missing from the
                // driver's names is reported as invisible to Revit.
                if (windowsNames is not null && driverNames is not null)
                {
                    var formOnly = allFormats
                        .Where(f => windowsNames.Contains(f.FormName) && !driverNames.Contains(f.FormName))
                        .ToList();
                    if (formOnly.Count > 0)
                    {
                        logger.Warn(
                            $"Есть в формах Windows, но драйвер принтера их не отдает: {formOnly.Count}. " +
                            $"Revit такие форматы не увидит:\n" +
                            string.Join("\n", formOnly.Select(f => $"  {FormatLine(f)}")),
                            nameof(LogPluginFormatsState));
                    }
                }
            }
        }
        catch (Exception exception)
        {
            logger.Warn(
                $"Ошибка диагностики форматов: {exception.GetType().Name}: {exception.Message}",
                nameof(LogPluginFormatsState));
        }
    }

    /// <summary>
    /// Полная диагностика одного формата, который не найден в списке Revit.
    /// </summary>
    public static void LogFormatNotFound(PrintManager? printManager, string printerName, PrintFormat? format)
    {
        // Without a format there is nothing to diagnose, so the method returns immediately.
        var logger = PrintCommand.Logger;
        if (logger is null || format is null)
            return;

        try
        {
            using (logger.Scope(
                       $"Диагностика: формат {DescribeName(format.FormName)} не найден",
                       nameof(LogFormatNotFound)))
            {
                logger.Info(
                    $"Искомый формат: {FormatLine(format)}, ориентация: {format.OrientationType}",
                    nameof(LogFormatNotFound));

                // Levels run in the order Revit, driver, Windows. Each has its own try/catch, so a
                // failure at one level still lets the later ones log.
                LogRevitLevel(logger, printManager!, format);
                LogDriverLevel(logger, printerName, format);
                LogWindowsFormsLevel(logger, printerName, format);
            }
        }
        catch (Exception exception)
        {
            logger.Warn(
                $"Ошибка диагностики формата: {exception.GetType().Name}: {exception.Message}",
                nameof(LogFormatNotFound));
        }
    }

    /// <summary> Список форматов Revit </summary>
    private static void LogRevitLevel(ILogService logger, PrintManager printManager, PrintFormat format)
    {
        try
        {
            // Re-reads PrintManager.PaperSizes rather than reusing the list from the summary pass.
            var sizeNames = GetRevitPaperSizeNames(printManager);
            logger.Info(
                $"[Revit] Принтер в PrintManager: \"{printManager.PrinterName}\", форматов: {sizeNames.Count}",
                nameof(LogRevitLevel));

            // Reports whether the exact name exists and lists look-alike names that differ only by
            // normalization.
            LogNameMatches(logger, "[Revit]", sizeNames, format.FormName);

            // The full list is always dumped at this level, even when an exact match exists.
            logger.Info(
                $"[Revit] Полный список PrintManager.PaperSizes:\n{string.Join("\n", sizeNames.Select(n => $"  \"{n}\""))}",
                nameof(LogRevitLevel));
        }
        catch (Exception exception)
        {
            logger.Warn(
                $"[Revit] Не удалось получить список форматов: {exception.GetType().Name}: {exception.Message}",
                nameof(LogRevitLevel));
        }
    }

    /// <summary> Размеры форматов драйвера принтера </summary>
    private static void LogDriverLevel(ILogService logger, string printerName, PrintFormat format)
    {
        try
        {
            // A null result means PrinterSettings.IsValid was false. The method returns early with
            // a warning, and no size comparison is done.
            var driverSizes = GetDriverPaperSizes(printerName);
            if (driverSizes is null)
            {
                logger.Warn(
                    $"[Драйвер] Принтер \"{printerName}\" недоступен (PrinterSettings.IsValid = False)",
                    nameof(LogDriverLevel));
                return;
            }

            logger.Info(
                $"[Драйвер] Принтер \"{printerName}\", форматов бумаги: {driverSizes.Count}",
                nameof(LogDriverLevel));

            // Compares by PaperName, which is the name the driver exposes.
            LogNameMatches(logger, "[Драйвер]", driverSizes.Select(s => s.PaperName).ToList(), format.FormName);

            // Each driver size is converted to millimetres and matched against the format in
            // either orientation, within SizeToleranceMm.
            var sameSize = driverSizes
                .Where(s => IsSameSize(ToMm(s.Width), ToMm(s.Height), format))
                .ToList();

            logger.Info(
                sameSize.Count == 0
                    ? "[Драйвер] Форматов с такими же размерами (в любой ориентации) нет"
                    : $"[Драйвер] Форматы с такими же размерами (в любой ориентации):\n{string.Join("\n", sameSize.Select(s => $"  {DrawingLine(s)}"))}",
                nameof(LogDriverLevel));

            // The full driver list below can be long, so the largest entries are also logged on
            // their own.
            LogDriverLargest(logger, driverSizes);

            logger.Info(
                $"[Драйвер] Полный список:\n{string.Join("\n", driverSizes.Select(s => $"  {DrawingLine(s)}"))}",
                nameof(LogDriverLevel));
        }
        catch (Exception exception)
        {
            logger.Warn(
                $"[Драйвер] Не удалось получить форматы бумаги: {exception.GetType().Name}: {exception.Message}",
                nameof(LogDriverLevel));
        }
    }

    /// <summary> Формы Windows печати (сервера печати) </summary>
    private static void LogWindowsFormsLevel(ILogService logger, string printerName, PrintFormat format)
    {
        try
        {
            // Flags values are labelled in the log as 1 built-in, 0 user-defined and 2 from the
            // driver. Forms with any other value appear only in the total.
            var forms = WinApiManager.EnumerateForms(printerName);
            logger.Info(
                $"[Windows] Форм на сервере печати: {forms.Count} " +
                $"(встроенных: {forms.Count(f => f.Flags == 1)}, " +
                $"пользовательских: {forms.Count(f => f.Flags == 0)}, " +
                $"от драйвера: {forms.Count(f => f.Flags == 2)})",
                nameof(LogWindowsFormsLevel));

            LogNameMatches(logger, "[Windows]", forms.Select(f => f.Name).ToList(), format.FormName);

            // Exact ordinal == comparison. If several forms share the name, only the first one is
            // taken.
            var exactMatch = forms.FirstOrDefault(f => f.Name == format.FormName);
            if (exactMatch is not null)
            {
                logger.Info(
                    $"[Windows] Форма с таким именем: {FormLine(exactMatch)}",
                    nameof(LogWindowsFormsLevel));
            }

            // Skips the exact-name form by reference, so it is not listed a second time as a
            // same-size form. When exactMatch is null, nothing is excluded.
            var sameSize = forms
                .Where(f => !ReferenceEquals(f, exactMatch) && IsSameSize(f.WidthMm, f.HeightMm, format))
                .ToList();

            logger.Info(
                sameSize.Count == 0
                    ? "[Windows] Других форм с такими же размерами (в любой ориентации) нет"
                    : $"[Windows] Другие формы с такими же размерами (в любой ориентации):\n{string.Join("\n", sameSize.Select(f => $"  {FormLine(f)}"))}",
                nameof(LogWindowsFormsLevel));
        }
        catch (Exception exception)
        {
            logger.Warn(
                $"[Windows] Не удалось получить список форм: {exception.GetType().Name}: {exception.Message}",
                nameof(LogWindowsFormsLevel));
        }
    }

    /// <summary> «Заголовок: X из Y» с перечислением недостающих форматов </summary>
    private static void LogFormatsCount(
        ILogService logger,
        string title,
        int total,
        List<PrintFormat> missing,
        string missingTitle)
    {
        // For example, with total 12 and 3 missing, this logs "9 из 12" as a warning followed by
        // three format lines. With none missing, it logs an info line only.
        var ok = total - missing.Count;
        if (missing.Count == 0)
        {
            logger.Info(
                $"{title}: {ok} из {total}",
                nameof(LogFormatsCount));
        }
        else
            logger.Warn(
                $"{title}: {ok} из {total}. {missingTitle}:\n" +
                string.Join("\n", missing.Select(f => $"  {FormatLine(f)}")),
                nameof(LogFormatsCount));
    }

    /// <summary> Самый большой формат драйвера по площади и по большей стороне </summary>
    private static void LogDriverLargest(ILogService logger, List<PaperSize> sizes)
    {
        // The empty check is required because First throws on an empty sequence.
        if (sizes.Count == 0)
            return;

        // The product is computed in long to avoid int overflow for very large sizes.
        // OrderByDescending is stable, so ties keep the first driver entry.
        var byArea = sizes
            .OrderByDescending(s => (long)s.Width * s.Height)
            .First();
        // Picks the size with the longest side regardless of orientation. It can differ from the
        // largest-area entry, for example a long narrow roll format.
        var byLongSide = sizes
            .OrderByDescending(s => Math.Max(s.Width, s.Height))
            .First();

        logger.Info(
            $"[Драйвер] Наибольший по площади формат: {DrawingLine(byArea)}",
            nameof(LogDriverLargest));
        logger.Info(
            $"[Драйвер] Формат с наибольшей стороной: {DrawingLine(byLongSide)}",
            nameof(LogDriverLargest));
    }

    /// <summary>
    /// Совпадение имени с искомым и поиск похожих имен
    /// (пробелы, регистр, выглядящие одинаково буквы кириллицы и латиницы).
    /// </summary>
    private static void LogNameMatches(ILogService logger, string prefix, List<string> names, string target)
    {
        // List.Contains here is exact and case-sensitive, using default string equality.
        if (names.Contains(target))
            logger.Info($"{prefix} Точное совпадение имени: есть", nameof(LogNameMatches));
        else
            logger.Warn($"{prefix} Точного совпадения имени нет", nameof(LogNameMatches));

        // Look-alikes exclude the exact target itself. For example, a Cyrillic "А3" and a Latin "a
        // 3" both normalize to "a3", so each would be reported when searching for the other.
        var normalizedTarget = NormalizeName(target);
        var similar = names
            .Where(n => n != target && NormalizeName(n) == normalizedTarget)
            .ToList();
        if (similar.Count > 0)
        {
            logger.Warn(
                $"{prefix} Есть форматы с похожим именем " +
                "(отличаются регистром, пробелами или одинаково выглядящими буквами кириллицы и латиницы):\n" +
                string.Join("\n", similar.Select(n => $"  {DescribeName(n)}")),
                nameof(LogNameMatches));
        }
    }

    /// <summary> Имена форматов из <see cref="PrintManager.PaperSizes"/> </summary>
    private static List<string> GetRevitPaperSizeNames(PrintManager printManager)
    {
        // OfType keeps only Revit PaperSize items from the untyped set, silently skipping anything
        // else.
        return printManager.PaperSizes
            .OfType<Autodesk.Revit.DB.PaperSize>()
            .Select(x => x.Name)
            .ToList();
    }

    /// <summary>
    /// Размеры форматов бумаги драйвера принтера (в сотых долях дюйма).<br/>
    /// Возвращает <see langword="null"/>, если принтер недоступен для печати.
    /// </summary>
    private static List<PaperSize>? GetDriverPaperSizes(string printerName)
    {
        // Setting PrinterName makes PrinterSettings query that printer. IsValid is false when the
        // name does not resolve to a usable printer.
        var printerSettings = new PrinterSettings
        {
            PrinterName = printerName
        };

        if (!printerSettings.IsValid)
            return null;

        // Sizes stay in hundredths of an inch. Callers convert them with ToMm.
        return printerSettings.PaperSizes.Cast<PaperSize>().ToList();
    }

    /// <summary>
    /// Нормализация имени для поиска «почти таких же» форматов:
    /// нижний регистр, без пробелов по краям и внутри,
    /// одинаково выглядящие буквы кириллицы и латиницы приводятся к общему виду.
    /// </summary>
    private static string NormalizeName(string name)
    {
        // Null and empty names both normalize to an empty string.
        if (string.IsNullOrEmpty(name))
            return string.Empty;

        var sb = new System.Text.StringBuilder(name.Length);
        foreach (var c in name)
        {
            // Whitespace anywhere is removed, not only at the ends. For example, "A 3" and "A3"
            // normalize identically.
            if (char.IsWhiteSpace(c))
                continue;

            // The homoglyph mapping is applied before lowercasing, so Cyrillic 'А' and 'а' both
            // end up as Latin 'a'. The multiplication sign '×' maps to 'x', so "420×594" equals
            // "420x594".
            sb.Append(char.ToLowerInvariant(Homoglyphs.TryGetValue(c, out var replacement) ? replacement : c));
        }

        return sb.ToString();
    }

    /// <summary>
    /// True when the given size matches the format directly or rotated. For example, 420 × 297 mm
    /// matches a format 297 wide and 420 high.
    /// </summary>
    private static bool IsSameSize(double widthMm, double heightMm, PrintFormat format)
    {
        return (IsClose(widthMm, format.WidthMm) && IsClose(heightMm, format.HeightMm)) ||
               (IsClose(widthMm, format.HeightMm) && IsClose(heightMm, format.WidthMm));
    }

    /// <summary>
    /// The tolerance is inclusive: a difference of exactly 2.0 mm still counts as close.
    /// </summary>
    private static bool IsClose(double left, double right)
    {
        return Math.Abs(left - right) <= SizeToleranceMm;
    }

    /// <summary> Размер из сотых долей дюйма в миллиметры </summary>
    private static double ToMm(int hundredthsOfInch)
    {
        // For example, 827 hundredths × 0.254 = 210.058 mm.
        return hundredthsOfInch * MmPerHundredthInch;
    }

    /// <summary>
    /// Rounds to whole millimetres with the invariant culture, and adds the System.Drawing Kind and
    /// RawKind values for identifying the paper type.
    /// </summary>
    private static string DrawingLine(PaperSize size)
    {
        return string.Format(
            CultureInfo.InvariantCulture,
            "\"{0}\" {1:F0} x {2:F0} мм (Kind: {3}, RawKind: {4})",
            size.PaperName,
            ToMm(size.Width),
            ToMm(size.Height),
            size.Kind,
            size.RawKind);
    }

    /// <summary>
    /// Form sizes are already in millimetres and are printed with one decimal place. The name goes
    /// through DescribeName so that any non-ASCII characters are shown.
    /// </summary>
    private static string FormLine(WinApiManager.WindowsForm form)
    {
        return string.Format(
            CultureInfo.InvariantCulture,
            "{0} {1:F1} x {2:F1} мм, тип: {3}",
            DescribeName(form.Name),
            form.WidthMm,
            form.HeightMm,
            form.Kind);
    }
}
