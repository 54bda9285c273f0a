/*
 * Holds the folder, prefix and cleaned file name of one Excel output file, and joins them into
 * FullPath with a backslash and the .xlsx extension. The constructor stores the folder and prefix
 * before cleaning the name, because the cleaning step measures the combined path. TryGetFileInfo
 * turns FullPath, or a free variant of it, into a FileInfo and reports failure instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace mprExportToExcel.Model
{
    /// <summary>
    /// info about schedule export file
    /// </summary>
    [Serializable]
    internal class ScheduleFileInfo
    {
        /// <summary>
        /// Represents prefix-namepart <see cref="ScheduleFileInfo"/>
        /// </summary>
        /// <param name="path">Path to directory where the file is contained</param>
        /// <param name="fileName">File name</param>
        /// <param name="prefix">The prefix to the name</param>
        internal ScheduleFileInfo(string path, string fileName, string prefix)
        {
            DirectoryPath = path;
            Prefix = prefix;
            FileName = MakeValid(fileName);
        }

        internal string Prefix { get; set; }

        internal string FileName { get; set; }

        internal string DirectoryPath { get; set; }

        internal string FullPath => $"{DirectoryPath}\\{Prefix}{FileName}{Ext}";

        // for future use
        internal string Ext { get; set; } = ".xlsx";

        private static readonly Regex InvalidNameCharacters = new Regex(
            "[" + Regex.Escape(new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars())) + "]");
        // https://stackoverflow.com/questions/310943/how-to-check-if-a-filepath-is-valid-without-known-the-root

        /// <summary>
        /// Возвращает правильное имя для Excel-файла
        /// </summary>
        /// <param name="name">Полное имя файла Excel-спецификации</param>
        /// <returns>Название без недопустимых символов</returns>
        private string MakeValid(string name)
        {
            // The limit counts folder, backslash, prefix and name, but not Ext. Example: a folder
            // of 200 characters, prefix of 10 and name of 50 give 261. That is 11 over, and with 2
            // more removed the name keeps 37 characters, for a total of 248. If the folder and
            // prefix alone exceed the limit, the name becomes empty.
            if (((DirectoryPath + "\\" + Prefix + name)).Length > 250)
            {
                var pathLength = (DirectoryPath + "\\" + Prefix + name).Length;
                var nameLength = Math.Max(0, name.Length - (pathLength - 250) - 2);
                name = name.Substring(0, nameLength);
            }
             
            // Invalid characters are removed after the length cut, so the result can end up
            // shorter than the limit allows.
            return InvalidNameCharacters.Replace(name, string.Empty);
        }

        internal bool TryGetFileInfo(out FileInfo? fi, bool isUnique = false)
        {
            try
            {
                // Any exception, such as a missing folder while files are listed, yields false
                // with fi set to null.
                var fullPath = isUnique ? CreateFileWithUniqueName(FullPath) : FullPath;
                
                fi = new FileInfo(fullPath);
                return true;
            }
            catch (Exception)
            {
                fi = null;
                return false;
            }
        }

        /// <summary>
        /// Only computes a path; no file is written. The folder's files are listed once and
        /// compared ignoring case. i = 0 tries the path as given, then "name (1).xlsx", "name
        /// (2).xlsx" and so on, where name keeps the prefix. If every candidate exists, the last
        /// one tried is returned.
        /// </summary>
        private string CreateFileWithUniqueName(string fileName, int maxAttempts = 1024)
        {
            var directory = fileName.Substring(0, fileName.LastIndexOf("\\"));
            var nameWoutExt = Path.GetFileNameWithoutExtension(fileName);
            var ext = Path.GetExtension(fileName);
            var newName = string.Empty;
            var existingFiles = new HashSet<string>(Directory.GetFiles(directory), StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < maxAttempts; i++)
            {
                string tryToSaveAsFile = i == 0 ? fileName : $"{nameWoutExt} ({i}){ext}";
                
                newName = Path.Combine(directory, tryToSaveAsFile);
                if (!existingFiles.Contains(newName)) break;
            }
            
            return newName;
        }
    }
}
