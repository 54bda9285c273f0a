/*
 * Makes sure a virtual printer's driver lists every paper format the plugin defines.
 * FindOrAddFormats temporarily makes the printer the system default and reads the driver's paper
 * names. It adds, through WinApiManager, each plugin format whose FormName is missing, then logs
 * the resulting state. The finally block puts the previous default printer back, even when an
 * exception escapes. AddFormat and IsFormatExist do single-format work against the same driver
 * paper list, which GetDriverPaperNames reads fresh on every call.
 */
using System.Diagnostics;
using System.Drawing.Printing;
using System.Linq;
using mideDor.Services.Impl.Common;
using mideDor.Abstractions;
using mideDor.Model.Printer;
using mideDor.Services.Logging;
using PrintCommand = mideDor.Commands.PrintCommand;

namespace mideDor.Services.Impl.Printer
{
    /// <summary>
    /// Осуществляет проверку наличия требуемых форматов у драйвера принтера и их последующее добавление.
    /// </summary>
    public class FormatManager
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly WinApiManager _winApiManager;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="FormatManager"/>.
        /// </summary>
        /// <param name="winApiManager">Управление WinApi.</param>
        public FormatManager(WinApiManager winApiManager) => _winApiManager = winApiManager;

        /// <summary>
        /// Проверяет наличие всех требуемых форматов у драйвера принтера и добавляет недостающие.
        /// </summary>
        /// <param name="printer">Виртуальный принтер.</param>
        public void FindOrAddFormats(IVirtualPrinter printer)
        {
            using (PrintCommand.Logger?.Scope(
                "Проверка и добавление форматов для принтера \"" + printer.Name + "\"",
                nameof(FindOrAddFormats)))
            {
                // Read before switching so it can be restored in the finally block; when it is
                // null or empty, no restore happens.
                var defaultPrinter = _winApiManager.GetDefaultPrinter();
                PrintCommand.Logger?.Info(
                    "Принтер по умолчанию до проверки: \"" + defaultPrinter + "\"",
                    nameof(FindOrAddFormats));
                // The printer stays the default for the whole check below.
                _winApiManager.SetPrinterAsDefault(printer.Name);
                try
                {
                    var formats = FormatsService.GetAllFormats();
                    var driverPaperNames = GetDriverPaperNames(printer.Name);
                    PrintCommand.Logger?.Info(
                        $"Форматов плагина: {formats.Count}, форматов бумаги у драйвера принтера: {driverPaperNames.Count}",
                        nameof(FindOrAddFormats));

                    // Matching is by exact, case-sensitive FormName, because the set uses an
                    // ordinal comparer; a format whose name differs only in case counts as
                    // missing.
                    var missingFormats = formats
                        .Where(format => !driverPaperNames.Contains(format.FormName))
                        .ToList();

                    if (missingFormats.Any())
                    {
                        PrintCommand.Logger?.Info(
                            $"Нет у драйвера принтера, будут добавлены: {missingFormats.Count}:\n" +
                            string.Join("\n", missingFormats.Select(f => "  " + FormatDiagnostics.FormatLine(f))),
                            nameof(FindOrAddFormats));
                        // Formats are added one at a time; an exception from one addition skips
                        // the rest and goes to the catch block.
                        missingFormats.ForEach(x => AddFormat(printer.Name, x));
                    }
                    else
                    {
                        PrintCommand.Logger?.Info(
                            "Все форматы плагина уже есть у драйвера принтера",
                            nameof(FindOrAddFormats));
                    }

                    FormatDiagnostics.LogPluginFormatsState(printer.Name);
                }
                catch (System.Exception exception)
                {
                    // Logs and rethrows the same exception, so callers such as
                    // PrinterManager.InitPdfPrinter still see the failure, and the finally block
                    // still restores the default printer.
                    PrintCommand.Logger?.Warn(
                        "Проверка и добавление форматов прервана исключением " +
                        exception.GetType().Name + ": " + exception.Message,
                        nameof(FindOrAddFormats));
                    throw;
                }
                finally
                {
                    // Restores only a previous default that differs from this printer; if this
                    // printer was already the default, nothing changes.
                    if (!string.IsNullOrEmpty(defaultPrinter) && defaultPrinter != printer.Name)
                    {
                        _winApiManager.SetPrinterAsDefault(defaultPrinter);
                        PrintCommand.Logger?.Info(
                            "Восстановлен принтер по умолчанию: \"" + defaultPrinter + "\"",
                            nameof(FindOrAddFormats));
                    }
                }
            }
        }

        /// <summary>
        /// Добавляет формат для указанного принтера.
        /// </summary>
        /// <param name="printerName">Имя принтера.</param>
        /// <param name="format">Добавляемый формат.</param>
        internal void AddFormat(string printerName, PrintFormat format)
        {
            // Both sizes are converted from HeightMm and WidthMm by
            // MathOperations.Get1000HtmFromMm, and height is passed before width to
            // WinApiManager.AddFormat.
            var heightIn1000THtm = MathOperations.Get1000HtmFromMm(format.HeightMm);
            var widthIn1000THtm = MathOperations.Get1000HtmFromMm(format.WidthMm);

            _winApiManager.AddFormat(printerName, format.FormName, heightIn1000THtm, widthIn1000THtm);
        }

        /// <summary>
        /// Проверяет, задействован ли формат, указанный в <paramref name="format"/>,
        /// у драйвера принтера, указанного в <paramref name="printerName"/>.
        /// </summary>
        /// <param name="printerName">Имя проверяемого принтера.</param>
        /// <param name="format">Проверяемый формат.</param>
        /// <returns>
        /// <c>true</c> – <paramref name="printerName"/> использует <paramref name="format"/>,
        /// <c>false</c> – <paramref name="printerName"/> не использует <paramref name="format"/>.
        /// </returns>
        internal bool IsFormatExist(string printerName, PrintFormat format)
        {
            // Queries the driver anew on each call, using the same case-sensitive name match as
            // FindOrAddFormats.
            var paperNames = GetDriverPaperNames(printerName);

            return paperNames.Contains(format.FormName);
        }

        /// <summary>
        /// Возвращает имена форматов бумаги драйвера, указанного в <paramref name="printerName"/>.
        /// </summary>
        /// <param name="printerName">Имя принтера.</param>
        /// <returns>Коллекция имен форматов.</returns>
        private static System.Collections.Generic.HashSet<string> GetDriverPaperNames(string printerName)
        {
            // Builds PrinterSettings for the named printer and collects the names of its paper
            // sizes; duplicate names collapse into one entry, and comparison is ordinal.
            var printerSettings = new PrinterSettings
            {
                PrinterName = printerName
            };
            var paperSizes = printerSettings.DefaultPageSettings.PrinterSettings.PaperSizes;
            return new System.Collections.Generic.HashSet<string>(
                paperSizes.Cast<System.Drawing.Printing.PaperSize>().Select(ps => ps.PaperName),
                System.StringComparer.Ordinal);
        }
    }
}
