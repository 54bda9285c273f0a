/*
 * Maps a sheet size in millimetres to a named paper format, and validates the user-defined formats
 * that extend the built-in lists. The first GetAllFormats call builds a cached list and keeps it
 * until ClearCache empties it. In print mode the cache holds PrintSystemFormats plus saved user
 * formats that pass the name and size checks; otherwise it holds only ExportSystemFormats.
 * GetPrintFormat first looks for a match on both sides within Tolerance, then falls back to the
 * closest format that is larger. Validate applies the same name and size rules to user formats as
 * they are edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using mideDor.Commands;
using mideDor.Model;
using mideDor.Model.Printer;

namespace mideDor.Services
{
    /// <summary>
    /// Сервис для работы с форматами (стандартные и пользовательские)
    /// </summary>
    public static class FormatsService
    {
        /// <summary>
        /// Допустимая разница между размерами форматов, при сравнении форматов
        /// </summary>
        public static int Tolerance = 5;
        
        /// <summary>
        /// Null until the first GetAllFormats call. After ClearCache it is empty rather than null,
        /// and GetAllFormats treats both states as needing a rebuild.
        /// </summary>
        private static List<PrintFormat>? _allFormats;
        /// <summary>
        /// Each entry with a trailing R repeats a neighbouring size with its two dimensions
        /// swapped, so both orientations can be matched.
        /// </summary>
        private static readonly List<PrintFormat> PrintSystemFormats = new List<PrintFormat>(52)
        {
            // ISO
            new PrintFormat("A0A (841 х 1189)", 841, 1189),
            new PrintFormat("A0x2 (1189 х 1682)", 1189, 1682),
            new PrintFormat("A0x3 (1189 х 2523)", 1189, 2523),
            new PrintFormat("A0K (1189 х 841)", 1189, 841),
            new PrintFormat("А0x2 (1189 х 1682) R", 1682, 1189),
            new PrintFormat("А0х3 (1189 х 2523) R", 2523, 1189),

            new PrintFormat("A1×3 (841 х 1783)", 841, 1783),
            new PrintFormat("A1×4 (841 х 2378)", 841, 2378),
            new PrintFormat("A1A (594 х 841)", 594, 841),
            new PrintFormat("A1K (841 х 594)", 841, 594),
            new PrintFormat("А1х3 (841 х 1783) R", 1783, 841),
            new PrintFormat("А1х4 (841 х 2378) R", 2378, 841),
            new PrintFormat("(631 х 594)", 631, 594),
            new PrintFormat("(631 х 594) R", 594, 631),
            new PrintFormat("(594 х 1051)", 594, 1051),
            new PrintFormat("(594 х 1051) R", 1051, 594),

            new PrintFormat("A2×3 (594 х 1261)", 594, 1261),
            new PrintFormat("A2×4 (594 х 1682)", 594, 1682),
            new PrintFormat("A2×5 (594 х 2102)", 594, 2102),
            new PrintFormat("A2A (420 х 594)", 420, 594),
            new PrintFormat("A2K (594 х 420)", 594, 420),
            new PrintFormat("А2х3 (594 х 1261) R", 1261, 594),
            new PrintFormat("А2х4 (594 х 1682) R", 1682, 594),
            new PrintFormat("А2х5 (594 х 2102) R", 2102, 594),

            new PrintFormat("A3×3 (420 х 891)", 420, 891),
            new PrintFormat("A3×4 (420 х 1189)", 420, 1189),
            new PrintFormat("A3×5 (420 х 1486)", 420, 1486),
            new PrintFormat("A3×6 (420 х 1783)", 420, 1783),
            new PrintFormat("A3×7 (420 х 2080)", 420, 2080),
            new PrintFormat("A3A (297 х 420)", 297, 420),
            new PrintFormat("A3K (420 х 297)", 420, 297),
            new PrintFormat("А3х3 (420 х 891) R", 891, 420),
            new PrintFormat("А3х4 (420 х 1189) R", 1189, 420),
            new PrintFormat("А3х5 (420 х 1486) R", 1486, 420),
            new PrintFormat("А3х6 (420 х 1783) R", 1783, 420),
            new PrintFormat("А3х7 (420 х 2080) R", 2080, 420),

            new PrintFormat("A4A (210 х 297)", 210, 297),
            new PrintFormat("A4K (297 х 210)", 297, 210),
            new PrintFormat("A4×3 (297 х 630)", 297, 630),
            new PrintFormat("A4×4 (297 х 841)", 297, 841),
            new PrintFormat("A4×5 (297 х 1051)", 297, 1051),
            new PrintFormat("A4×6 (297 х 1261)", 297, 1261),
            new PrintFormat("A4×7 (297 х 1471)", 297, 1471),
            new PrintFormat("A4×8 (297 х 1682)", 297, 1682),
            new PrintFormat("A4×9 (297 х 1892)", 297, 1892),
            new PrintFormat("А4х3 (297 х 630) R", 630, 297),
            new PrintFormat("А4х4 (297 х 841) R", 841, 297),
            new PrintFormat("А4х5 (297 х 1051) R", 1051, 297),
            new PrintFormat("А4х6 (297 х 1261) R", 1261, 297),
            new PrintFormat("А4х7 (297 х 1471) R", 1471, 297),
            new PrintFormat("А4х8 (297 х 1682) R", 1682, 297),
            new PrintFormat("А4х9 (297 х 1892) R", 1892, 297),
        };
        
        /// <summary>
        /// Each entry carries its Revit ExportPaperFormat value alongside its millimetre size.
        /// These are the only formats used when PDF is not produced through printing.
        /// </summary>
        private static readonly List<PrintFormat> ExportSystemFormats = new List<PrintFormat>(22)
        {
            // http://www.revitapidocs.com/2017/a79c4d77-40fa-7896-d1ab-8828063a6480.htm
            new PrintFormat("ANSI A, 8.5 x 11 in", 216, 279, ExportPaperFormat.ANSI_A),
            new PrintFormat("ANSI B, 11 x 17 in", 279, 432, ExportPaperFormat.ANSI_B),
            new PrintFormat("ANSI C, 17 x 22 in", 432, 559, ExportPaperFormat.ANSI_C),
            new PrintFormat("ANSI D, 22 x 34 in", 559, 864, ExportPaperFormat.ANSI_D),
            new PrintFormat("ANSI E, 34 x 44 in", 864, 1118, ExportPaperFormat.ANSI_E),
            new PrintFormat("ISO A4, 210 x 297 mm", 210, 297, ExportPaperFormat.ISO_A4),
            new PrintFormat("ISO A3, 297 x 420 mm", 297, 420, ExportPaperFormat.ISO_A3),
            new PrintFormat("ISO A2, 420 x 594 mm", 420, 594, ExportPaperFormat.ISO_A2),
            new PrintFormat("ISO A1, 594 x 841 mm", 594, 841, ExportPaperFormat.ISO_A1),
            new PrintFormat("ISO A0, 841 x 1189 mm", 841, 1189, ExportPaperFormat.ISO_A0),
            new PrintFormat("ISO B4, 250 x 353 mm", 250, 353, ExportPaperFormat.ISO_B4),
            new PrintFormat("ISO B3, 353 x 500 mm", 353, 500, ExportPaperFormat.ISO_B3),
            new PrintFormat("ISO B2, 500 x 707 mm", 500, 707, ExportPaperFormat.ISO_B2),
            new PrintFormat("ISO B1, 707 x 1000 mm", 707, 1000, ExportPaperFormat.ISO_B1),
            new PrintFormat("ARCH A, 9 x 12 in", 229, 305, ExportPaperFormat.ARCH_A),
            new PrintFormat("ARCH B, 12 x 18 in", 305, 457, ExportPaperFormat.ARCH_B),
            new PrintFormat("ARCH C, 18 x 24 in", 457, 610, ExportPaperFormat.ARCH_C),
            new PrintFormat("ARCH D, 24 x 36 in", 610, 914, ExportPaperFormat.ARCH_D),
            new PrintFormat("ARCH E, 36 x 48 in", 914, 1219, ExportPaperFormat.ARCH_E),
            new PrintFormat("ARCH E1, 30 x 42 in", 762, 1067, ExportPaperFormat.ARCH_E1),
            new PrintFormat("ARCH E2, 26 x 38 in", 660, 965, ExportPaperFormat.ARCH_E2),
            new PrintFormat("ARCH E3, 27 x 39 in", 686, 990, ExportPaperFormat.ARCH_E3),
        };

        /// <summary>
        /// Список всех используемых форматов в текущем сеансе
        /// </summary>
        public static List<PrintFormat> GetAllFormats()
        {
            // The cached list is reused until it is null or empty, so formats saved after the
            // first call are not picked up until ClearCache runs.
            if (_allFormats == null || !_allFormats.Any())
            {
                // The mode is read only while the cache is built. If it changes later, the cached
                // list still belongs to the old mode until the cache is cleared.
                var isPrint = PrintCommand.IsPdfViaPrint();
                // ToList gives a new list, so adding user formats below never changes the static
                // system lists.
                _allFormats = isPrint
                    ? PrintSystemFormats.ToList()
                    : ExportSystemFormats.ToList();

                // Taken before user formats are appended, so the log can split the total into
                // system and user counts.
                var systemFormatsCount = _allFormats.Count;

                // Collects one line per skipped or added user format, in input order, for the
                // single log entry written below.
                var validationError = new List<string>();
                if (isPrint)
                {
                    // User formats are merged only in print mode. In export mode the list holds
                    // only the Revit export sizes.
                    var userSettings = new ModPlusAPI.Services.UserSettingsService(new ModPlusConnector().Name);
                    var savedUserFormats = userSettings.Get<Model.GeneralSettings>().UserFormatSettings.Formats;
                    foreach (var format in savedUserFormats)
                    {
                        // An empty name cannot be matched by name later, so such a format is
                        // skipped with a note rather than added.
                        if (string.IsNullOrEmpty(format.Name))
                        {
                            validationError.Add($"  Пропущен пользовательский формат без имени ({format.Height} x {format.Width})");
                            continue;
                        }
                        
                        // The search covers _allFormats as it grows, so a saved format that
                        // repeats an earlier user format is skipped too. Name is tried over the
                        // whole list before size, so if one format shares the name and another the
                        // size, the message reports the name.
                        var sameFormat = _allFormats.FirstOrDefault(f => f.FormName == format.Name)
                                         ?? _allFormats.FirstOrDefault(f => f.WidthMm == format.Width && f.HeightMm == format.Height);
                        // A match on either name or size is enough to skip the user format.
                        if (sameFormat != null)
                        {
                            // Есть формат с таким же именем или размерами в системных форматах
                            var message = sameFormat.FormName == format.Name ? "имя" : "размеры";
                            validationError.Add($"  Пропущен пользовательский формат \"{format.Name}\" (высота {format.Height}, ширина {format.Width}): " +
                                                $"совпадают {message} с форматом \"{sameFormat.FormName}\"");
                        }
                        else
                        {
                            // The user format is appended after every system format, so list-order
                            // lookups such as FirstOrDefault in GetPrintFormat find a system
                            // format first.
                            _allFormats.Add(new PrintFormat(format.Name, format.Height, format.Width));
                            validationError.Add($"  Добавлен пользовательский формат \"{format.Name}\" (высота {format.Height}, ширина {format.Width})");
                        }
                    }
                }

                // Written once per rebuild, not on cache hits. If Logger is null, nothing is
                // written.
                PrintCommand.Logger?.Info($"[{nameof(FormatsService)}] Сформирован список форматов. Режим: {(isPrint ? "печать" : "экспорт средствами Revit")}, " +
                                          $"системных: {systemFormatsCount}, пользовательских: {_allFormats.Count - systemFormatsCount}, " +
                                          $"всего: {_allFormats.Count}" +
                                          (validationError.Count > 0
                                              ? $"\n{string.Join("\n", validationError)}"
                                              : string.Empty), nameof(GetAllFormats));
            }
            
            // Callers receive the cached list itself, not a copy.
            return _allFormats;
        }

        /// <summary>
        /// Валидация пользовательского формата
        /// </summary>
        /// <param name="format"></param>
        /// <param name="formats"></param>
        public static void Validate(UserPrinterFormFormat format, IEnumerable<UserPrinterFormFormat> formats)
        {
            // Without a command context the format is left untouched: neither WarningMessage nor
            // Validated changes.
            if (!PrintCommand.HasContext())
                return;
            
            // Resetting first means an earlier warning is dropped if the format is now valid.
            format.WarningMessage = string.Empty;

            if (string.IsNullOrWhiteSpace(format.Name))
                format.WarningMessage = Language.GetItem("err25");

            // The checks stop at the first failure: blank name, then a clash with a system format,
            // then a clash with another user format. Only one warning is kept.
            if (string.IsNullOrEmpty(format.WarningMessage))
            {
                format.WarningMessage = HasSameSystemFormat(format, out var message)
                    ? message
                    : string.Empty;
            }

            if (string.IsNullOrEmpty(format.WarningMessage))
            {
                format.WarningMessage = HasSameFormat(format, formats, out var m)
                    ? m
                    : string.Empty;
            }

            // Set even when a warning was recorded, so it marks that the check ran, not that the
            // format passed.
            format.Validated = true;
        }

        /// <summary>
        /// Reports the first entry in formats, in sequence order, that shares the name or the exact
        /// width and height. Sizes here are compared exactly, without Tolerance.
        /// </summary>
        private static bool HasSameFormat(UserPrinterFormFormat format, IEnumerable<UserPrinterFormFormat> formats, out string message)
        {
            foreach (var userPrinterFormFormat in formats)
            {
                // The format being checked is usually part of formats, so it is skipped to avoid
                // matching itself.
                if (format == userPrinterFormFormat)
                    continue;

                // String == is ordinal and case-sensitive, so names that differ only in case do
                // not clash.
                if (userPrinterFormFormat.Name == format.Name)
                {
                    message = Language.GetItem("err23");
                    return true;
                }

                if (userPrinterFormFormat.Width == format.Width && userPrinterFormFormat.Height == format.Height)
                {
                    message = Language.GetItem("err24");
                    return true;
                }
            }

            message = string.Empty;
            return false;
        }

        /// <summary>
        /// Compares only against the built-in list for the current mode, not the cached list, so
        /// user formats are handled by HasSameFormat instead.
        /// </summary>
        private static bool HasSameSystemFormat(UserPrinterFormFormat format, out string message)
        {
            var systemFormats = PrintCommand.IsPdfViaPrint()
                ? PrintSystemFormats
                : ExportSystemFormats;
            // For each system entry the name is tested before the size, so the first entry that
            // matches either way decides the message.
            foreach (var systemFormat in systemFormats)
            {
                if (systemFormat.FormName == format.Name)
                {
                    message = Language.GetItem("err23");
                    return true;
                }

                if (systemFormat.WidthMm == format.Width && systemFormat.HeightMm == format.Height)
                {
                    message = Language.GetItem("err24");
                    return true;
                }
            }

            message = string.Empty;
            return false;
        }

        /// <summary>
        /// Очистка кэша форматов
        /// </summary>
        public static void ClearCache()
        {
            // Empties the list instead of nulling it. The next GetAllFormats call sees it is empty
            // and rebuilds it, rereading the mode and user settings.
            _allFormats?.Clear();
        }

        // Необходимо найти формат, который наиболее точно "вписывается" в выбранную область печати
        /// <summary>
        /// Получить формат листа по его высоте и ширине
        /// </summary>
        /// <param name="heightMm">Высота листа в мм</param>
        /// <param name="widthMm">Ширина листа в мм</param>
        public static PrintFormat? GetPrintFormat(int heightMm, int widthMm)
        {
            // An exact match needs both sides within Tolerance. With Tolerance 5, a requested 843
            // matches 841 (difference 2), but 846 does not (difference 5 is not less than 5).
            var format = GetAllFormats()
                             .FirstOrDefault(f => IsIntEqual(f.HeightMm, heightMm) && IsIntEqual(f.WidthMm, widthMm))
                         ?? GetNearestFormat(heightMm, widthMm);

            return format;
        }

        /// <summary>
        /// Three stages, each used only if the one before finds nothing. First, height matches
        /// within Tolerance and width is larger. Second, width matches and height is larger. Last,
        /// both sides are strictly larger, closest height first. The result is null if no format is
        /// larger on both sides.
        /// </summary>
        private static PrintFormat? GetNearestFormat(int heightMm, int widthMm)
        {
            var f1 = GetByOne(x => x.HeightMm, heightMm, x => x.WidthMm, widthMm);
            if (f1 != null)
                return f1;

            var f2 = GetByOne(x => x.WidthMm, widthMm, x => x.HeightMm, heightMm);
            if (f2 != null)
                return f2;

            // Example: for a request of 300 by 200, formats 310 by 250 and 320 by 210 both
            // qualify. The first wins because its height differs by 10 against 20, before width is
            // considered.
            return GetAllFormats()
                .Where(x => IsDiffZeroGreater(x.HeightMm, heightMm) && IsDiffZeroGreater(x.WidthMm, widthMm))
                .OrderBy(x => AbsDiff(x.HeightMm, heightMm))
                .ThenBy(x => AbsDiff(x.WidthMm, widthMm))
                .FirstOrDefault();
        }

        /// <summary>
        /// main is the side that must match within Tolerance, and slave is the side that must be
        /// larger. Among the candidates, the one with the smallest excess on slave wins, with ties
        /// broken by closeness on main.
        /// </summary>
        private static PrintFormat? GetByOne(Func<PrintFormat, int> main, int valueMain, Func<PrintFormat, int> slave, int valueSlave)
        {
            // This pre-check accepts a slave value that differs by more than Tolerance in either
            // direction. The query below keeps only strictly larger slave values, so it can still
            // return null.
            if (!GetAllFormats().Any(x => IsIntEqual(main(x), valueMain) && IsIntGreater(slave(x), valueSlave)))
                return null;

            return GetAllFormats()
                .Where(x => IsIntEqual(main(x), valueMain) && IsDiffZeroGreater(slave(x), valueSlave))
                .OrderBy(x => AbsDiff(slave(x), valueSlave))
                .ThenBy(x => AbsDiff(main(x), valueMain))
                .FirstOrDefault();
        }

        /// <summary>
        /// Tolerance is a public mutable field, so changing it alters every comparison in this
        /// class.
        /// </summary>
        private static bool IsIntEqual(int left, int right) => Math.Abs(left - right) < Tolerance;

        /// <summary>
        /// True when the values differ by more than Tolerance, whichever one is larger. For
        /// example, 300 against 310 and 310 against 300 both return true.
        /// </summary>
        private static bool IsIntGreater(int left, int right) => Math.Abs(left - right) > Tolerance;

        /// <summary>
        /// A strict comparison with no Tolerance: 842 against 841 counts as larger, while an equal
        /// value does not.
        /// </summary>
        private static bool IsDiffZeroGreater(int left, int right) => (left - right) > 0;

        private static int AbsDiff(int left, int right) => Math.Abs(left - right);
    }
}
