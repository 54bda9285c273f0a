/*
 * Performs a plain substring find and replace on link paths, using ordinal, case-sensitive
 * string.Replace and Contains. For Revit Server paths only the part after the prefix is rewritten,
 * with slashes turned into '/', and RevitServerPathHelper then rebuilds the full path. Local paths
 * are split and recombined with System.IO. In path-only mode the replacement touches only the
 * directory and leaves the file name as it was.
 */
using obmeRio.Helpers;
using System;
using System.IO;

namespace obmeRio.Strategies
{
    public class NormalPathReplacementStrategy : IPathReplacementStrategy
    {
        public string GetPreviewPath(string originalPath, string findValue, string replaceValue, bool pathOnlyMode)
        {
            originalPath = originalPath ?? string.Empty;
            findValue = findValue ?? string.Empty;
            replaceValue = replaceValue ?? string.Empty;

            // Also keeps an empty find value away from string.Replace, which throws on an empty
            // oldValue.
            if (string.IsNullOrWhiteSpace(findValue))
                return originalPath;

            if (RevitServerPathHelper.IsServerPath(originalPath))
            {
                // Обработка сервера: извлекаем путь без префикса, заменяем, собираем обратно
                return RevitServerPathHelper.RewriteServerPath(originalPath,
          pathWithoutPrefix => ReplaceLocalPath(pathWithoutPrefix, findValue, replaceValue, pathOnlyMode));
            }
            else
            {
                // Обычная работа с локальным путём
                if (pathOnlyMode)
                {
                    string dir = Path.GetDirectoryName(originalPath) ?? string.Empty;
                    string file = Path.GetFileName(originalPath);
                    // Every occurrence is replaced: directory "C:\old\old" with find "old" and
                    // replace "new" becomes "C:\new\new".
                    string newDir = dir.Replace(findValue, replaceValue);
                    if (newDir == dir)
                        return originalPath;
                    // The path is recombined only when the directory actually changed, so an
                    // unchanged path comes back as the same string.
                    return Path.Combine(newDir, file);
                }
                else
                {
                    return originalPath.Replace(findValue, replaceValue);
                }
            }
        }

        public bool IsMatch(string originalPath, string findValue)
        {
            if (string.IsNullOrWhiteSpace(originalPath) || string.IsNullOrWhiteSpace(findValue))
                return false;

            if (RevitServerPathHelper.IsServerPath(originalPath))
            {
                string pathWithoutPrefix = RevitServerPathHelper.ExtractPathWithoutPrefix(originalPath);
                // Both sides use '/' here. ExtractPathWithoutPrefix may return null, and the ?.
                // together with == true turns that into false.
                return pathWithoutPrefix?.Replace('\\', '/').Contains(findValue.Replace('\\', '/')) == true;
            }
            else
            {
                // Local paths are compared as given, so a find value "a/b" does not match a local
                // path that contains "a\b".
                return originalPath.Contains(findValue);
            }
        }

        /// <summary>
        /// Only the path and the find value are normalized. Backslashes in replaceValue stay in the
        /// rewritten server path.
        /// </summary>
        private static string ReplaceLocalPath(string localPath, string findValue, string replaceValue, bool pathOnlyMode)
        {
            // Нормализуем слеши для расчётов
            normaliseSlashes(ref localPath);
            findValue = findValue.Replace('\\', '/');

            if (pathOnlyMode)
            {
                string dir = GetDirectoryName(localPath);
                string file = GetFileName(localPath);
                string newDir = dir.Replace(findValue, replaceValue);
                if (newDir == dir)
                    return localPath;
                // When the new directory is empty, only the file name is returned.
                return EnsureDirectoryEndsWithSlash(newDir) + file;
            }
            else
            {
                return localPath.Replace(findValue, replaceValue);
            }
        }

        private static string GetDirectoryName(string path)
        {
            int idx = path.LastIndexOf('/');
            return idx >= 0 ? path.Substring(0, idx) : string.Empty;
        }

        private static string GetFileName(string path)
        {
            int idx = path.LastIndexOf('/');
            return idx >= 0 ? path.Substring(idx + 1) : path;
        }

        private static string EnsureDirectoryEndsWithSlash(string dir)
        {
            if (string.IsNullOrEmpty(dir))
                return string.Empty;
            return dir.EndsWith("/") ? dir : dir + "/";
        }

        private static void normaliseSlashes(ref string localPath)
        {
            localPath = localPath.Replace('\\', '/');
        }
    }
}
