using System;

namespace obmeRio.Helpers
{
    using Autodesk.Revit.DB;

    internal static class RevitServerPathHelper
    {
        private const string RsnPrefix = "rsn://";

        /// <summary>
        /// Является ли путь серверным (начинается с rsn://).
        /// </summary>
        public static bool IsServerPath(string path)
        {
            return !string.IsNullOrEmpty(path) &&
                   path.StartsWith(RsnPrefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Извлекает имя сервера из региона rsn://. Например, для "rsn://MyServer/abc" вернёт "MyServer".
        /// </summary>
        public static string ExtractServerName(string path)
        {
            if (!IsServerPath(path))
                return null;

            string withoutPrefix = path.Substring(RsnPrefix.Length);
            int slashIndex = withoutPrefix.IndexOf("/", StringComparison.Ordinal);
            if (slashIndex < 0)
                return null;

            return withoutPrefix.Substring(0, slashIndex);
        }
        
        /// <summary>
        /// Локальный путь, например, "Проекты/Object1/Folder1/File2.rvt"
        /// </summary>
        public static string ExtractLocalPath(string path)
        {
            if (!IsServerPath(path))
                return null;
            
            string withoutPrefix = path.Substring(RsnPrefix.Length);
            int slashIndex = withoutPrefix.IndexOf("/", StringComparison.Ordinal);
            if (slashIndex < 0)
                return null;
            
            return withoutPrefix.Substring(slashIndex + 1);
        }

        /// <summary>
        /// Создаёт путь вида rsn://ServerName/ObjectName/Folder1/... .rvt
        /// </summary>
        public static string CreateServerPath(string serverName, string localPath)
        {
            if (string.IsNullOrEmpty(serverName) || string.IsNullOrEmpty(localPath))
                return null;

            // Приведём все слеши локального пути к "/"
            string normalizedLocal = localPath.Replace("\\", "/");

            // The server name is used as given. A local path that starts with a slash produces
            // "//" after the server name.
            return RsnPrefix + serverName + "/" + normalizedLocal;
        }

        /// <summary>
        /// Извлекает часть пути после префикса "rsn://"; иначе null.
        /// </summary>
        public static string ExtractPathWithoutPrefix(string path)
        {
            if (!IsServerPath(path))
                return null;

            return path.Substring(RsnPrefix.Length);
        }

        /// <summary>
        /// Применяет преобразование к пути без префикса rsn:// и возвращает итоговый путь.
        /// При абсолютном результате возвращает путь без префикса (обычный локальный/сетевой путь),
        /// при относительном — снова с префиксом rsn://.
        /// </summary>
        public static string RewriteServerPath(string originalPath, Func<string, string> transform)
        {
            if (!IsServerPath(originalPath))
                return originalPath;

            string pathWithoutPrefix = ExtractPathWithoutPrefix(originalPath);
            if (string.IsNullOrEmpty(pathWithoutPrefix))
                return originalPath;

            string newPath = transform.Invoke(pathWithoutPrefix);
            // A null or empty result keeps the original path, so a transform cannot clear it.
            if (string.IsNullOrEmpty(newPath))
                return originalPath;

            // Если после преобразования получился абсолютный путь (например, "Z:\..." или "C:\..."),
            // возвращаем его как обычный, без префикса rsn://.
            if (IsAbsoluteLocalPath(newPath))
            {
                // Приводим к Windows-виду
                return newPath.Replace("/", "\\");
            }

            // Иначе считаем, что это относительный путь внутри сервера и снова добавляем префикс.
            return RsnPrefix + newPath;
        }

        /// <summary>
        /// A drive letter followed by a colon counts as absolute even without a separator after it,
        /// so "C:x" counts as well. UNC paths count with either slash style.
        /// </summary>
        private static bool IsAbsoluteLocalPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            // Диск типа "C:" или "Z:"
            if (path.Length >= 2 && char.IsLetter(path[0]) && path[1] == ':')
                return true;

            // UNC-пути \\server\share
            return path.StartsWith("\\\\", StringComparison.Ordinal)
                   || path.StartsWith("//", StringComparison.Ordinal);
        }
    }
}
