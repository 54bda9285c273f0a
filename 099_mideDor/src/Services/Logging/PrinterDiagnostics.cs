/*
 * Builds short text blocks about registry keys, files and folders for the plugin log. Each method
 * returns a two-space-indented string with its trailing line break removed, and turns any
 * exception raised while probing into a line of that text, so collecting diagnostics does not
 * throw out of the body. Fixed caps bound the output: 60 registry values per key, 80 lines per
 * file and 25 files per folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using mideDor.Services.Impl.Common;

namespace mideDor.Services.Logging
{
    /// <summary>
    /// Сбор диагностических сведений (реестр, файлы, папки) для журнала плагина
    /// </summary>
    public static class PrinterDiagnostics
    {
        /// <summary>
        /// Past this count, a notice line replaces the rest of the key's values.
        /// </summary>
        private const int MaxValuesPerKey = 60;
        /// <summary>
        /// Files longer than this show their first lines and a count of the omitted ones.
        /// </summary>
        private const int MaxLinesPerFile = 80;
        /// <summary>
        /// Folder listings keep only this many of the most recently modified files.
        /// </summary>
        private const int MaxFilesInFolder = 25;

        /// <summary>Состояние пути в реестре относительно <c>HKEY_CURRENT_USER</c></summary>
        /// <param name="registryManager">Обертка над реестром пользователя</param>
        /// <param name="address">Путь без корня <c>HKEY_CURRENT_USER</c></param>
        /// <param name="description">Назначение</param>
        public static string RegistryPathState(WindowsRegistryManager registryManager, string address, string description)
        {
            try
            {
                // Reports only whether the path exists under the current user root, not its
                // values.
                return $"  {description}: HKCU\\{address}, существует: {registryManager.IsPathExists(address)}";
            }
            catch (Exception ex)
            {
                return $"  {description}: HKCU\\{address}, <ошибка проверки: {ex.Message}>";
            }
        }

        /// <summary>Ключ реестра и его значения</summary>
        /// <param name="registryManager">Обертка над реестром пользователя</param>
        /// <param name="address">Путь без корня <c>HKEY_CURRENT_USER</c></param>
        public static string RegistryValues(WindowsRegistryManager registryManager, string address)
        {
            var result = new StringBuilder();
            // The key header is written before the try, so it appears even when reading the key
            // fails.
            result.AppendLine($"  [{address}]");

            try
            {
                var count = 0;

                foreach (var value in registryManager.GetCurrentUserValues(address))
                {
                    // The post-increment lets values 1 to 60 print; when the 61st arrives the
                    // notice is added and the loop ends.
                    if (count++ >= MaxValuesPerKey)
                    {
                        result.AppendLine("    ... остальные значения не выводятся");

                        break;
                    }

                    result.AppendLine($"    {value.Property} = {value.Value}");
                }

                // Zero means the enumeration produced nothing; a key with values never reaches
                // this line with count 0.
                if (count == 0)
                    result.AppendLine("    <значений нет>");
            }
            catch (Exception ex)
            {
                // Values printed before a failure stay in the text, followed by the error line.
                result.AppendLine($"    <не удалось прочитать: {ex.GetType().Name}: {ex.Message}>");
            }

            // Trimming drops the final line break so callers can join the blocks without blank
            // lines.
            return result.ToString().TrimEnd();
        }

        /// <summary>Содержимое файла (только первые строки)</summary>
        /// <param name="filePath">Полный путь к файлу</param>
        public static string FileContent(string filePath)
        {
            var result = new StringBuilder();

            try
            {
                // A missing file yields a single line and no content.
                if (!File.Exists(filePath))
                {
                    result.AppendLine($"  [{filePath}] - файл не существует");

                    return result.ToString().TrimEnd();
                }

                var info = new FileInfo(filePath);
                // The size is in bytes and the modification time is local, in a fixed
                // year-month-day format.
                result.AppendLine($"  [{filePath}] - {info.Length} байт, изменен {info.LastWriteTime:yyyy-MM-dd HH:mm:ss}");

                // The whole file is read even though only the first 80 lines are printed, so
                // Length counts all of them.
                var lines = File.ReadAllLines(filePath);
                foreach (var line in lines.Take(MaxLinesPerFile))
                {
                    result.AppendLine($"    {line}");
                }

                // A 100-line file prints 80 lines and reports the remaining 20.
                if (lines.Length > MaxLinesPerFile)
                    result.AppendLine($"    ... остальные {lines.Length - MaxLinesPerFile} строк не выводятся");
            }
            catch (Exception ex)
            {
                result.AppendLine($"  [{filePath}] - <не удалось прочитать: {ex.Message}>");
            }

            return result.ToString().TrimEnd();
        }

        /// <summary>Список файлов в папке</summary>
        /// <param name="folder">Папка</param>
        /// <param name="searchPattern">Маска поиска</param>
        public static string FilesInFolder(string folder, string searchPattern = "*")
        {
            var result = new StringBuilder();
            try
            {
                // A null or empty folder is reported the same way as one that does not exist.
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                {
                    result.AppendLine($"  [{folder}] - папка не существует");

                    return result.ToString().TrimEnd();
                }

                // Newest files come first, and the list is cut to 25 before it is counted.
                var files = new DirectoryInfo(folder)
                    .EnumerateFiles(searchPattern, SearchOption.TopDirectoryOnly)
                    .OrderByDescending(f => f.LastWriteTime)
                    .Take(MaxFilesInFolder)
                    .ToList();

                // The count reflects the trimmed list, so a folder holding 40 matching files
                // reports 25.
                result.AppendLine($"  [{folder}] - файлов: {files.Count}");
                foreach (var file in files)
                {
                    result.AppendLine($"    {file.Name} | {file.Length} байт | изменен {file.LastWriteTime:yyyy-MM-dd HH:mm:ss}");
                }
            }
            catch (Exception ex)
            {
                result.AppendLine($"  [{folder}] - <не удалось прочитать: {ex.Message}>");
            }

            return result.ToString().TrimEnd();
        }

        /// <summary>Путь к файлу</summary>
        /// <param name="filePath">Полный путь к файлу</param>
        /// <param name="description">Назначение</param>
        public static string FileState(string filePath, string description)
        {
            try
            {
                // Reports only existence, without reading the file.
                return $"  {description}: \"{filePath}\", существует: {File.Exists(filePath)}";
            }
            catch (Exception ex)
            {
                return $"  {description}: \"{filePath}\", <ошибка проверки: {ex.Message}>";
            }
        }
    }
}
