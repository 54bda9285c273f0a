namespace dalnoRex.Helpers;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// File utilities
/// </summary>
public static class FileUtils
{
    /// <summary>
    /// Gets the regex for file backups search
    /// </summary>
    /// <param name="file">Path to file</param>
    public static Regex GetFileNameMatchBackupRegex(string file)
    {
        // Passes the extension out to a discard, so callers that only need the pattern get the
        // same regex as the two-argument overload.
        return GetFileNameMatchBackupRegex(file, out _);
    }

    /// <summary>
    /// Gets the regex for file backups search
    /// </summary>
    /// <param name="file">Path to file</param>
    /// <param name="extension">File extension</param>
    public static Regex GetFileNameMatchBackupRegex(string file, out string extension)
    {
        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(file);
        extension = Path.GetExtension(file);
        // The name and extension are not escaped, so a dot in either matches any character. The
        // unescaped dot before the four digits matches any separator, so "Model.0003.rvt" and
        // "Model_0003.rvt" both match "Model.rvt". With no anchors, a longer name that contains
        // this one also matches.
        return new Regex(fileNameWithoutExtension + ".\\d{4}" + extension);
    }

    /// <summary>
    /// Check if this file is a backup of another file that matches the regex
    /// </summary>
    /// <param name="file">Path to file</param>
    /// <param name="fileNameMatchBackupRegex">Regular expression for file name match backup pattern</param>
    public static bool IsBackupOfFile(string file, Regex fileNameMatchBackupRegex)
    {
        // Only the file name is tested, so the folder part of the path cannot produce a match.
        return fileNameMatchBackupRegex.IsMatch(Path.GetFileName(file));
    }

    /// <summary>
    /// To remove the backups of the project file automatically saved by Revit,
    /// that do not match the transferred project files
    /// </summary>
    /// <param name="file">Path to file</param>
    /// <param name="exceptBackupFiles">The list of backup files to be exception</param>
    public static void RemoveBackups(string file, List<string>? exceptBackupFiles)
    {
        // A missing source file leaves its backups untouched, even if they still exist in the
        // folder.
        if (!File.Exists(file))
            return;
        var folder = Path.GetDirectoryName(file);
        if (string.IsNullOrEmpty(folder))
            return;
        var backupMatch = GetFileNameMatchBackupRegex(file, out var extension);
        // Only the top folder is searched, and only files with the same extension are listed. The
        // regex then narrows these to numbered copies, so the project file itself is never a
        // candidate.
        foreach (var currentFile in Directory
                     .GetFiles(folder, "*" + extension, SearchOption.TopDirectoryOnly)
                     .ToList())
        {
            if (IsBackupOfFile(currentFile, backupMatch))
            {
                // Exclusions are compared as exact, case-sensitive full paths, so they must be
                // given in the form that Directory.GetFiles returns.
                if (exceptBackupFiles != null && exceptBackupFiles.Contains(currentFile))
                {
                    continue;
                }

                // A locked or read-only backup is skipped silently and the rest are still removed.
                try
                {
                    File.Delete(currentFile);
                }
                catch (Exception)
                {
                    // ignore
                }
            }
        }
    }
}
