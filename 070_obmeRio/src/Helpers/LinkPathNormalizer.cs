using System;
using System.IO;

namespace obmeRio.Helpers
{
    /// <summary>
    /// Нормализация пути для сравнения
    /// </summary>
    internal static class LinkPathNormalizer
    {
        public static string Normalize(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return string.Empty;

            string trimmed = path.Trim();
            if (RevitServerPathHelper.IsServerPath(trimmed))
                return trimmed.Replace('\\', '/');

            try
            {
                return Path.GetFullPath(trimmed);
            }
            catch (Exception)
            {
                // Если абсолютный путь построить нельзя, оставляем исходную строку.
                return trimmed;
            }
        }

        /// <summary>Сравнение</summary>
        public static bool AreEqual(string first, string second)
        {
            // Comparison ignores case, so " C:\A.rvt" and "c:\a.rvt" are equal after trimming and
            // expansion.
            return string.Equals(Normalize(first), Normalize(second), StringComparison.OrdinalIgnoreCase);
        }
    }
}
