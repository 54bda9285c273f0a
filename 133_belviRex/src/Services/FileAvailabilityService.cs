/*
 * Reports whether a file exists. Each path, compared case-insensitively, is probed once with
 * File.Exists on a long-running background task, and that task is cached. Exists waits up to three
 * seconds for an unfinished probe. On timeout it marks the path in NotAnswered, and later calls
 * return false at once while the probe is still pending. Reset clears both caches so paths are
 * probed again.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace belviRex.Services
{
    /// <summary>
    /// Cached file-system probe.
    /// </summary>
    internal static class FileAvailabilityService
    {
        /// <summary>
        /// Milliseconds.
        /// </summary>
        private const int WaitTimeout = 3000;

        private static readonly ConcurrentDictionary<string, Task<bool>> Checks =
            new ConcurrentDictionary<string, Task<bool>>(StringComparer.OrdinalIgnoreCase);

        private static readonly ConcurrentDictionary<string, bool> NotAnswered =
            new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public static bool Exists(string fullFileName)
        {
            if (string.IsNullOrEmpty(fullFileName))
                return false;

            var task = Checks.GetOrAdd(fullFileName, StartCheck);
            // A finished probe answers without blocking, even if the path was once marked as
            // unanswered.
            if (task.Status == TaskStatus.RanToCompletion)
                return task.Result;

            // A path that has timed out before is not waited on again; it reads as missing until
            // its probe completes.
            if (NotAnswered.ContainsKey(fullFileName))
                return false;

            if (task.Wait(WaitTimeout))
                return task.Result;

            NotAnswered[fullFileName] = true;
            return false;
        }

        public static void Reset()
        {
            Checks.Clear();
            NotAnswered.Clear();
        }

        private static Task<bool> StartCheck(string fullFileName) =>
            Task.Factory.StartNew(
                () => Check(fullFileName),
                CancellationToken.None,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default);

        /// <summary>
        /// Access errors count as "does not exist", so the task never faults.
        /// </summary>
        private static bool Check(string fullFileName)
        {
            try
            {
                return File.Exists(fullFileName);
            }
            catch
            {
                return false;
            }
        }
    }
}
