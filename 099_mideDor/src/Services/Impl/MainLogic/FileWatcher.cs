/*
 * Watches a folder for PDF files and turns the watcher's events into a task. FileWatcher creates a
 * FileSystemSafeWatcher limited to *.pdf, enables its events at once and exposes it through
 * Instance. FileWatcherUtil.TaskFromEvents then subscribes to that watcher's Created, Changed and
 * Renamed events. The task completes with the first event that passes the caller's check, or fails
 * with TimeoutException when the timer fires first. Either outcome detaches all three handlers.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using mideDor.Services.Impl.Common.FileWatcher;

namespace mideDor.Services.Impl.MainLogic
{
    public class FileWatcher : IDisposable
    {
        private const string Filter = "*.pdf";
        
        internal FileSystemSafeWatcher Instance { get; }
        
        /// <inheritdoc />
        public FileWatcher(string targetPath)
        {
            Instance = new FileSystemSafeWatcher
            {
                Path = targetPath,
                Filter = Filter,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime
            };
            Instance.EnableRaisingEvents = true;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            if (Instance is null)
                return;
            Instance.EnableRaisingEvents = false;
            Instance?.Dispose();
        }
    }
    public static class FileWatcherUtil
    {
        public static Task<FileSystemEventArgs> TaskFromEvents(FileSystemSafeWatcher watcher, Func<FileSystemEventArgs, bool> check, TimeSpan timeout)
        {
            var tcs = new TaskCompletionSource<FileSystemEventArgs>();

            // Declared as null first so that each lambda can refer to both handlers when it
            // unsubscribes.
            FileSystemEventHandler fsHandler = null;
            RenamedEventHandler renamedHandler = null;
            // AutoReset false makes the timeout fire once; System.Timers.Timer rejects a zero or
            // negative interval, so the timeout must be positive.
            var timer = new System.Timers.Timer(timeout.TotalMilliseconds) { AutoReset = false };

            // Таймаут
            timer.Elapsed += (s, e) =>
            {
                watcher.Created -= fsHandler;
                watcher.Changed -= fsHandler;
                watcher.Renamed -= renamedHandler;
                // TrySetException and TrySetResult let the timer and a handler race: whichever
                // runs first sets the task, and the other call is ignored.
                tcs.TrySetException(new TimeoutException("Превышено время ожидания события"));
                timer.Dispose();
            };
            timer.Start();

            // Обработчик Created/Changed
            fsHandler = (sender, e) =>
            {
                
                // Events that fail the check leave every handler and the timer in place, so the
                // wait continues.
                if (!check(e))
                    return;

                watcher.Created -= fsHandler;
                watcher.Changed -= fsHandler;
                watcher.Renamed -= renamedHandler;
                timer.Stop();
                timer.Dispose();
                tcs.TrySetResult(e);
            };

            // Обработчик Renamed
            renamedHandler = (sender, e) =>
            {
                // RenamedEventArgs derives from FileSystemEventArgs, so the same check applies,
                // and the task still receives the renamed arguments, including the old name.
                FileSystemEventArgs ee = e;
                if (!check(ee))
                    return;

                watcher.Created -= fsHandler;
                watcher.Changed -= fsHandler;
                watcher.Renamed -= renamedHandler;
                timer.Stop();
                timer.Dispose();
                tcs.TrySetResult(e);
            };

            watcher.Created += fsHandler;
            watcher.Changed += fsHandler;
            watcher.Renamed += renamedHandler;

            return tcs.Task;
        }
    }
}
