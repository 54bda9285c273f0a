/*
 * Performs mask-based find and replace on link paths. MaskRegexCompiler turns the find mask into a
 * regex plus a list naming the wildcard (*, ? or #) behind each capture group. The captured texts
 * are then substituted, in order, for the same wildcards in the replace mask. For Revit Server
 * paths only the part after the prefix is rewritten, with slashes turned into '/'. Local paths
 * keep their separators and are split with System.IO. In path-only mode only the directory is
 * rewritten and the file name is re-attached. If the mask does not match, or the replace mask
 * needs more ? or # values than were captured, the path is returned unchanged.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using obmeRio.Helpers;
using System;
using System.Text;
using System.IO;

namespace obmeRio.Strategies
{
    public class MaskPathReplacementStrategy : IPathReplacementStrategy
    {
        public string GetPreviewPath(string originalPath, string findValue, string replaceValue, bool pathOnly)
        {
            // Nulls become empty strings; an empty find mask then leaves the path as it is in
            // ApplyMask.
            originalPath = originalPath ?? string.Empty;
            findValue = findValue ?? string.Empty;
            replaceValue = replaceValue ?? string.Empty;

            if (RevitServerPathHelper.IsServerPath(originalPath))
            {
                return RevitServerPathHelper.RewriteServerPath(originalPath,
                    pathWithoutPrefix => ApplyMaskToLocalPath(pathWithoutPrefix, findValue, replaceValue, pathOnly));
            }

            // локальный путь
            if (pathOnly)
            {
                string dir = Path.GetDirectoryName(originalPath) ?? string.Empty;
                string file = Path.GetFileName(originalPath);
                string newDir = ApplyMask(dir, findValue, replaceValue);
                // When the mask changes nothing, the original string is returned instead of being
                // rebuilt by Path.Combine.
                return newDir == dir ? originalPath : Path.Combine(newDir, file);
            }
            else
            {
                return ApplyMask(originalPath, findValue, replaceValue);
            }
        }

        public bool IsMatch(string originalPath, string findValue)
        {
            // Unlike GetPreviewPath, a blank path or blank mask is simply a non-match. The whole
            // path, file name included, is tested, even where path-only mode would rewrite only
            // the directory.
            if (string.IsNullOrWhiteSpace(originalPath) || string.IsNullOrWhiteSpace(findValue))
                return false;

            if (RevitServerPathHelper.IsServerPath(originalPath))
            {
                var pathWithoutPrefix = RevitServerPathHelper.ExtractPathWithoutPrefix(originalPath);
                // A server path with nothing after its prefix never matches.
                if (string.IsNullOrEmpty(pathWithoutPrefix))
                    return false;

                var (regexPattern, _) = MaskRegexCompiler.Compile(findValue);
                return Regex.Match(pathWithoutPrefix, regexPattern).Success;
            }
            else
            {
                var (regexPattern, _) = MaskRegexCompiler.Compile(findValue);
                var match = Regex.Match(originalPath, regexPattern);
                return match.Success;
            }
        }

        /// <summary>
        /// Both the path and the find mask use '/' so a mask typed with backslashes still matches.
        /// The replace mask is left as given, because backslashes in it are escape characters for
        /// ProcessReplacement.
        /// </summary>
        private static string ApplyMaskToLocalPath(string localPath, string findMask, string replaceMask, bool pathOnly)
        {
            // Нормализуем слеши (всегда используем /)
            localPath = localPath.Replace('\\', '/');
            findMask = findMask.Replace('\\', '/');

            if (pathOnly)
            {
                string dir = GetDirectoryName(localPath);
                string file = GetFileName(localPath);
                string newDir = ApplyMask(dir, findMask, replaceMask);
                if (newDir == dir)
                    return localPath;
                // If the new directory is empty, the file name is returned alone without a leading
                // slash.
                return EnsureDirectoryEndsWithSlash(newDir) + file;
            }
            else
            {
                return ApplyMask(localPath, findMask, replaceMask);
            }
        }

        private static string GetDirectoryName(string path)
        {
            int lastSlash = path.LastIndexOf('/');
            // "a/b/c.rvt" gives "a/b". With no slash the directory is empty and GetFileName
            // returns the whole path.
            return lastSlash >= 0 ? path.Substring(0, lastSlash) : string.Empty;
        }

        private static string GetFileName(string path)
        {
            int lastSlash = path.LastIndexOf('/');
            return lastSlash >= 0 ? path.Substring(lastSlash + 1) : path;
        }

        private static string EnsureDirectoryEndsWithSlash(string dir)
        {
            if (string.IsNullOrEmpty(dir))
                return string.Empty;
            return dir.EndsWith("/") ? dir : dir + "/";
        }

        private static string ApplyMask(string original, string findMask, string replaceMask, bool pathOnly = false)
        {
            original = original ?? string.Empty;
            findMask = findMask ?? string.Empty;
            replaceMask = replaceMask ?? string.Empty;

            if (string.IsNullOrWhiteSpace(findMask))
                return original;

            // specialGroupOrder has one entry per capture group, naming the wildcard that produced
            // it.
            var (regexPattern, specialGroupOrder) = MaskRegexCompiler.Compile(findMask);

            var match = Regex.Match(original, regexPattern);
            if (!match.Success)
                return original;

            var stars = new List<string>();
            var quests = new List<string>();
            var hashes = new List<string>();

            // Group 0 is the whole match, so group i pairs with entry i-1. The loop stops at the
            // shorter of the two lists. For example, groups ("plan", "A") with order ['*', '?']
            // give stars ["plan"] and quests ["A"].
            for (int i = 1; i < match.Groups.Count && i - 1 < specialGroupOrder.Count; i++)
            {
                string value = match.Groups[i].Value;
                char type = specialGroupOrder[i - 1];
                switch (type)
                {
                    case '*': stars.Add(value); break;
                    case '?': quests.Add(value); break;
                    case '#': hashes.Add(value); break;
                }
            }

            var (reqStars, reqQuests, reqHashes) = CountPlaceholders(replaceMask);

            // Too few captured ? or # values cancel the whole replacement: with one ? captured, a
            // replace mask "?-?" returns the original path. Extra * are not checked here.
            if (reqQuests > quests.Count || reqHashes > hashes.Count)
                return original;

            // noGroups is true when the find mask held no wildcards.
            return ProcessReplacement(replaceMask, original, stars, quests, hashes, specialGroupOrder.Count == 0);
        }

        /// <summary>
        /// Builds the result from the replace mask alone, so input text outside the captures is not
        /// carried over. For example, find "old" and replace "new" turn "x/old" into "new". A
        /// backslash before #, *, ? or \ emits that character literally. A backslash before any
        /// other character is kept, and that character is then processed normally.
        /// </summary>
        private static string ProcessReplacement(string replaceMask, string matchedText,
            List<string> stars, List<string> quests, List<string> hashes, bool noGroups)
        {
            var result = new StringBuilder(replaceMask.Length);
            int starIdx = 0, questIdx = 0, hashIdx = 0;
            int i = 0;

            while (i < replaceMask.Length)
            {
                char c = replaceMask[i];
                if (c == '\\' && i + 1 < replaceMask.Length)
                {
                    char next = replaceMask[i + 1];
                    if (next == '#' || next == '*' || next == '?' || next == '\\')
                    {
                        result.Append(next);
                        i++;
                    }
                    else
                    {
                        result.Append('\\');
                    }
                }
                else if (c == '*')
                {
                    // With no star captures, or no groups at all, * inserts the whole input: find
                    // "old" and replace "new_*" turn "x/old" into "new_x/old". Otherwise * takes
                    // the next star capture, and it inserts nothing once they run out.
                    string val = (stars.Count == 0 || noGroups) ? matchedText : (starIdx < stars.Count ? stars[starIdx++] : string.Empty);
                    result.Append(val);
                }
                else if (c == '?')
                {
                    string val = questIdx < quests.Count ? quests[questIdx++] : string.Empty;
                    result.Append(val);
                }
                else if (c == '#')
                {
                    string val = hashIdx < hashes.Count ? hashes[hashIdx++] : string.Empty;
                    result.Append(val);
                }
                else
                {
                    result.Append(c);
                }
                i++;
            }

            return result.ToString();
        }

        /// <summary>
        /// Uses the same escape rules as ProcessReplacement, so escaped wildcards are not counted.
        /// A lone trailing backslash is counted as nothing.
        /// </summary>
        private static (int stars, int quests, int hashes) CountPlaceholders(string replaceMask)
        {
            int stars = 0, quests = 0, hashes = 0;
            int i = 0;
            while (i < replaceMask.Length)
            {
                char c = replaceMask[i];
                if (c == '\\' && i + 1 < replaceMask.Length)
                {
                    i++; // пропускаем следующий символ (экранированный)
                }
                else if (c == '*') stars++;
                else if (c == '?') quests++;
                else if (c == '#') hashes++;
                i++;
            }
            return (stars, quests, hashes);
        }
    }
}
