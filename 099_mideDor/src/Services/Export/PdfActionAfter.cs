/*
 * Post-processes the PDFs produced by a print run in three optional stages set by the current
 * configuration: in-place compression, merging per output folder, and removal of the separate
 * files and of folders left empty. The stages run in that order on the same list, so pages are
 * compressed before they are merged. Per-file failures in compression and deletion are logged and
 * do not stop the remaining files. An IOException while merging lets the user choose whether to
 * retry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using mideDor.Enum;
using mideDor.Model;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using MessageBox = ModPlusAPI.Windows.MessageBox;

namespace mideDor.Services.Export
{
    /// <summary>
    /// Сервис постобработки создания PDF файлов
    /// </summary>
    internal class PdfActionAfter
    {
        private readonly PrintTask _task;
        /// <summary>
        /// The caller's list is stored by reference. Each entry supplies the file path, the folder
        /// used to group files, and the source sheet used to name the merged file.
        /// </summary>
        private readonly List<PdfFile> _createdFiles;

        /// <summary>
        /// Сервис постобработки создания PDF файлов
        /// </summary>
        /// <param name="task">Задание на печать</param>
        /// <param name="createdFiles">Созданные pdf файлы</param>
        public PdfActionAfter(PrintTask task, List<PdfFile> createdFiles)
        {
            _task = task;
            _createdFiles = createdFiles;
        }

        /// <summary>Выполнение</summary>
        public void Execute()
        {
            Commands.PrintCommand.Logger?.Info($"[PdfActionAfter] Создано pdf файлов: {_createdFiles.Count}");

            // compress
            if (_task.GeneralSettings.CurrentConfiguration.PdfOutputVia == PdfOutputVia.Printing)
            {
                // Compression applies only when PDFs come from printing; with other output modes
                // this stage is skipped even if CompressPdf is set.
                if (_task.GeneralSettings.CurrentConfiguration.CompressPdf)
                {
                    using (Commands.PrintCommand.Logger?.Scope("Сжатие pdf файлов"))
                    {
                        Commands.PrintCommand.Logger?.Info(
                            $"Качество изображений: {_task.GeneralSettings.CurrentConfiguration.CompressPdfImageQuality}");

                        foreach (var createdFile in _createdFiles)
                        {
                            try
                            {
                                // Source and destination are the same path, so each file is
                                // overwritten by its compressed version.
                                PdfCompressService.Compress(createdFile.File, createdFile.File, true,
                                    _task.GeneralSettings.CurrentConfiguration.CompressPdfImageQuality);
                                Commands.PrintCommand.Logger?.Info($"Файл сжат: \"{createdFile.File}\"");
                            }
                            catch (Exception exception)
                            {
                                Commands.PrintCommand.Logger?.Error($"Не удалось выполнить сжатие файла \"{createdFile.File}\"", exception);
                                // The failure is also added to the task's result messages, so the
                                // user sees which file stayed uncompressed; the loop then moves on
                                // to the next file.
                                _task.ResultService.Add(
                                    $"{string.Format(Language.GetItem("err26"), createdFile.File)} {exception.Message}");
                            }
                        }
                    }
                }
            }

            // merge
            var fileNameConstructor = new FilenameConstructor();
            if (_task.GeneralSettings.CurrentConfiguration.IsMergedPdf)
            {
                using (Commands.PrintCommand.Logger?.Scope("Объединение pdf файлов"))
                {
                    var mergePdfService = new MergePdfService();
                    // Files are grouped by folder, so each folder gets its own merged file; for
                    // example, sheets written to two subfolders give two merged PDFs.
                    foreach (var group in _createdFiles.GroupBy(f => f.Path))
                    {
                        bool tryMerge = false;
                        // The merge for this group repeats until it succeeds or the user declines
                        // a retry.
                        while (!tryMerge)
                        {
                            try
                            {
                                string mergedFilename = fileNameConstructor.MergedFileNameByConstructor(_task, 
                                    group.Select(i => i.SourceViewSheet).ToList());

                                Commands.PrintCommand.Logger?.Info(
                                    $"Папка: \"{group.Key}\". Файлов для объединения: {group.Count()}. " +
                                    $"Имя объединенного файла по конструктору: \"{mergedFilename}\"");

                                mergePdfService.Merge(group.ToList(), mergedFilename);
                                tryMerge = true;
                            }
                            catch (IOException exception)
                            {
                                Commands.PrintCommand.Logger?.Error(
                                    $"Ошибка объединения pdf файлов в папке \"{group.Key}\"", exception);

                                // Answering Yes leaves tryMerge false and retries the same group;
                                // answering No ends the loop for this group with no merged file.
                                // Only IOException is caught here, so other exceptions leave
                                // Execute.
                                tryMerge = !MessageBox.ShowYesNo($"{exception.Message}\n\n{Language.GetItem("h139")}",
                                    MessageBoxIcon.Warning);
                            }
                        }
                    }
                }
            }

            // delete pdf files if only merged
            if (!_task.GeneralSettings.CurrentConfiguration.IsPdf)
            {
                // This stage is controlled only by IsPdf and does not check whether a merge ran
                // above.
                using (Commands.PrintCommand.Logger?.Scope("Удаление отдельных pdf файлов (в настройках включен только объединенный файл)"))
                {
                    // файлы
                    foreach (var createdFile in _createdFiles)
                    {
                        try
                        {
                            File.Delete(Path.Combine(createdFile.File));
                            Commands.PrintCommand.Logger?.Debug($"Файл удален: \"{createdFile.File}\"");
                        }
                        catch (Exception exception)
                        {
                            Commands.PrintCommand.Logger?.Warn($"Не удалось удалить файл \"{createdFile.File}\": {exception.Message}");
                        }
                    }

                    // папки
                    foreach (var createdFile in _createdFiles)
                    {
                        // Folders are handled in a second pass after all files are deleted, so a
                        // folder becomes empty only once every PDF in it is gone.
                        try
                        {
                            foreach (string dir in createdFile.GetPathTree(_task.GeneralSettings.CurrentConfiguration.Path))
                            {
                                try
                                {
                                    // Only folders that exist and hold no files or subfolders are
                                    // removed, so any folder that still has content is kept.
                                    if (Directory.Exists(dir) && !Directory.GetDirectories(dir).Any() && !Directory.GetFiles(dir).Any())
                                    {
                                        Directory.Delete(dir);
                                        Commands.PrintCommand.Logger?.Debug($"Удалена пустая папка: \"{dir}\"");
                                    }
                                }
                                catch (Exception exception)
                                {
                                    Commands.PrintCommand.Logger?.Warn($"Не удалось удалить папку \"{dir}\": {exception.Message}");
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // An error while walking the folder tree for one file is logged, and
                            // the next file is processed.
                            Commands.PrintCommand.Logger?.Warn($"Ошибка при удалении пустых папок: {exception.Message}");
                        }
                    }
                }
            }
        }
    }
}
