/*
 * Converts file paths between this machine's absolute form and a portable form that starts with a
 * Windows variable token such as %USERPROFILE% or %OneDrive%, and back again. Both directions
 * share one table of roots built from this machine's folders. ToPortable walks that table longest
 * path first and replaces the matched prefix with its token. ToAbsolute walks it longest token
 * first, collects every plausible expansion as a candidate, and picks the first one that exists.
 * Every input passes through Normalize first, so matching works on backslash-separated paths
 * without trailing separators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace belviRex.Services
{
    /// <summary>
    /// Приводит пути к абсолютным значениям с переменными Windows,
    /// доступными на других компьютерах
    /// </summary>
    public static class PortablePathService
    {
        /// <summary>
        /// Pairs a variable token with the normalized folder it stands for on this machine; one
        /// token can appear in several entries, since every existing OneDrive folder gets
        /// %OneDrive%.
        /// </summary>
        private sealed class PortableRoot
        {
            public PortableRoot(string token, string path)
            {
                Token = token;
                Path = path;
            }

            public string Token { get; }

            public string Path { get; }
        }

        // Известная папка "Загрузки" может быть перенесена через свойства папки,
        // поэтому её путь запрашивается у системы
        private static readonly Guid FolderIdDownloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        // Абсолютный путь внутри профиля другого пользователя
        private static readonly Regex ForeignProfileRegex = new Regex(
            @"^[A-Za-z]:\\Users\\[^\\]+\\(?<rest>.+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // Папка OneDrive в профиле может называться по-разному (например, с суффиксом организации)
        private static readonly Regex OneDriveSegmentRegex = new Regex(
            @"^OneDrive[^\\]*\\(?<inner>.+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // Пути для разворачивания: сортируются от более длинного к короткому,
        // чтобы длиннейшее совпадение переменной побеждало
        private static readonly Lazy<IReadOnlyList<PortableRoot>> RootsByPath = new Lazy<IReadOnlyList<PortableRoot>>(
            () => BuildRoots().OrderByDescending(r => r.Path.Length).ToList());

        // Пути для сворачивания: от более специфичной переменной к менее
        private static readonly Lazy<IReadOnlyList<PortableRoot>> RootsByToken = new Lazy<IReadOnlyList<PortableRoot>>(
            () => BuildRoots().OrderByDescending(r => r.Token.Length).ToList());

        /// <summary>
        /// Переводит путь в переносимый формат:
        /// %OneDrive%\фотографии, а не C:\Users\User_2\OneDrive\фотографии
        /// </summary>
        public static string ToPortable(string path)
        {
            // Null, empty and whitespace-only input is returned exactly as given, without
            // trimming.
            if (string.IsNullOrWhiteSpace(path))
                return path;

            // A path that already holds a % is treated as portable and only normalized, so it is
            // neither mapped to UNC nor matched against roots.
            if (path.IndexOf('%') >= 0)
                return Normalize(path);

            // A mapped network drive letter is replaced by its UNC share before matching, so the
            // result does not depend on the local drive letter; local paths pass through
            // unchanged.
            var normalized = ToUncPath(Normalize(path));
            // Roots come longest path first, so "C:\Users\A\AppData\Roaming\x" matches the APPDATA
            // root and gives %APPDATA%\x, not %USERPROFILE%\AppData\Roaming\x from the shorter
            // profile root.
            foreach (var root in RootsByPath.Value)
            {
                // rest keeps its leading backslash, so the token and rest join without an added
                // separator.
                if (TryTrimRoot(normalized, root.Path, out var rest))
                    return root.Token + rest;
            }

            // When no root matches, the normalized and possibly UNC path is returned without a
            // token.
            return normalized;
        }

        /// <summary>
        /// Разворачивает полученный из иной среды путь в рабочий путь этой машины по переменным Windows
        /// </summary>
        public static string ToAbsolute(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return path;

            var candidates = GetCandidates(Normalize(path));
            // Zero candidates return the original input, for example a token whose variable does
            // not expand; a single candidate is used without checking the disk.
            if (candidates.Count <= 1)
                return candidates.FirstOrDefault() ?? path;

            // Кандидатов может быть несколько (OneDrive - OneDrive - Личная и т.п.).
            // Выбирается первый, проверенный фактической доступностью.
            return candidates.FirstOrDefault(FileAvailabilityService.Exists) ?? candidates[0];
        }

        /// <summary>
        /// Builds an ordered list of absolute paths the input may refer to on this machine,
        /// deduplicated ignoring case; order matters because ToAbsolute prefers earlier entries and
        /// falls back to the first.
        /// </summary>
        private static List<string> GetCandidates(string path)
        {
            var result = new List<string>();

            if (path.IndexOf('%') >= 0)
            {
                // Tokens are tried longest first and each matching root adds a candidate. A
                // %OneDrive% path therefore yields one candidate per existing OneDrive folder, in
                // BuildRoots order. %USERPROFILE%\Documents\x goes through the Documents root,
                // wherever that folder lives, before %USERPROFILE% yields profile\Documents\x.
                foreach (var root in RootsByToken.Value)
                {
                    if (TryTrimRoot(path, root.Token, out var rest))
                        AddCandidate(result, root.Path + rest);
                }

                // Plain environment expansion comes last; it covers tokens missing from the table
                // and a path that is exactly a token, which TryTrimRoot rejects because nothing
                // follows it. AddCandidate drops any result still holding %.
                AddCandidate(result, ExpandVariables(path));
                return result;
            }

            // The input itself is the first candidate, so it wins whenever it exists on this
            // machine.
            AddCandidate(result, path);

            // Абсолютный путь из чужого профиля (C:\Users\User_11\…)
            var foreignMatch = ForeignProfileRegex.Match(path);
            // For "C:\Users\User_11\OneDrive - Org\Docs\a.txt", rest is "OneDrive -
            // Org\Docs\a.txt", and the recursion re-anchors it on this user's profile through the
            // token table.
            if (foreignMatch.Success)
            {
                var rest = foreignMatch.Groups["rest"].Value;
                // The recursive call has a % in its path and takes the token branch, so the
                // recursion is one level deep.
                foreach (var candidate in GetCandidates("%USERPROFILE%\\" + rest))
                {
                    AddCandidate(result, candidate);
                }

                // When the first folder under the foreign profile has a OneDrive-style name, the
                // part inside it ("Docs\a.txt" above) is also tried directly under %USERPROFILE%,
                // after the fuller candidates.
                var oneDriveMatch = OneDriveSegmentRegex.Match(rest);
                if (oneDriveMatch.Success)
                {
                    var inner = oneDriveMatch.Groups["inner"].Value;
                    foreach (var candidate in GetCandidates("%USERPROFILE%\\" + inner))
                    {
                        AddCandidate(result, candidate);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Skips null or empty values and any value still containing %, which filters out
        /// unexpanded variables; duplicates are compared ignoring case, so the first spelling is
        /// kept.
        /// </summary>
        private static void AddCandidate(List<string> candidates, string candidate)
        {
            if (string.IsNullOrEmpty(candidate) || candidate.IndexOf('%') >= 0)
                return;

            if (!candidates.Any(c => string.Equals(c, candidate, StringComparison.OrdinalIgnoreCase)))
                candidates.Add(candidate);
        }

        /// <summary>
        /// Returns null instead of throwing, and AddCandidate discards that null.
        /// </summary>
        private static string ExpandVariables(string path)
        {
            try
            {
                return Environment.ExpandEnvironmentVariables(path);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Collects roots in a fixed order, and when two sources give the same folder only the
        /// first Add keeps it, so order decides which token a shared path gets. Each Lazy calls
        /// this separately, once per process, so later folder changes are not picked up.
        /// </summary>
        private static List<PortableRoot> BuildRoots()
        {
            var roots = new List<PortableRoot>();

            void Add(string token, string folder)
            {
                folder = Normalize(folder);
                // Null from a failed lookup is skipped, and so is anything under four characters
                // after normalization, such as the drive root "C:\", so a whole drive never
                // becomes a token root.
                if (string.IsNullOrEmpty(folder) || folder.Length < 4)
                    return;

                if (roots.Any(r => string.Equals(r.Path, folder, StringComparison.OrdinalIgnoreCase)))
                    return;

                roots.Add(new PortableRoot(token, folder));
            }

            // Profile subfolders are asked from the system rather than built from the profile
            // path, so a folder moved elsewhere still maps to its %USERPROFILE%\... token.
            Add("%USERPROFILE%\\Desktop", GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            Add("%USERPROFILE%\\Documents", GetFolderPath(Environment.SpecialFolder.Personal));
            Add("%USERPROFILE%\\Downloads", GetKnownFolderPath(FolderIdDownloads));
            Add("%USERPROFILE%\\Pictures", GetFolderPath(Environment.SpecialFolder.MyPictures));

            // Системные папки, доступные через переменные Windows
            Add("%APPDATA%", GetFolderPath(Environment.SpecialFolder.ApplicationData));
            Add("%LOCALAPPDATA%", GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            Add("%ProgramData%", GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            // An unset PUBLIC variable gives null, which Add skips.
            Add("%PUBLIC%", Environment.GetEnvironmentVariable("PUBLIC"));

            // Every existing OneDrive folder is added under the same token; one whose path equals
            // an earlier root is skipped.
            foreach (var oneDriveRoot in GetOneDriveRoots())
            {
                Add("%OneDrive%", oneDriveRoot);
            }

            // Корень профиля - фолбэк для путей без совпадения с папками выше
            Add("%USERPROFILE%", GetFolderPath(Environment.SpecialFolder.UserProfile));

            return roots;
        }

        /// <summary>
        /// Failures return null, which Add skips.
        /// </summary>
        private static string GetFolderPath(Environment.SpecialFolder folder)
        {
            try
            {
                return Environment.GetFolderPath(folder);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// OneDrive folder candidates come from three environment variables in a fixed order plus
        /// profile\OneDrive; unset variables and folders missing on disk are filtered out.
        /// </summary>
        private static IEnumerable<string> GetOneDriveRoots()
        {
            var roots = new List<string>();

            foreach (var variable in new[] { "OneDriveCommercial", "OneDriveConsumer", "OneDrive" })
            {
                roots.Add(Environment.GetEnvironmentVariable(variable));
            }

            var profile = GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (!string.IsNullOrEmpty(profile))
                roots.Add(profile + "\\OneDrive");

            // The Where filter is deferred and runs when BuildRoots enumerates the result.
            return roots.Where(r => !string.IsNullOrEmpty(r) && System.IO.Directory.Exists(r));
        }

        /// <summary>
        /// Путь на подключённом сетевом диске (например "H:") заменяется на UNC-путь его подключения,
        /// так как на другом компьютере буква диска может отличаться
        /// </summary>
        private static string ToUncPath(string path)
        {
            // Only paths of the form "X:\..." are considered; UNC and relative paths come back
            // unchanged.
            if (path.Length < 3 || path[1] != ':' || path[2] != '\\')
                return path;

            // The two-character "H:" form is what both DriveInfo and WNetGetConnection take.
            var drive = path.Substring(0, 2);
            try
            {
                // Any failure to query the drive keeps the original path.
                if (new System.IO.DriveInfo(drive).DriveType != System.IO.DriveType.Network)
                    return path;
            }
            catch
            {
                return path;
            }

            // Starts with 260 characters. On ErrorMoreData the API has written the needed size
            // into length, and the call is retried once with a buffer of that size.
            var sb = new StringBuilder(260);
            var length = sb.Capacity;
            var result = WNetGetConnection(drive, sb, ref length);
            if (result == ErrorMoreData)
            {
                sb = new StringBuilder(length);
                result = WNetGetConnection(drive, sb, ref length);
            }

            // Any other error keeps the drive-letter path.
            if (result != NoError)
                return path;

            // "H:\Projects\a.rvt" with H: connected to "\\server\share\" becomes
            // "\\server\share\Projects\a.rvt"; trimming the share's trailing backslash avoids a
            // doubled separator, since the remainder starts with one.
            var unc = sb.ToString().TrimEnd('\\');
            return string.IsNullOrEmpty(unc) ? path : unc + path.Substring(2);
        }

        [DllImport("mpr.dll", EntryPoint = "WNetGetConnectionW", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(
            string localName, StringBuilder remoteName, ref int length);

        /// <summary>
        /// Win32 result codes compared against WNetGetConnection's return value.
        /// </summary>
        private const int NoError = 0;
        private const int ErrorMoreData = 234;

        [DllImport("shell32.dll", EntryPoint = "SHGetKnownFolderPath", CharSet = CharSet.Unicode)]
        private static extern int SHGetKnownFolderPath(
            ref Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        /// <summary>
        /// Returns the folder path for a known-folder id, or null when the shell call fails or
        /// throws.
        /// </summary>
        private static string GetKnownFolderPath(Guid folderId)
        {
            IntPtr pathPointer = IntPtr.Zero;
            try
            {
                return SHGetKnownFolderPath(ref folderId, 0, IntPtr.Zero, out pathPointer) == 0
                    ? Marshal.PtrToStringUni(pathPointer)
                    : null;
            }
            catch
            {
                return null;
            }
            finally
            {
                // The shell allocates the returned string, so it is freed with the COM task
                // allocator after copying, including when an exception occurred after the pointer
                // was set.
                if (pathPointer != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(pathPointer);
            }
        }

        /// <summary>
        /// True only when path starts with root, ignoring case, at a folder boundary and has more
        /// after it; rest then begins with the separator, and a path equal to the root returns
        /// false.
        /// </summary>
        private static bool TryTrimRoot(string path, string root, out string rest)
        {
            rest = null;
            // The length check also keeps path[root.Length] in range for the boundary test below.
            if (string.IsNullOrEmpty(root) || path.Length <= root.Length)
                return false;

            // Корень должен совпадать до границы папки, иначе например "C:\Users\User_11\Doc"
            // ошибочно отсекается корнем "C:\Users\User_11\Do"
            if (path[root.Length] != '\\')
                return false;

            if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                return false;

            rest = path.Substring(root.Length);
            return true;
        }

        // Единый стиль для сравнений и хранения: разделители \ и без завершающего \.
        // Корень диска (C:\) сохраняет свой завершающий разделитель
        private static string Normalize(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            // Trims whitespace, turns / into \ and strips trailing separators while longer than
            // three characters: "C:/Data//" becomes "C:\Data", "C:/" stays "C:\", and inner
            // doubled separators are left alone.
            var result = path.Trim().Replace('/', '\\');
            while (result.Length > 3 && result[result.Length - 1] == '\\')
            {
                result = result.Substring(0, result.Length - 1);
            }

            return result;
        }
    }
}
