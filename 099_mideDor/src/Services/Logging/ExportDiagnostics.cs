/*
 * Collects troubleshooting facts around a print-to-file PDF export and writes them to the logger
 * exposed by PrintCommand.Logger. Each of the four public methods runs its work through Safe,
 * returns quietly when the logger is null, opens a named logger scope and emits Info lines about
 * paths, write access, free space, printer state or recently changed files. Individual probes go
 * through Get or a helper that catches exceptions and returns a text marker, so one failing check
 * becomes part of its message instead of stopping the others. Target-path checks share
 * LogPathSegments, which walks the folder from its root and lists subfolders where the path first
 * breaks.
 */
namespace mideDor.Services.Logging
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Abstractions;
    using Autodesk.Revit.DB;
    using Commands;

    /// <summary>
    /// Вспомогательные диагностические сообщения для анализа проблем экспорта PDF
    /// </summary>
    public static class ExportDiagnostics
    {
        // Ограничение на объем записываемых данных
        private const int MaxFilesPerFolder = 25;
        /// <summary>
        /// The folder cap applies in LogSubDirectories after sorting names alphabetically, and the
        /// file cap in LogRecentFiles after sorting by newest write time, so long listings are cut
        /// at the end of that order.
        /// </summary>
        private const int MaxFoldersPerFolder = 50;

        /// <summary>
        /// Записать в журнал окружение печати
        /// </summary>
        /// <param name="printManager">Диспетчер печати</param>
        /// <param name="tempPath">Папка временных файлов</param>
        /// <param name="tempFileName">Имя временного файла</param>
        /// <param name="targetFilename">Имя конечного файла</param>
        public static void LogPrintEnvironment(PrintManager printManager, string tempPath, string tempFileName, string targetFilename)
        {
            // Safe catches anything thrown inside, including from the logger itself, so a
            // diagnostic failure is logged as an error and never reaches the print command.
            Safe("окружение печати", () =>
            {
                var logger = PrintCommand.Logger;
                if (logger == null)
                    return;

                using (logger.Scope("Диагностика: окружение печати", nameof(LogPrintEnvironment)))
                {
                    // GetDirectoryName returns null for a null path or a bare root, and Get turns
                    // an exception into a marker string; either value then flows into the folder
                    // checks below, which report the folder as missing or unreadable.
                    var targetFolder = Get(() => Path.GetDirectoryName(targetFilename));

                    logger.Info($"Path.GetTempPath(): \"{Get(Path.GetTempPath)}\"", nameof(LogPrintEnvironment));
                    logger.Info($"Переменная TEMP: \"{Get(() => Environment.GetEnvironmentVariable("TEMP"))}\"", nameof(LogPrintEnvironment));
                    logger.Info($"Временная папка: \"{tempPath}\", существует: {Get(() => Directory.Exists(tempPath).ToString())}", nameof(LogPrintEnvironment));
                    // CanWrite does not just inspect permissions: it creates and deletes a real
                    // probe file in the folder.
                    logger.Info($"Запись во временную папку доступна: {CanWrite(tempPath)}", nameof(LogPrintEnvironment));
                    logger.Info($"Временный файл существует до печати: {Get(() => File.Exists(tempFileName).ToString())}", nameof(LogPrintEnvironment));
                    logger.Info($"Свободно на диске временной папки: {GetFreeSpace(tempPath)}", nameof(LogPrintEnvironment));
                    logger.Info($"Конечный файл: \"{targetFilename}\", длина пути: {GetLength(targetFilename)}", nameof(LogPrintEnvironment));
                    logger.Info($"Папка конечного файла: \"{targetFolder}\", существует: {Get(() => Directory.Exists(targetFolder).ToString())}", nameof(LogPrintEnvironment));
                    logger.Info($"Запись в конечную папку доступна: {CanWrite(targetFolder)}", nameof(LogPrintEnvironment));
                    logger.Info($"Свободно на диске конечной папки: {GetFreeSpace(targetFolder)}", nameof(LogPrintEnvironment));

                    // Посегментная проверка конечного пути позволяет выявить
                    // первый несуществующий сегмент пути
                    LogPathSegments(logger, targetFolder);

                    // Each PrintManager property is read through Get, so a property that throws is
                    // logged as an error marker while the remaining properties are still reported.
                    if (printManager != null)
                    {
                        logger.Info($"PrintManager.PrinterName: \"{Get(() => printManager.PrinterName)}\"", nameof(LogPrintEnvironment));
                        logger.Info($"PrintManager.PrintToFile: {Get(() => printManager.PrintToFile.ToString())}", nameof(LogPrintEnvironment));
                        logger.Info($"PrintManager.PrintToFileName: \"{Get(() => printManager.PrintToFileName)}\"", nameof(LogPrintEnvironment));
                        logger.Info($"PrintManager.CombinedFile: {Get(() => printManager.CombinedFile.ToString())}", nameof(LogPrintEnvironment));
                        logger.Info($"PrintManager.PrintRange: {Get(() => printManager.PrintRange.ToString())}", nameof(LogPrintEnvironment));
                    }
                }
            });
        }

        /// <summary>
        /// Записать в журнал настройки принтера, действующие при печати
        /// </summary>
        /// <param name="printer">Принтер</param>
        public static void LogPrinterSettings(IVirtualPrinter printer)
        {
            Safe("настройки принтера", () =>
            {
                var logger = PrintCommand.Logger;
                if (logger == null || printer == null)
                    return;

                // An exception from GetDiagnosticInfo becomes a non-empty marker and is still
                // logged; only a null or empty result skips the whole block, including the scope
                // header.
                var info = Get(printer.GetDiagnosticInfo);
                if (string.IsNullOrEmpty(info))
                    return;

                using (logger.Scope($"Диагностика: настройки принтера \"{Get(() => printer.Name)}\"", nameof(LogPrinterSettings)))
                {
                    logger.Info(info, nameof(LogPrinterSettings));
                }
            });
        }

        /// <summary>
        /// Записать в журнал информацию о неудачном перемещении файла
        /// </summary>
        /// <param name="tempFileName">Имя временного файла</param>
        /// <param name="targetFilename">Имя конечного файла</param>
        public static void LogMoveFailure(string tempFileName, string targetFilename)
        {
            Safe("перемещение файла", () =>
            {
                var logger = PrintCommand.Logger;
                if (logger == null)
                    return;

                using (logger.Scope("Диагностика: перемещение файла", nameof(LogMoveFailure)))
                {
                    var targetFolder = Get(() => Path.GetDirectoryName(targetFilename));

                    // GetFileLength reports a marker instead of a size when the temp file is
                    // absent, so a missing file and a zero-byte file show differently.
                    logger.Info($"Временный файл: \"{tempFileName}\", существует: {Get(() => File.Exists(tempFileName).ToString())}, размер: {GetFileLength(tempFileName)}", nameof(LogMoveFailure));
                    logger.Info($"Конечный файл: \"{targetFilename}\", существует: {Get(() => File.Exists(targetFilename).ToString())}, длина пути: {GetLength(targetFilename)}", nameof(LogMoveFailure));
                    logger.Info($"Папка конечного файла: \"{targetFolder}\", существует: {Get(() => Directory.Exists(targetFolder).ToString())}", nameof(LogMoveFailure));
                    logger.Info($"Запись в конечную папку доступна: {CanWrite(targetFolder)}", nameof(LogMoveFailure));
                    logger.Info($"Свободно на диске конечной папки: {GetFreeSpace(targetFolder)}", nameof(LogMoveFailure));

                    LogPathSegments(logger, targetFolder);
                }
            });
        }

        /// <summary>
        /// Записать в журнал сведения о файлах во временной папке, появившихся после начала печати,
        /// в случае, когда ожидаемый временный файл так и не появился
        /// </summary>
        /// <param name="tempPath">Папка временных файлов</param>
        /// <param name="tempFileName">Ожидаемый временный файл</param>
        /// <param name="targetFilename">Конечный файл</param>
        /// <param name="searchSince">Ищутся файлы, созданные или измененные после этого момента</param>
        public static void LogMissingFileSearch(string tempPath, string tempFileName, string targetFilename, DateTime searchSince)
        {
            Safe("поиск непоявившегося файла", () =>
            {
                var logger = PrintCommand.Logger;
                if (logger == null)
                    return;

                using (logger.Scope("Диагностика: поиск непоявившегося файла", nameof(LogMissingFileSearch)))
                {
                    logger.Info($"Ожидался файл: \"{tempFileName}\"", nameof(LogMissingFileSearch));
                    logger.Info($"Файл существует: {Get(() => File.Exists(tempFileName).ToString())}", nameof(LogMissingFileSearch));
                    logger.Info($"Ищутся файлы, созданные или измененные после {searchSince:yyyy-MM-dd HH:mm:ss}", nameof(LogMissingFileSearch));

                    var folders = new List<string>();
                    // AddFolder drops empty values and case-insensitive duplicates, so when
                    // tempPath equals the system temp path that folder is scanned only once, in
                    // the first position.
                    AddFolder(folders, tempPath);
                    AddFolder(folders, Get(Path.GetTempPath));
                    // TrimEnd is needed because GetDirectoryName of "C:\Temp\pdf\" returns
                    // "C:\Temp\pdf" itself; after trimming it returns the parent "C:\Temp". A null
                    // tempPath gives null here and the entry is skipped.
                    AddFolder(folders, Get(() => Path.GetDirectoryName(tempPath?.TrimEnd(Path.DirectorySeparatorChar))));
                    AddFolder(folders, Get(() => Path.GetDirectoryName(targetFilename)));
                    AddFolder(folders, Get(() => Environment.GetFolderPath(Environment.SpecialFolder.Personal)));
                    AddFolder(folders, Get(() => Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)));

                    // Folders are scanned in insertion order: temp path, system temp, its parent,
                    // target folder, Documents, Desktop.
                    foreach (var folder in folders)
                    {
                        LogRecentFiles(logger, folder, searchSince);
                    }
                }
            });
        }

        /// <summary>
        /// Logs every cumulative prefix of the path as [+] or [-], remembers only the first missing
        /// segment, then warns about it and lists the subfolders of its parent. Segments after the
        /// first miss are still logged.
        /// </summary>
        private static void LogPathSegments(ILogService logger, string path)
        {
            if (string.IsNullOrEmpty(path))
                return;

            using (logger.Scope("Посегментная проверка пути", nameof(LogPathSegments)))
            {
                string built = null;
                string firstMissing = null;
                string firstMissingParent = null;

                foreach (var segment in SplitPath(path))
                {
                    // For "C:\Out\A\B" the prefixes are "C:\", "C:\Out", "C:\Out\A", "C:\Out\A\B";
                    // the root is kept whole so Path.Combine joins the next segment correctly.
                    built = built == null ? segment : Path.Combine(built, segment);

                    var exists = Directory.Exists(built);
                    var markedSegment = (exists ? "[+]" : "[-]") + $" \"{built}\"";
                    logger.Info(markedSegment, nameof(LogPathSegments));

                    if (exists)
                        continue;

                    if (firstMissing == null)
                    {
                        firstMissing = segment;
                        // If "C:\Out\A" is the first prefix missing, its parent "C:\Out" is the
                        // folder whose contents are listed below.
                        firstMissingParent = Get(() => Path.GetDirectoryName(built));
                    }
                }

                // When every prefix exists, no warning and no subfolder listing are written.
                if (firstMissing == null)
                    return;

                logger.Warn($"Первый несуществующий сегмент пути: \"{firstMissing}\"", nameof(LogPathSegments));

                LogSubDirectories(logger, firstMissingParent);
            }
        }

        /// <summary>
        /// Yields the root as one piece, then the remaining names split on both separator
        /// characters. RemoveEmptyEntries keeps doubled or trailing separators from producing empty
        /// segments. A relative path has an empty root and is split whole.
        /// </summary>
        private static IEnumerable<string> SplitPath(string path)
        {
            var root = Path.GetPathRoot(path);
            var rest = string.IsNullOrEmpty(root) ? path : path.Substring(root.Length);

            if (!string.IsNullOrEmpty(root))
                yield return root;

            var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            foreach (var segment in rest.Split(separators, StringSplitOptions.RemoveEmptyEntries))
            {
                yield return segment;
            }
        }

        private static void LogSubDirectories(ILogService logger, string folder)
        {
            try
            {
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                {
                    logger.Info($"  Родительская папка \"{folder}\" не существует", nameof(LogSubDirectories));
                    return;
                }

                // Names are sorted case-insensitively before the cap, so the logged count is that
                // of the truncated list, at most MaxFoldersPerFolder.
                var names = Directory.GetDirectories(folder)
                    .Select(Path.GetFileName)
                    .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                    .Take(MaxFoldersPerFolder)
                    .ToList();

                if (!names.Any())
                {
                    logger.Info($"  \"{folder}\" - вложенных папок нет", nameof(LogSubDirectories));
                    return;
                }

                logger.Info($"  \"{folder}\" - вложенных папок: {names.Count}", nameof(LogSubDirectories));
                foreach (var name in names)
                {
                    // The character count helps tell apart names that print alike, such as one
                    // with a trailing space.
                    logger.Info($"    \"{name}\" (знаков в имени: {name.Length})", nameof(LogSubDirectories));
                }
            }
            catch (Exception ex)
            {
                // Access or IO errors while listing are logged as a warning with the folder name
                // instead of being thrown.
                logger.Warn($"  \"{folder}\" - не удалось прочитать: {ex.Message}", nameof(LogSubDirectories));
            }
        }

        private static void AddFolder(ICollection<string> folders, string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return;

            // Comparison is ordinal and case-insensitive, matching Windows path behaviour for
            // identical spellings; differently written forms of one path are not merged.
            if (folders.Any(f => string.Equals(f, folder, StringComparison.OrdinalIgnoreCase)))
                return;

            folders.Add(folder);
        }

        private static void LogRecentFiles(ILogService logger, string folder, DateTime searchSince)
        {
            try
            {
                // Error-marker strings from Get are not real paths, so Directory.Exists is false
                // and they are reported as missing folders.
                if (!Directory.Exists(folder))
                {
                    logger.Info($"  \"{folder}\" - папка не существует", nameof(LogRecentFiles));
                    return;
                }

                // Only the top level is searched; a file qualifies if either its write or creation
                // time is at or after searchSince. FileInfo times are local and DateTime
                // comparison ignores Kind, so searchSince is taken as local time.
                var files = new DirectoryInfo(folder)
                    .EnumerateFiles("*", SearchOption.TopDirectoryOnly)
                    .Where(f => f.LastWriteTime >= searchSince || f.CreationTime >= searchSince)
                    .OrderByDescending(f => f.LastWriteTime)
                    .Take(MaxFilesPerFolder)
                    .ToList();

                if (!files.Any())
                {
                    logger.Info($"  \"{folder}\" - новых файлов нет", nameof(LogRecentFiles));
                    return;
                }

                // The count is after truncation, so at most MaxFilesPerFolder files are reported
                // even if more qualify.
                logger.Info($"  \"{folder}\" - найдено новых файлов: {files.Count}", nameof(LogRecentFiles));
                foreach (var file in files)
                {
                    logger.Info($"    {file.Name} | {file.Length} байт | изменен {file.LastWriteTime:yyyy-MM-dd HH:mm:ss}", nameof(LogRecentFiles));
                }
            }
            catch (Exception ex)
            {
                logger.Warn($"  \"{folder}\" - не удалось прочитать: {ex.Message}", nameof(LogRecentFiles));
            }
        }

        private static string GetLength(string value)
        {
	        // Returns text rather than a number so a missing path reads as a marker inside the
	        // message.
	        return string.IsNullOrEmpty(value) ? "<путь не задан>" : $"{value.Length} знаков";
        }

        private static string GetFileLength(string filename)
        {
	        try
	        {
		        if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
			        return "<файл отсутствует>";

		        // An exception from File.Exists or FileInfo, such as a denied access, is returned
		        // as an error marker.
		        return $"{new FileInfo(filename).Length} байт";
	        }
	        catch (Exception ex)
	        {
		        return $"<ошибка чтения: {ex.Message}>";
	        }
        }

        private static string CanWrite(string folder)
        {
	        try
	        {
		        if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
			        return "нет (папка отсутствует)";

		        // The GUID in "N" format gives 32 hex digits without dashes, so the probe name
		        // does not clash with an existing file.
		        var probeFile = Path.Combine(folder, $"mideDor_probe_{Guid.NewGuid():N}.tmp");
		        File.WriteAllText(probeFile, "probe");
		        // A failure in either the write or the delete yields the negative answer with the
		        // exception type and message.
		        File.Delete(probeFile);
		        return "да";
	        }
	        catch (Exception ex)
	        {
		        return $"нет ({ex.GetType().Name}: {ex.Message})";
	        }
        }

        private static string GetFreeSpace(string folder)
        {
	        try
	        {
		        if (string.IsNullOrEmpty(folder))
			        return "<путь не задан>";

		        // GetFullPath resolves a relative folder against the current directory before the
		        // root is taken; a share root rejected by DriveInfo ends in the catch.
		        var drive = Path.GetPathRoot(Path.GetFullPath(folder));
		        if (string.IsNullOrEmpty(drive))
			        return "<не удалось определить диск>";

		        var available = new DriveInfo(drive).AvailableFreeSpace;
		        // Integer division truncates to whole mebibytes: 1,600,000,000 bytes gives
		        // 1,562,500 KB and then 1525 МБ.
		        return $"{available / 1024 / 1024} МБ (диск {drive})";
	        }
	        catch (Exception ex)
	        {
		        return $"<ошибка чтения: {ex.Message}>";
	        }
        }

        /// <summary>
        /// Returns the getter's value unchanged, including null, which interpolates as empty text;
        /// only an exception is replaced by a marker.
        /// </summary>
        private static string Get(Func<string> getter)
        {
	        try
	        {
		        return getter();
	        }
	        catch (Exception ex)
	        {
		        return $"<ошибка чтения: {ex.Message}>";
	        }
        }

        private static void Safe(string diagnosticName, Action action)
        {
	        try
	        {
		        // Exceptions from the logger calls inside the action are caught here too.
		        action();
	        }
	        catch (Exception ex)
	        {
		        // Логгер может быть уже недоступен
		        try
		        {
			        // The logger may itself throw while reporting, so this call is wrapped again
			        // and any second failure is dropped.
			        PrintCommand.Logger?.Error($"Ошибка при сборе диагностики ({diagnosticName})", ex, nameof(Safe));
		        }
		        catch
		        {
			        // Пропуск
		        }
	        }
        }
    }
}
