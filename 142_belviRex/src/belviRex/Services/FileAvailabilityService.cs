/*
 * Answers file-existence questions without blocking callers for long. Each path gets one
 * background check, cached per path with case-insensitive keys. A caller waits up to three seconds
 * for it. After one wait times out, later calls for that path return false at once until the check
 * has finished or Reset clears both caches.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace belviRex.Services
{
    internal static class FileAvailabilityService
    {
        private const int WaitTimeout = 3000;
        private static readonly ConcurrentDictionary<string, Task<bool>> Checks = new ConcurrentDictionary<string, Task<bool>>(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentDictionary<string, bool> NotAnswered = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public static bool Exists(string fullFileName)
        {
            if (string.IsNullOrEmpty(fullFileName))
                return false;

            var task = Checks.GetOrAdd(fullFileName, StartCheck);

            // A finished check answers directly, even for a path that an earlier call marked as
            // timed out.
            if (task.Status == TaskStatus.RanToCompletion)
                return task.Result;

            if (NotAnswered.ContainsKey(fullFileName))
                return false;

            if (task.Wait(WaitTimeout))
                return task.Result;

            // The mark is never removed when the check later completes, so the status test above
            // is what lets the real answer through.
            NotAnswered[fullFileName] = true;

            return false;
        }

        public static void Reset()
        {
            Checks.Clear();
            NotAnswered.Clear();
        }

        private static Task<bool> StartCheck(string fullFileName) => Task.Factory.StartNew(
            () => Check(fullFileName), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);

        private static bool Check(string fullFileName)
        {
            try
            {
                return File.Exists(fullFileName);
            }
            catch
            {
                // Any exception during the check is reported as a missing file.
                return false;
            }
        }
    }
}
