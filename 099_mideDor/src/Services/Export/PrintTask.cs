/*
 * Runs one export session over a list of project documents. Init stores the printer, settings,
 * documents and format flags, and it computes the expected job count. Execute then opens each
 * document in turn and runs one job for each enabled output format. The jobs receive this object
 * and read the per-document state that Execute sets just before building them: the current
 * document, its UI document, the sheets to print and the views open on opening. Init must be
 * called before Execute, because Execute reads the fields Init fills. After each linked document,
 * the document that was active before export is reactivated when its file exists, and the link is
 * reloaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using mideDor.Abstractions;
using mideDor.Commands;
using mideDor.Enum;
using mideDor.Messages;
using mideDor.Model;
using mideDor.Services.Impl.Common;
using mideDor.UI.ViewModels;
using ModPlusAPI.Services;

namespace mideDor.Services.Export
{
    public class PrintTask
    {
        /// <summary>
        /// Set only by Init and enumerated twice by Execute: first to clear every Exported flag,
        /// then to export.
        /// </summary>
        private IEnumerable<PrintDocument> _printDocuments;
        /// <summary>
        /// These two flags gate the PDF and DWG/DXF jobs in both Init and Execute; DWF and DWFx
        /// jobs depend on neither flag.
        /// </summary>
        private bool _isEnabledPdfExport;
        private bool _isEnabledDwgExport;

        public PrintTask(Errors errors, FileCreator fileCreator, OrganizationConfiguration organizationConfiguration)
        {
            OrganizationConfiguration = organizationConfiguration;
            Errors = errors;
            FileCreator = fileCreator;
        }

        /// <summary>
        /// Execute reassigns PrintDocument, UiDocument, OpenedViews and Sheets for each document
        /// before that document's jobs are created, so values read during a job belong to the
        /// document being exported.
        /// </summary>
        internal PrintDocument PrintDocument { get; private set; }

        internal UIDocument UiDocument { get; private set; }

        /// <summary>
        /// Ids of the views that were open right after the document was opened, captured before any
        /// job runs.
        /// </summary>
        internal List<ElementId> OpenedViews { get; private set; }

        internal OrganizationConfiguration OrganizationConfiguration { get; }

        internal Errors Errors { get; }

        internal FileCreator FileCreator { get; }

        internal GeneralSettings GeneralSettings { get; private set; }

        internal List<SheetRowItem> Sheets { get; private set; }

        internal IVirtualPrinter Printer { get; private set; }

        /// <summary>
        /// Total number of per-sheet jobs planned across all documents, filled by Init.
        /// </summary>
        internal int JobCount { get; private set; }

        internal ResultService ResultService { get; private set; }

        /// <summary>
        /// Taken once in Init and not changed by Execute; LogSettings also uses it to show the
        /// date-based subfolder name.
        /// </summary>
        internal DateTime ExportDateTime { get; private set; }

        /// <summary>
        /// Stores the session inputs and returns this for chaining. JobCount is the sheet count
        /// over all documents times the number of enabled formats, with PDF and merged PDF counted
        /// as one format. Example: two documents with 4 and 6 sheets give 10 sheets; with PDF,
        /// merged PDF and DWG on and both flags true, JobCount is 10 + 10 = 20.
        /// </summary>
        public PrintTask Init(
            IVirtualPrinter printer,
            GeneralSettings generalSettings,
            List<PrintDocument> printDocuments,
            ResultService resultService,
            bool isEnabledPdfExport,
            bool isEnabledDwgExport)
        {
            _isEnabledDwgExport = isEnabledDwgExport;
            _isEnabledPdfExport = isEnabledPdfExport;
            _printDocuments = printDocuments;
            Printer = printer;
            GeneralSettings = generalSettings;
            ResultService = resultService;
            ExportDateTime = DateTime.Now;
            // Counts the sheets of every document passed in, before Execute decides which
            // documents it skips.
            var printSheetCount = printDocuments.SelectMany(d => d.GetSheetsForPrint()).Count();
            JobCount = 0;
            if (isEnabledPdfExport && (GeneralSettings.CurrentConfiguration.IsPdf || GeneralSettings.CurrentConfiguration.IsMergedPdf))
            {
                JobCount += printSheetCount;
            }

            if (isEnabledDwgExport && GeneralSettings.CurrentConfiguration.IsDwg)
            {
                JobCount += printSheetCount;
            }

            if (isEnabledDwgExport && GeneralSettings.CurrentConfiguration.IsDxf)
            {
                JobCount += printSheetCount;
            }

            // DWF and DWFx are counted from the configuration alone, unlike the gated formats
            // above.
            if (GeneralSettings.CurrentConfiguration.IsDwf)
            {
                JobCount += printSheetCount;
            }

            if (GeneralSettings.CurrentConfiguration.IsDwfx)
            {
                JobCount += printSheetCount;
            }

            // Logged last, so the log shows the final JobCount and ExportDateTime.
            LogSettings(printDocuments, printSheetCount);

            return this;
        }

        /// <summary>
        /// Логирует основные параметры задачи экспорта перед ее выполнением.
        /// </summary>
        /// <param name="printDocuments">Документы к печати.</param>
        /// <param name="printSheetCount">Количество листов к печати.</param>
        private void LogSettings(List<PrintDocument> printDocuments, int printSheetCount)
        {
            // Without a logger, nothing is written and no settings are read.
            var log = PrintCommand.Logger;
            if (log == null)
                return;

            using (log.Scope("Инициализация задачи экспорта", nameof(LogSettings)))
            {
                var configuration = GeneralSettings.CurrentConfiguration;

                log.Info($"Время начала экспорта: {ExportDateTime}", nameof(LogSettings));
                log.Info(
                    $"Документов: {printDocuments.Count}, листов к печати: {printSheetCount}, заданий: {JobCount}",
                    nameof(LogSettings));
                log.Info(
                    "Принтер: \"" + Printer?.Name + "\" (имя в настройках: \"" + configuration.PrinterName + "\")",
                    nameof(LogSettings));
                log.Info(
                    $"Доступен экспорт PDF: {_isEnabledPdfExport}, доступен экспорт DWG/DXF: {_isEnabledDwgExport}",
                    nameof(LogSettings));
                log.Info(
                    $"Форматы: PDF: {configuration.IsPdf}, объединенный PDF: {configuration.IsMergedPdf}, " +
                    $"DWG: {configuration.IsDwg}, " +
                    $"DXF: {configuration.IsDxf}, DWF: {configuration.IsDwf}, DWFx: {configuration.IsDwfx}",
                    nameof(LogSettings));
                log.Info(
                    $"Создание PDF через: {configuration.PdfOutputVia}. Устаревшая версия Revit: {PrintCommand.IsLegacy}",
                    nameof(LogSettings));
                log.Info($"Тип цвета по настройкам: {configuration.ColorSetting}", nameof(LogSettings));
                log.Info($"Тип печати: {configuration.PrintType}", nameof(LogSettings));
                log.Info($"Сжатие PDF: {configuration.CompressPdf}", nameof(LogSettings));
                log.Info(
                    $"Путь экспорта: \"{configuration.Path}\" (существует: {configuration.IsExportPathExists})",
                    nameof(LogSettings));
                log.Info(
                    $"Экспорт в папку документа: {configuration.ExportToDocumentLocationDirectory}",
                    nameof(LogSettings));
                log.Info(
                    $"Порядок вложенных папок: [{string.Join(", ", configuration.FolderOrderItems)}]",
                    nameof(LogSettings));
                log.Info(
                    $"Вложенные папки - по имени документа: {configuration.CreateSubDirectoryByDocumentName}, " +
                    $"по дате: {configuration.CreateSubDirectoryByDateTime} " +
                    $"({configuration.SubDirectoryByDateTimeType}: \"{ConvertUtils.ToString(ExportDateTime, configuration.SubDirectoryByDateTimeType)}\"), " +
                    $"по формату экспорта: {configuration.CreateSubDirectoriesByExportFormat}, " +
                    $"по группам листов: {configuration.CreateSubDirectoriesBySheetGroups}",
                    nameof(LogSettings));
                log.Info(
                    $"Маска имени файла: \"{configuration.NameMask}\", маска имени объединенного файла: \"{configuration.MergeFileNameMask}\"",
                    nameof(LogSettings));
                log.Info(
                    $"Ограничение длины имени файла: {configuration.IsCharRestrict} ({configuration.CharCount}), " +
                    $"удаление unicode-знаков из имени файла: {configuration.RemoveUnicodeCharactersFromFileName}",
                    nameof(LogSettings));
                log.Info(
                    $"Таймаут ожидания PDF, мин: {configuration.WaitPdfTimeout}",
                    nameof(LogSettings));
                // Calls GetSheetsForPrint again for each document just to report its count.
                foreach (var printDocument in printDocuments)
                {
                    log.Info(
                        $"Документ: \"{printDocument.Title}\", связь: {printDocument.IsLinked}, " +
                        $"листов к печати: {printDocument.GetSheetsForPrint().Count()}",
                        nameof(LogSettings));
                }
            }
        }

        /// <summary>
        /// Exports each document in order. It returns true when all documents were processed, and
        /// false when cancellation or a job returning Abort or Cancel stops the session; a job
        /// result other than Success, Abort or Cancel throws ArgumentOutOfRangeException. A
        /// document with no sheets to print, or without a usable output folder, is skipped and
        /// keeps Exported false.
        /// </summary>
        public bool Execute(MainContext progress, CancellationToken token)
        {
            // Reset first so that after a stop or a skip, only documents that got past the checks
            // below are marked Exported.
            foreach (var printDocument in _printDocuments)
            {
                printDocument.Exported = false;
            }

            var uiApplication = RenbeRia.ModPlus.UiApplication;
            var uiDocument = uiApplication.ActiveUIDocument;

            // Path of the document active before export, kept so FinishOpenedDocuments can switch
            // back to it after a linked document; an unsaved document has an empty path, and
            // File.Exists then returns false.
            var currentOpenedDocumentPath = uiDocument.Document.PathName;

            foreach (var printDocument in _printDocuments)
            {
                // Logger?.Scope yields null when there is no logger; a using statement on null is
                // allowed and does nothing.
                using (PrintCommand.Logger?.Scope($"Экспорт документа \"{printDocument.Title}\"", nameof(Execute)))
                {
                    Sheets = printDocument.GetSheetsForPrint().ToList();
                    // Sheets is assigned before this check, so it holds this document's empty list
                    // when the document is skipped.
                    if (!Sheets.Any())
                    {
                        PrintCommand.Logger?.Info(
                            "Нет листов, отмеченных для печати. Документ пропущен",
                            nameof(Execute));
                        continue;
                    }

                    // Skips the document only when all three hold: export goes to the document's
                    // folder, that folder does not exist, and the configured export path does not
                    // exist either.
                    if (GeneralSettings.CurrentConfiguration.ExportToDocumentLocationDirectory &&
                        !Directory.Exists(printDocument.ParentFolder) &&
                        !GeneralSettings.CurrentConfiguration.IsExportPathExists)
                    {
                        PrintCommand.Logger?.Warn(
                            $"Папка документа \"{printDocument.ParentFolder}\" не существует и не задан корректный путь экспорта. Документ пропущен",
                            nameof(Execute));
                        continue;
                    }

                    // Marked before opening, so the document stays marked even if a later job
                    // stops the session.
                    printDocument.Exported = true;
                    PrintDocument = printDocument;
                    // Open returns the UI document, and its Document is then assigned to
                    // PrintDocument.Document, so the stored document is the opened instance.
                    UiDocument = printDocument.Open(uiApplication);
                    OpenedViews = UiDocument.GetOpenUIViews().Select(v => v.ViewId).ToList();
                    PrintDocument.Document = UiDocument.Document;
                    PrintCommand.Logger?.Info(
                        $"Документ открыт. Путь: \"{PrintDocument.Document.PathName}\". Листов к печати: {Sheets.Count}",
                        nameof(Execute));

                    // Empties the selection in the opened document before any job runs.
                    UiDocument.Selection.SetElementIds(new List<ElementId>());

                    // Watermark settings are read for each document path, before the jobs are
                    // built.
                    OrganizationConfiguration.ReadWatermarkConfigurations(PrintDocument.Document.PathName);

                    // Jobs run in the order they are added: PDF, DWG, DXF, DWF, DWFx. Each job
                    // gets this task as its source of settings and document state.
                    var jobs = new List<AbstractPrintJob>();

                    if (_isEnabledPdfExport && (GeneralSettings.CurrentConfiguration.IsPdf ||
                                                GeneralSettings.CurrentConfiguration.IsMergedPdf))
                    {
                        jobs.Add(new PdfPrintJob(this));
                    }

                    if (_isEnabledDwgExport && GeneralSettings.CurrentConfiguration.IsDwg)
                    {
                        jobs.Add(new DwgExportJob(this));
                    }

                    if (_isEnabledDwgExport && GeneralSettings.CurrentConfiguration.IsDxf)
                    {
                        jobs.Add(new DxfExportJob(this));
                    }

                    if (GeneralSettings.CurrentConfiguration.IsDwf)
                    {
                        jobs.Add(new DwfExportJob(this));
                    }

                    if (GeneralSettings.CurrentConfiguration.IsDwfx)
                    {
                        jobs.Add(new DwfxExportJob(this));
                    }

                    PrintCommand.Logger?.Info(
                        $"Заданий экспорта для документа: {jobs.Count} [{string.Join(", ", jobs.Select(j => j.GetType().Name))}]",
                        nameof(Execute));

                    foreach (var job in jobs)
                    {
                        // Cancellation is checked only between jobs; a job that is already running
                        // reports its own outcome through its result.
                        if (token.IsCancellationRequested)
                        {
                            PrintCommand.Logger?.Warn("Экспорт отменен пользователем", nameof(Execute));
                            FinishOpenedDocuments(printDocument, currentOpenedDocumentPath);
                            return false;
                        }

                        var rs = job.Run(progress, token);

                        PrintCommand.Logger?.Info(
                            $"Задание \"{job.GetType().Name}\" завершено с результатом: {rs}",
                            nameof(Execute));
                        // Success moves on to the next job. Any other result ends the session
                        // after FinishOpenedDocuments has run for the current document.
                        switch (rs)
                        {
                            case JobResult.Success:
                                continue;

                            case JobResult.Abort:
                            case JobResult.Cancel:
                                PrintCommand.Logger?.Warn(
                                    $"Экспорт прерван. Результат задания: {rs}",
                                    nameof(Execute));
                                FinishOpenedDocuments(printDocument, currentOpenedDocumentPath);
                                return false;

                            default:
                                PrintCommand.Logger?.Error(
                                    $"Неизвестный результат задания: {rs}",
                                    null,
                                    nameof(Execute));
                                FinishOpenedDocuments(printDocument, currentOpenedDocumentPath);
                                throw new ArgumentOutOfRangeException();
                        }
                    }

                    // Reached after every job of the document succeeded; for a non-linked document
                    // it does nothing.
                    FinishOpenedDocuments(printDocument, currentOpenedDocumentPath);
                }
            }

            PrintCommand.Logger?.Info("Экспорт всех документов завершен", nameof(Execute));
            return true;
        }

        /// <summary>
        /// Acts only when the exported document is a link and the originally active document's file
        /// exists. In that case it opens and activates that file, then reloads the link; otherwise
        /// the exported document stays as opened.
        /// </summary>
        private static void FinishOpenedDocuments(PrintDocument openedDocument, string currentOpenedDocumentPath)
        {
            if (openedDocument.IsLinked && File.Exists(currentOpenedDocumentPath))
            {
                RenbeRia.ModPlus.UiApplication.OpenAndActivateDocument(currentOpenedDocumentPath);

                openedDocument.ReloadLink();
            }
        }
    }
}
