/*
 * Produces one PDF per sheet by printing it through Revit's PrintManager to a virtual printer and
 * then moving the result into place. The constructor configures the print manager once for the
 * whole job. Each ExportSheet call opens a transaction and builds and saves a print setting. It
 * then prints the sheet into a temporary file and waits for that file through a file-system
 * watcher with a configured timeout. Last, it moves the file to the target name. Sheets that
 * succeed are collected as PdfFile entries, and ActionAfter passes that list to PdfActionAfter.
 * The transaction is rolled back after each sheet, so saved print settings do not stay in the
 * document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using mideDor.Abstractions;
using mideDor.Enum;
using mideDor.Model;
using mideDor.Services.Impl.MainLogic;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Exceptions;
using ModPlusAPI.Services;
using View = Autodesk.Revit.DB.View;

namespace mideDor.Services.Export
{
    /// <summary>
    /// Сервис создания PDF файлов через печать
    /// </summary>
    public class PdfPrintJob : AbstractPrintJob
    {
        /// <summary>
        /// Holds only files that reached their target path and went through the post-actions; a
        /// sheet that fails, produces no file, or is cancelled is not added.
        /// </summary>
        private readonly List<PdfFile> _createdFiles;
        private readonly PrintManager _printManager;
        /// <summary>
        /// Set on the first sheet that reaches printing, so the detailed environment log is written
        /// once per job.
        /// </summary>
        private bool _isEnvironmentLogged;

        protected override bool IsPackageExport => false;

        public PdfPrintJob(PrintTask task) : base(task, ".pdf", true)
        {
            _createdFiles = new List<PdfFile>();

            _printManager = task.PrintDocument.Document.PrintManager;

            Commands.PrintCommand.Logger?.Info(
                $"[PdfPrintJob] Создание PDF через печать. Принтер: \"{task.GeneralSettings.CurrentConfiguration.PrinterName}\"");
            // Printer, range and file output are set once here; ExportSheet later changes only the
            // print setting and the file name for each sheet.
            _printManager.SelectNewPrintDriver(task.GeneralSettings.CurrentConfiguration.PrinterName);
            // With PrintRange.Current, SubmitPrint prints just the view passed to it.
            _printManager.PrintRange = PrintRange.Current;
            // A failure to set CombinedFile is only logged, and the job continues with the print
            // manager's existing value.
            try
            {
                _printManager.CombinedFile = true;
            }
            catch (Exception exception)
            {
                Commands.PrintCommand.Logger?.Warn(
                    $"[PdfPrintJob] Не удалось установить свойство CombinedFile: {exception.Message}");
            }

            _printManager.PrintToFile = true;
            _printManager.Apply();

            Services.Logging.FormatDiagnostics.LogRevitPaperSizesSummary(_printManager,
                task.GeneralSettings.CurrentConfiguration.PrinterName);
        }

        /// <inheritdoc />
        protected override void ExportSheet(SheetRowItem sheet, CancellationToken token)
        {
            sheet.Outline.Define(true);

            using (var t = new Transaction(Task.PrintDocument.Document, $"{ModPlusAPI.Language.GetCommonItem("export")} PDF"))
            {
                t.Start();

                // BySettings on the sheet falls back to the configured color setting; any other
                // value set on the sheet takes priority.
                var colorType = sheet.ColorType == ColorType.BySettings
                    ? Task.GeneralSettings.CurrentConfiguration.ColorSetting
                    : sheet.ColorType;
                // Gray scale and monochrome are turned into Color here, so the Revit print setting
                // is built in color for those modes too.
                if (colorType == ColorType.GrayScale || colorType == ColorType.Monochrome)
                    colorType = ColorType.Color;

                // от нижнего левого угла штампа
                double offsetX = (sheet.Outline.GetLeftBottomCorner().Xft - sheet.TitleBlock.GetLeftBottomCorner().Xft) * 12;
                // The corner coordinates are in feet and the print margins expect inches, hence
                // the factor 12; for example, an outline corner 0.25 ft right of the title block
                // corner gives a margin X of 3.
                double offsetY = (sheet.Outline.GetLeftBottomCorner().Yft - sheet.TitleBlock.GetLeftBottomCorner().Yft) * 12;

                // The builder saves the setting under a new unique name inside this open
                // transaction, and the rollback at the end removes it again.
                PrintSetting printSetting =
                    new PdfPrintSettingsBuilder(Errors, Task.PrintDocument.Document, _printManager)
                    .SetBase(sheet, offsetX, offsetY)
                    .SetColorDepth(colorType) // Цвет, монохром, градации серого
                    .SetRasterVector(Task.GeneralSettings.CurrentConfiguration.PrintType)
                    .SetPaperSize(Task.Printer, sheet)
                    .SetUserSettings(Task.GeneralSettings.CurrentConfiguration.PrintSettings)
                    .Build();

                // запись в пользовательскую область о формате, для которого создается PDF
                // иначе могут быть проблемы при наличии разных основных надписей с разными форматами
                sheet.Outline.SetPrintedInfo(sheet.TitleBlock.Format, sheet.TitleBlock.GetLeftBottomCorner());

                // When no target name can be produced, the sheet is skipped with a warning and
                // nothing is printed.
                if (FileCreator.TryGetTargetFilename(sheet, this, out var resultPdfFilename))
                {
                    sheet.TargetFileName = resultPdfFilename;
                    string resultFolder = Path.GetDirectoryName(resultPdfFilename);

                    // временный файл
                    var tempFileName = FileCreator.GetTempFilename(resultPdfFilename, out string tempFolder);

                    Commands.PrintCommand.Logger?.Info($"Временный файл: \"{tempFileName}\"");
                    Commands.PrintCommand.Logger?.Info($"Конечный файл: \"{resultPdfFilename}\"");

                    // The printer and PrintToFileName both point at the temporary file, and the
                    // watcher below compares full paths against the same name.
                    Task.Printer.SetFolder(tempFolder, tempFileName);

                    _printManager.PrintSetup.CurrentPrintSetting = printSetting;
                    _printManager.PrintToFileName = tempFileName;
                    // Apply commits the new print setting and file name to the print manager
                    // before the pre-actions and the print.
                    _printManager.Apply();

                    Commands.PrintCommand.Logger?.Info(
                        $"Действия перед печатью: [{string.Join(", ", Task.Printer.PreActions.Select(a => a.Method.Name))}]");

                    // Each pre-action receives the task and the sheet and runs in list order
                    // before printing.
                    Task.Printer.PreActions.ForEach(x => x(Task, sheet));

                    if (!_isEnvironmentLogged)
                    {
                        _isEnvironmentLogged = true;
                        Services.Logging.ExportDiagnostics.LogPrintEnvironment(_printManager, tempFolder, tempFileName,
                            resultPdfFilename);
                        Services.Logging.ExportDiagnostics.LogPrinterSettings(Task.Printer);
                    }

                    var exportStartedAt = DateTime.Now;
                    using (var fileWatcher = new FileWatcher(tempFolder))
                    {
                        // Подписка до SubmitPrint — иначе Created может сработать раньше таймера
                        var pdfFileTask = FileWatcherUtil.TaskFromEvents(fileWatcher.Instance,
                            e => e.FullPath.Equals(tempFileName),
                            TimeSpan.FromMinutes(Task.GeneralSettings.CurrentConfiguration.WaitPdfTimeout));

                        // If SubmitPrint returns false, the file is not awaited and the sheet
                        // yields no PDF.
                        bool printStarted = _printManager.SubmitPrint(sheet.RevitView);
                        Commands.PrintCommand.Logger?.Info($"PrintManager.SubmitPrint вернул: {printStarted}");

                        if (printStarted)
                        {
                            _printManager.Apply();

                            Commands.PrintCommand.Logger?.Info("Ожидание появления файла. Таймаут, мин: " +
                                                 $"{Task.GeneralSettings.CurrentConfiguration.WaitPdfTimeout}");

                            try
                            {
                                // Blocks until the watcher reports the temporary file or the
                                // timeout expires; a timeout arrives as a TimeoutException.
                                pdfFileTask.GetAwaiter().GetResult();
                                var waitSeconds = (DateTime.Now - exportStartedAt).TotalSeconds;
                                Commands.PrintCommand.Logger?.Info($"Файл появился через {waitSeconds:F1} с");
                            }
                            catch (TimeoutException)
                            {
                                Commands.PrintCommand.Logger?.Warn($"Истекло время ожидания появления файла \"{tempFileName}\"");

                                Services.Logging.ExportDiagnostics.LogPrintEnvironment(_printManager, tempFolder, tempFileName,
                                    resultPdfFilename);
                                Services.Logging.ExportDiagnostics.LogPrinterSettings(Task.Printer);
                                Services.Logging.ExportDiagnostics.LogMissingFileSearch(tempFolder, tempFileName,
                                    resultPdfFilename, exportStartedAt);

                                // After a timeout the file may still have appeared late; in that
                                // case execution goes on to move it as if the wait had succeeded.
                                if (!File.Exists(tempFileName))
                                {
                                    Commands.PrintCommand.Logger?.Error($"Файл \"{tempFileName}\" так и не появился");

                                    // Чтобы не "провалиться" на последующие проверки файла
                                    throw new UserException(string.Format(ModPlusAPI.Language.GetItem("err29"), tempFileName));
                                }
                            }

                            // move temp pdf file to target folder
                            try
                            {
                                // The target folder may not exist yet, so it is created before the
                                // move; File.Move fails if a file already exists at the target
                                // path.
                                FileCreator.EnsureDirectoryExists(resultPdfFilename);
                                File.Move(tempFileName, resultPdfFilename);
                                Commands.PrintCommand.Logger?.Info($"Файл перемещен в конечную папку: \"{resultPdfFilename}\"");
                            }
                            catch (Exception exception)
                            {
                                Commands.PrintCommand.Logger?.Error(
                                    $"Не удалось переместить файл \"{tempFileName}\" в папку \"{resultFolder}\"",
                                    exception);
                                Services.Logging.ExportDiagnostics.LogMoveFailure(tempFileName, resultPdfFilename);

                                // Чтобы не "провалиться" на последующие проверки файла
                                throw new UserException(
                                    $"{string.Format(ModPlusAPI.Language.GetItem("err28"), tempFileName, resultFolder)} {exception.Message}");
                            }

                            // On cancellation the PDF is already at its target path, but the
                            // post-actions are skipped and the file is left out of the list, so
                            // PdfActionAfter does not compress, merge or delete it.
                            if (!token.IsCancellationRequested)
                            {
                                Commands.PrintCommand.Logger?.Info(
                                    $"Постобработки PDF для листа: [{string.Join(", ", Task.Printer.PostActions.Select(a => a.Method.Name))}]");

                                Task.Printer.PostActions.ForEach(x => x(Task, sheet));

                                // Sheet group names are passed for subfolders only when
                                // sub-directories by sheet groups are enabled; otherwise the list
                                // is empty.
                                _createdFiles.Add(new PdfFile(
                                    sheet,
                                    resultPdfFilename,
                                    Task.PrintDocument.Title,
                                    Task.GeneralSettings.CurrentConfiguration.CreateSubDirectoriesBySheetGroups
                                        ? FileCreator.GetSheetGroupNamesForPathNames(sheet).ToList()
                                        : new List<string>()));
                            }
                            else
                            {
                                Commands.PrintCommand.Logger?.Warn("Экспорт отменен. Постобработки PDF не выполнялись");
                            }
                        }
                        else
                        {
                            Commands.PrintCommand.Logger?.Error(
                                "Метод PrintManager.SubmitPrint вернул False. Файл PDF не создан, постобработки не выполнялись");
                            // Nothing awaits the watcher task here; this continuation only logs
                            // its failure if it faults.
                            _ = pdfFileTask.ContinueWith(
                                t => Commands.PrintCommand.Logger?.Warn(
                                    $"Задача ожидания файла завершилась ошибкой: {t.Exception?.GetBaseException().Message}"),
                                TaskContinuationOptions.OnlyOnFaulted);
                        }
                    }
                }
                else
                {
                    Commands.PrintCommand.Logger?.Warn("Не удалось определить имя конечного файла. Лист пропущен");
                }

                // Rolling back discards the print setting saved for this sheet and the printed
                // info written to the outline. An exception thrown above skips this line, and
                // disposing the uncommitted transaction rolls it back instead.
                t.RollBack();
            }
        }

        /// <inheritdoc />
        protected override void ExportSheets(IEnumerable<SheetRowItem> sheets, CancellationToken token)
        {
            // Only per-sheet printing is implemented; a batch call on this job throws.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        protected override void ActionAfter()
        {
            // Called once after the sheets are processed, with every file collected so far.
            new PdfActionAfter(Task, _createdFiles).Execute();
        }
    }
}
