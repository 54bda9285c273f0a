/*
 * Picks and prepares the virtual PDF printers the plugin can drive, and caches the list of
 * printers installed on the system. InitPdfPrinter first rejects a printer whose driver cannot
 * supply custom forms. It then creates the printer object matching the exact name, has
 * FormatManager add missing formats, applies the printer's initial settings and remembers the
 * printer, so RestorePrinterSettings can later restore every printer initialized.
 * GetInstalledPrinters enumerates the spooler once and keeps the result, success or failure, until
 * ResetInstalledPrintersCache clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Linq;
using mideDor.Abstractions;
using mideDor.Commands;
using mideDor.Services.Impl.Common;
using mideDor.Services.Impl.Printer.Printers;
using ModPlusAPI;
using ModPlusAPI.Exceptions;

namespace mideDor.Services.Impl.Printer
{
    /// <summary>
    /// Менеджер принтеров.
    /// </summary>
    public class PrinterManager
    {
        /// <summary>
        /// Driver names compared case-insensitively in ThrowIfDriverDoesNotSupportCustomForms; a
        /// printer using one of them is refused.
        /// </summary>
        private static readonly string[] _driversWithoutCustomForms = new[]
        {
            "Microsoft Virtual Print Class Driver" // Microsoft Print to PDF
        };

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly WindowsRegistryManager _registryManager;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly FormatManager _formatManager;

        /// <summary>
        /// Every printer returned by InitPdfPrinter is added here and entries are never removed, so
        /// RestorePrinterSettings walks all of them.
        /// </summary>
        private readonly List<IVirtualPrinter> _initializedPrinters;

        /// <summary>
        /// Null means not yet enumerated. An empty list may mean either no printers or a failed
        /// enumeration, and IsPrintersEnumerationFailed tells the two apart.
        /// </summary>
        private List<string> _installedPrinters;

        /// <summary>
        /// Names compared by exact, case-sensitive equality in IsPrinterSupported; they match the
        /// names the switch in InitPdfPrinter accepts.
        /// </summary>
        private readonly IEnumerable<string> _supportedPrinters;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="PrinterManager"/>.
        /// </summary>
        /// <param name="registryManager">Реестр.</param>
        /// <param name="formatManager">Управление форматами.</param>
        public PrinterManager(WindowsRegistryManager registryManager, FormatManager formatManager)
        {
            _registryManager = registryManager;
            _formatManager = formatManager;
            _initializedPrinters = new List<IVirtualPrinter>();
            _supportedPrinters = new List<string>
            {
                "PDF24",
                "PDFCreator",
                "Bullzip PDF Printer"
            };
            // Starts empty, so the property is never null before the first enumeration.
            PrintersEnumerationErrorMessage = string.Empty;
        }

        /// <summary>
        /// Получает список через запятую, поддерживаемых плагином принтеров.
        /// </summary>
        public string SupportedPrinters => string.Join(", ", _supportedPrinters.Select(x => x));

        /// <summary>
        /// Признак того, что список установленных принтеров получить не удалось (исключение во время перечисления).
        /// </summary>
        public bool IsPrintersEnumerationFailed { get; private set; }

        /// <summary>
        /// Текст ошибки перечисления установленных принтеров. Пустая строка, если перечисление прошло успешно.
        /// </summary>
        public string PrintersEnumerationErrorMessage { get; private set; }

        /// <summary>
        /// Инициализирует принтер в системе.
        /// </summary>
        /// <param name="printerName">Имя принтера.</param>
        /// <returns>Виртуальный принтер.</returns>
        public IVirtualPrinter InitPdfPrinter(string printerName)
        {
            using (PrintCommand.Logger?.Scope("Инициализация принтера \"" + printerName + "\"", nameof(InitPdfPrinter)))
            {
                // Runs before the printer object is created, so a refused driver throws
                // UserException without touching formats or settings.
                ThrowIfDriverDoesNotSupportCustomForms(printerName);

                // Only these exact names are accepted; any other name throws
                // ArgumentOutOfRangeException after the driver check has passed.
                IVirtualPrinter pdfPrinter = printerName switch
                {
                    "PDFCreator" => new PdfCreatorPrinter(_registryManager),
                    "PDF24" => new Pdf24Printer(_registryManager),
                    "Bullzip PDF Printer" => new BullZip(),
                    _ => throw new ArgumentOutOfRangeException()
                };

                // Formats are added before the printer's initial settings are applied; an
                // exception here propagates before the printer is recorded.
                _formatManager.FindOrAddFormats(pdfPrinter);

                pdfPrinter.SetInitialSettings();

                // Recorded only after both steps above succeed, so a printer whose initialization
                // failed is not restored later.
                _initializedPrinters.Add(pdfPrinter);

                PrintCommand.Logger?.Info(
                    "Принтер инициализирован: " + pdfPrinter.GetType().Name,
                    nameof(InitPdfPrinter));

                return pdfPrinter;
            }
        }

        /// <summary>
        /// Проверяет поддержку принтера.
        /// </summary>
        /// <param name="printerName">Имя принтера.</param>
        /// <returns>Да, если принтер доступен для использования плагином <see langword="true"/>, в противном случае - <see langword="false"/>.</returns>
        public bool IsPrinterSupported(string printerName) => _supportedPrinters.Any(x => x.Equals(printerName));

        /// <summary>
        /// Возвращает список установленных принтеров.
        /// Кеширует <see cref="PrinterSettings.InstalledPrinters"/>, чтобы избежать
        /// повторного обращения к спулеру (RPC Spooler) во время экспорта.
        /// </summary>
        public List<string> GetInstalledPrinters()
        {
            // Returns the cached list, including an empty list cached after a failure, without
            // asking the spooler again.
            if (_installedPrinters is not null)
                return _installedPrinters;

            try
            {
                // Sorted by name with the default string comparer.
                _installedPrinters = PrinterSettings.InstalledPrinters.Cast<string>()
                    .OrderBy(x => x).ToList();
                IsPrintersEnumerationFailed = false;
                PrintersEnumerationErrorMessage = string.Empty;

                if (_installedPrinters.Count == 0)
                {
                    PrintCommand.Logger?.Warn(
                        "[PrinterManager] Список установленных принтеров пуст. Экспорт PDF через печать будет недоступен",
                        nameof(GetInstalledPrinters));
                }
                else
                {
                    PrintCommand.Logger?.Info(
                        $"[PrinterManager] Установленных принтеров: {_installedPrinters.Count}. " +
                        "Список: " + string.Join("; ", _installedPrinters),
                        nameof(GetInstalledPrinters));
                }
            }
            catch (System.Exception exception)
            {
                // An empty list is cached on failure, so later calls return it without retrying
                // until ResetInstalledPrintersCache is called.
                _installedPrinters = new List<string>();
                IsPrintersEnumerationFailed = true;
                PrintersEnumerationErrorMessage = exception.Message;
                PrintCommand.Logger?.Error(
                    "[PrinterManager] Не удалось получить список установленных принтеров. " +
                    "Наиболее вероятные причины: не запущена служба Windows \"Диспетчер печати\" (Spooler) " +
                    "или в системе есть недоступный сетевой принтер. Код ошибки Windows: " +
                    GetNativeErrorCode(exception),
                    exception,
                    nameof(GetInstalledPrinters));
            }

            return _installedPrinters;
        }

        /// <summary>
        /// Сбрасывает кеш списка установленных принтеров.
        /// </summary>
        public void ResetInstalledPrintersCache()
        {
            // Clearing the list makes the next GetInstalledPrinters call enumerate again.
            _installedPrinters = null;
            IsPrintersEnumerationFailed = false;
            PrintersEnumerationErrorMessage = string.Empty;
        }

        /// <summary>
        /// Проверяет, что указанный по имени принтер установлен в системе.
        /// </summary>
        public bool IsPrinterInstalled(string printerName)
        {
            // A null or empty name returns false without enumerating; otherwise the name is
            // matched exactly and case-sensitively against the cached list.
            return !string.IsNullOrEmpty(printerName) &&
                   GetInstalledPrinters().Any(x => x.Equals(printerName));
        }

        /// <summary>
        /// Восстанавливает настройки принтеров.
        /// </summary>
        public void RestorePrinterSettings()
        {
            // Each printer is restored in its own try block, so one failure is logged and the
            // remaining printers are still restored.
            foreach (var virtualPrinter in _initializedPrinters)
            {
                try
                {
                    virtualPrinter.RestoreSettings();
                }
                catch (System.Exception exception)
                {
                    PrintCommand.Logger?.Error(
                        "[PrinterManager] Не удалось восстановить настройки принтера " +
                        virtualPrinter.GetType().Name,
                        exception,
                        nameof(RestorePrinterSettings));
                }
            }
        }

        /// <summary>
        /// Диагностика: если драйвер принтера относится к современной платформе печати Windows
        /// (Microsoft Print to PDF), пользовательские формы Windows не отдает, форматы плагина не работают.
        /// </summary>
        private static void ThrowIfDriverDoesNotSupportCustomForms(string printerName)
        {
            WinApiManager.PrinterDriverInfo driverInfo;
            try
            {
                // If the driver information cannot be read, the check is skipped and
                // initialization continues.
                driverInfo = WinApiManager.GetPrinterDriverInfo(printerName);
            }
            catch (System.Exception exception)
            {
                PrintCommand.Logger?.Warn(
                    "[PrinterManager] Не удалось получить сведения о драйвере принтера \"" + printerName + "\". " +
                    "Проверка драйвера пропущена. " +
                    exception.GetType().Name + ": " + exception.Message,
                    nameof(ThrowIfDriverDoesNotSupportCustomForms));
                return;
            }

            PrintCommand.Logger?.Info(
                "Драйвер принтера: \"" + driverInfo.DriverName + "\", порт: \"" + driverInfo.PortName + "\"",
                nameof(ThrowIfDriverDoesNotSupportCustomForms));

            // Returns normally when the driver is not in _driversWithoutCustomForms.
            if (!_driversWithoutCustomForms.Any(x => x.Equals(driverInfo.DriverName, StringComparison.OrdinalIgnoreCase)))
                return;

            PrintCommand.Logger?.Error(
                "[PrinterManager] Принтер \"" + printerName + "\" использует драйвер современной платформы печати Windows (\"" +
                driverInfo.DriverName +
                "\"). Такой драйвер не отдает пользовательские формы Windows, форматы плагина в Revit недоступны. " +
                "Принтер не может быть использован",
                null,
                nameof(ThrowIfDriverDoesNotSupportCustomForms));
            // The message text comes from the localized resource key err32, filled with the
            // printer name and the driver name.
            throw new UserException(string.Format(Language.GetItem("err32"), printerName, driverInfo.DriverName), true, false);
        }

        /// <summary>
        /// Возвращает код ошибки Windows исключения (или "не определен").
        /// </summary>
        private static string GetNativeErrorCode(System.Exception exception) =>
            exception is Win32Exception win32Exception ? win32Exception.NativeErrorCode.ToString() : "не определен";
    }
}
