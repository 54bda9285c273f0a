namespace mpConfig.Helpers
{
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;

    /// <summary>
    /// Распаковка файлов установки (mpif - zip-архив, пути в котором идут от папки ModPlus)
    /// </summary>
    public static class ZipArchiveExtensions
    {
        /// <summary>
        /// Распаковать архив с сохранением папок
        /// </summary>
        /// <param name="archive">Архив</param>
        /// <param name="directory">Папка назначения</param>
        /// <param name="overwrite">Заменять имеющиеся файлы</param>
        /// <param name="concreteFileNames">Имена файлов, которые распаковываются; null - все</param>
        public static void ExtractToDirectory(this ZipArchive archive, string directory, bool overwrite, List<string> concreteFileNames)
        {
            foreach (var entry in GetFileEntries(archive, concreteFileNames))
                Extract(entry, directory, entry.FullName, overwrite);
        }

        /// <summary>
        /// Распаковать файлы архива прямо в папку, без папок архива
        /// </summary>
        /// <param name="archive">Архив</param>
        /// <param name="directory">Папка назначения</param>
        /// <param name="overwrite">Заменять имеющиеся файлы</param>
        /// <param name="concreteFileNames">Имена файлов, которые распаковываются; null - все</param>
        public static void ExtractToDirectoryOnlyFiles(this ZipArchive archive, string directory, bool overwrite, List<string> concreteFileNames)
        {
            foreach (var entry in GetFileEntries(archive, concreteFileNames))
                Extract(entry, directory, entry.Name, overwrite);
        }

        private static IEnumerable<ZipArchiveEntry> GetFileEntries(ZipArchive archive, List<string> concreteFileNames) =>
            archive.Entries.Where(e => !string.IsNullOrEmpty(e.Name) && (concreteFileNames == null || concreteFileNames.Contains(e.Name)));

        private static void Extract(ZipArchiveEntry entry, string directory, string relativePath, bool overwrite)
        {
            var root = Path.GetFullPath(directory);
            var target = Path.GetFullPath(Path.Combine(root, relativePath));

            // an entry must not leave the destination folder
            if (!target.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                throw new IOException($"Entry {entry.FullName} is outside of {root}");
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            entry.ExtractToFile(target, overwrite);
        }
    }
}
