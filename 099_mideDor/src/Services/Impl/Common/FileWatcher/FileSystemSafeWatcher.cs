using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace mideDor.Services.Impl.Common.FileWatcher
{
    /// <summary>
    /// Наблюдатель файловой системы, который откладывает события на интервал и не передает дубликаты
    /// (например, Changed сразу после Created того же файла), так что один записанный файл дает одно событие
    /// </summary>
    public class FileSystemSafeWatcher : IDisposable
    {
        private readonly FileSystemWatcher _watcher = new FileSystemWatcher();
        private readonly List<DelayedEvent> _events = new List<DelayedEvent>();
        private readonly Timer _timer;

        /// <inheritdoc />
        public FileSystemSafeWatcher()
        {
            _timer = new Timer(_ => RaiseDelayedEvents(), null, Timeout.Infinite, Timeout.Infinite);
            _watcher.Created += (_, e) => Delay(e);
            _watcher.Changed += (_, e) => Delay(e);
            _watcher.Renamed += (_, e) => Delay(e);
        }

        /// <summary>Событие создания файла</summary>
        public event FileSystemEventHandler Created;

        /// <summary>Событие изменения файла</summary>
        public event FileSystemEventHandler Changed;

        /// <summary>Событие переименования файла</summary>
        public event RenamedEventHandler Renamed;

        /// <summary>Интервал, на который откладываются события, мс</summary>
        public int ConsolidationInterval { get; set; } = 500;

        /// <summary>Путь к папке</summary>
        public string Path
        {
            get => _watcher.Path;
            set => _watcher.Path = value;
        }

        /// <summary>Фильтр имен файлов</summary>
        public string Filter
        {
            get => _watcher.Filter;
            set => _watcher.Filter = value;
        }

        /// <summary>Отслеживаемые изменения</summary>
        public NotifyFilters NotifyFilter
        {
            get => _watcher.NotifyFilter;
            set => _watcher.NotifyFilter = value;
        }

        /// <summary>Включено ли наблюдение</summary>
        public bool EnableRaisingEvents
        {
            get => _watcher.EnableRaisingEvents;
            set
            {
                _watcher.EnableRaisingEvents = value;
                _timer.Change(value ? ConsolidationInterval : Timeout.Infinite, value ? ConsolidationInterval : Timeout.Infinite);
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            _timer.Dispose();
            _watcher.Dispose();
        }

        private void Delay(FileSystemEventArgs e)
        {
            lock (_events)
                _events.Add(new DelayedEvent(e));
        }

        /// <summary>
        /// Событие передается, когда оно пролежало один интервал и среди уже переданных в этот раз нет его дубликата
        /// </summary>
        private void RaiseDelayedEvents()
        {
            var toRaise = new List<DelayedEvent>();
            lock (_events)
            {
                foreach (var delayedEvent in _events.ToArray())
                {
                    if (!delayedEvent.Delayed)
                    {
                        delayedEvent.Delayed = true;
                        continue;
                    }

                    _events.Remove(delayedEvent);
                    if (!toRaise.Exists(raised => raised.IsDuplicate(delayedEvent)))
                        toRaise.Add(delayedEvent);
                }
            }

            foreach (var delayedEvent in toRaise)
            {
                switch (delayedEvent.Args)
                {
                    case RenamedEventArgs renamed:
                        Renamed?.Invoke(this, renamed);
                        break;
                    case { ChangeType: WatcherChangeTypes.Created }:
                        Created?.Invoke(this, delayedEvent.Args);
                        break;
                    default:
                        Changed?.Invoke(this, delayedEvent.Args);
                        break;
                }
            }
        }
    }
}
