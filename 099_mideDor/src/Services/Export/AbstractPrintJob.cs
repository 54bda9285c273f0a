using System;
using System.Collections.Generic;
using System.Threading;
using ModPlusAPI;
using mideDor.Commands;
using mideDor.Enum;
using mideDor.Messages;
using mideDor.Model;
using mideDor.Services.Impl.Common;
using mideDor.UI.ViewModels;

namespace mideDor.Services.Export
{
    /// <summary>
    /// Задание для заданного расширения
    /// </summary>
    public abstract class AbstractPrintJob
    {
        /// <summary>
        /// Ошибки - коллекция
        /// </summary>
        protected readonly Errors Errors;
        
        /// <summary>
        /// Создатель файлов
        /// </summary>
        protected readonly FileCreator FileCreator;

        /// <summary>
        /// Shared with FileCreator, which receives this job to work out target names.
        /// </summary>
        internal readonly PrintTask Task;

        /// <summary>Initializes a new instance of the <see cref="AbstractPrintJob"/> class.</summary>
        /// <param name="task">Задание на печать</param>
        /// <param name="extension">Расширение будущего файла</param>
        /// <param name="useTitleIfNoNameMask">Использовать название листа, если указанная в настройках маска имени пуста</param>
        protected AbstractPrintJob(
            PrintTask task, 
            string extension, 
            bool useTitleIfNoNameMask)
        {
            Task = task;
            Extension = extension;
            UseTitleIfNoNameMask = useTitleIfNoNameMask;
            Errors = task.Errors;
            FileCreator = task.FileCreator;
        }

        internal string Extension { get; }

        /// <summary>
        /// Использовать название листа, если указанная в настройках маска имени пуста
        /// </summary>
        internal bool UseTitleIfNoNameMask { get; }

        /// <summary>
        /// Пакетный экспорт
        /// </summary>
        protected abstract bool IsPackageExport { get; }

        /// <summary>Запустить работу</summary>
        /// <param name="progress">Отображения прогресса</param>
        /// <param name="token">Токен отмены (прерывания) операции</param>
        /// <returns>
        /// - Success
        /// - Error
        /// - Abort
        /// </returns>
        public JobResult Run(MainContext progress, CancellationToken token)
        {
            // Status text is localised through ModPlusAPI items rather than fixed strings.
            var docLang = ModPlusAPI.Language.GetCommonItem("document");
            var titleLang = ModPlusAPI.Language.GetCommonItem("export");

            var docTitle = $"{docLang}: {Task.PrintDocument.Title}";

            using (PrintCommand.Logger
                       ?.Scope($"Задание \"{GetType().Name}\" ({Extension}), пакетный экспорт: {IsPackageExport}"))
            {
                // A package export makes one Export call for all sheets: cancellation is checked
                // only once before it, there is no per-sheet progress, and ActionAfter is never
                // called.
                if (IsPackageExport)
                {
                    if (token.IsCancellationRequested)
                    {
                        PrintCommand.Logger?.Warn("Экспорт отменен пользователем");

                        return JobResult.Abort;
                    }

                    // Extension starts with a dot, so Substring(1) turns ".dwf" into "DWF" for the
                    // status line.
                    progress.SetStatus(docTitle, titleLang + " " + Extension.Substring(1).ToUpper());

                    ExportSheets(Task.Sheets, token);
                }
                else
                {
                    // FileCreator must be initialised before the loop; it decides per sheet
                    // whether a file is written and can set IsAborted.
                    FileCreator.Init(progress.MainWindow, Task, this);

                    PrintCommand.Logger
                        ?.Info($"Результат проверки существующих файлов: {FileCreator.Result}");

                    foreach (var sheet in Task.Sheets)
                    {
                        if (token.IsCancellationRequested)
                        {
                            PrintCommand.Logger?.Warn("Экспорт отменен пользователем");

                            return JobResult.Abort;
                        }

                        progress.SetStatus(
                            docTitle,
                            sheet.Index > 0
                                ? $"{titleLang} {sheet.Title}/{sheet.Index}"
                                : titleLang + " " + sheet.Title);
                        // Checked after the status update but before export, so a sheet that was
                        // aborted during the existing-file check is never exported.
                        if (FileCreator.IsAborted)
                        {
                            PrintCommand.Logger?.Warn("Экспорт прерван при проверке существующих файлов");

                            return JobResult.Abort;
                        }

                        using (PrintCommand.Logger?.Scope($"Лист \"{sheet.Title}\" (индекс: {sheet.Index})"))
                        {
                            try
                            {
                                ExportSheet(sheet, token);
                            }
                            catch (Exception ex)
                            {
                                // The failure is logged inside the sheet scope and then rethrown,
                                // so the whole job stops and later sheets are skipped.
                                PrintCommand.Logger?.Error(
                                    $"Экспорт листа \"{sheet.Title}\" прерван исключением {ex.GetType().Name}: {ex.Message}");
                                throw;
                            }
                        }

                        // Progress moves on only after a sheet has finished, including sheets the
                        // job skipped without writing.
                        progress.Increment(1);
                    }

                    // A cancelled run never reaches here because the loop returns Abort; the check
                    // covers cancellation after the last sheet.
                    if (!token.IsCancellationRequested)
                    {
                        using (PrintCommand.Logger?.Scope("Действия по завершению экспорта"))
                        {
                            ActionAfter();
                        }
                    }
                }

                return JobResult.Success;
            }
        }

        /// <summary>Выполнить экспорт заданного листа</summary>
        /// <param name="sheet">Лист</param>
        /// <param name="token">Токен отмены (прерывания) операции</param>
        protected abstract void ExportSheet(SheetRowItem sheet, CancellationToken token);

        /// <summary>Выполнить экспорт заданных листов - если пакетный экспорт</summary>
        /// <param name="sheets"> - перечень листов, для которых должен быть выполнен экспорт</param>
        /// <param name="token">Токен отмены (прерывания) операции</param>
        protected abstract void ExportSheets(IEnumerable<SheetRowItem> sheets, CancellationToken token);

        /// <summary>Действия по завершению экспорта</summary>
        protected abstract void ActionAfter();
    }
}
