namespace fenlaLor.Services.ExcelToView
{
    using System;
    using System.IO;
    using Enums;
    using Model.ExcelToView;

    /// <summary>
    /// Следит за файлом Excel таблицы: изменённый файл помечает таблицу как требующую обновления, удалённый или
    /// переименованный - как потерявшую исходный файл
    /// </summary>
    public class FileWatchService : IDisposable
    {
        private readonly ExcelTable _excelTable;
        private FileSystemWatcher _watcher;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileWatchService"/> class.
        /// </summary>
        /// <param name="excelTable">Таблица Excel</param>
        public FileWatchService(ExcelTable excelTable)
        {
            _excelTable = excelTable;
        }

        /// <summary>
        /// Начать слежение за файлом таблицы (если файл есть)
        /// </summary>
        public void StartWatching()
        {
            var fileName = _excelTable.FileName;
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return;

            _watcher = new FileSystemWatcher(Path.GetDirectoryName(Path.GetFullPath(fileName)), Path.GetFileName(fileName))
            {
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size
            };
            _watcher.Changed += (_, _) => OnChanged();
            _watcher.Created += (_, _) => OnChanged();
            _watcher.Deleted += (_, _) => _excelTable.TableStatus = TableStatus.SourceFileMissing;
            _watcher.Renamed += (_, e) =>
            {
                if (string.Equals(e.OldFullPath, Path.GetFullPath(fileName), StringComparison.OrdinalIgnoreCase))
                    _excelTable.TableStatus = TableStatus.SourceFileMissing;
                else
                    OnChanged();
            };
            _watcher.EnableRaisingEvents = true;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            if (_watcher == null)
                return;
            _watcher.EnableRaisingEvents = false;
            _watcher.Dispose();
            _watcher = null;
        }

        // Отсутствующий лист остаётся отсутствующим: его не исправит новая версия файла
        private void OnChanged()
        {
            if (_excelTable.TableStatus != TableStatus.SourceSheetMissing)
                _excelTable.TableStatus = TableStatus.NeedUpdate;
        }
    }
}
