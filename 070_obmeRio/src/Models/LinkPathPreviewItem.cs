using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using obmeRio.Enums;
using obmeRio.Helpers;
using ModPlusAPI.Mvvm;

namespace obmeRio.Models
{
    /// <inheritdoc/>
    public class LinkPathPreviewItem : ObservableObject
    {
        private string _previewPath;
        /// <summary>
        /// Starts as true so an item is not shown as missing before its first check finishes.
        /// </summary>
        private bool _fileExists = true;
        private bool _isChecking;
        private System.Threading.CancellationTokenSource _checkCts;

        /// <summary>
        /// Создание нового экземпляра класса <see cref="LinkPathPreviewItem"/>
        /// </summary>
        /// <param name="link"><see cref="LinkItem"/></param>
        public LinkPathPreviewItem(LinkItem link)
        {
            Link = link;
            // A null link gives an empty path, and the first check then sets FileExists to false
            // right away.
            OriginalPath = link?.Path ?? string.Empty;
            // The field is written directly so the setter does not start a check. The constructor
            // starts exactly one check itself.
            _previewPath = OriginalPath;

            // Первая проверка при создании.
            CheckFileExistsAsync();
        }

        /// <summary>
        /// Исходная ссылка.
        /// LinkItem
        /// </summary>
        public LinkItem Link { get; }

        /// <summary>
        /// Исходный путь до применения правил.
        /// </summary>
        public string OriginalPath { get; }

        /// <summary>
        /// Результат проверки
        /// </summary>
        public bool FileExists
        {
            get => _fileExists;
            private set
            {
                if (_fileExists == value)
                    return;

                _fileExists = value;
                OnPropertyChanged(nameof(FileExists));
            }
        }
        
        /// <summary>
        /// Идёт проверка наличия файла
        /// </summary>
        public bool IsChecking
        {
            get => _isChecking;
            private set
            {
                if (_isChecking == value)
                    return;

                _isChecking = value;
                OnPropertyChanged(nameof(IsChecking));
            }
        }

        /// <summary>
        /// Предварительный просмотр пути после применения правил.
        /// </summary>
        public string PreviewPath
        {
            get => _previewPath;
            set
            {
                if (_previewPath == value)
                    return;

                _previewPath = value;
                OnPropertyChanged(nameof(PreviewPath));
                // Every new path starts a fresh check, which cancels the previous one.
                CheckFileExistsAsync();
            }
        }

        /// <summary>
        /// async void runs as fire-and-forget, so every exception is caught inside. Code after the
        /// await resumes on the caller's context, so the property setters notify on the UI thread
        /// when the method is called from there.
        /// </summary>
        private async void CheckFileExistsAsync()
        {
            // Cancelling only stops the background work if it has not started yet. A running
            // IsFileAccessible is not interrupted, which is why its result is also checked against
            // pathToCheck.
            _checkCts?.Cancel();
            var cts = new CancellationTokenSource();
            _checkCts = cts;

            // для проверки, не успел ли пользователь изменить PreviewPath
            string pathToCheck = _previewPath;
            // An empty path is reported as missing without starting any background work.
            if (string.IsNullOrEmpty(pathToCheck))
            {
                FileExists = false;
                IsChecking = false;
                return;
            }

            IsChecking = true;
            // IsFileAccessible runs on a pool thread, so whatever it calls must tolerate calls
            // from several threads at once.
            try
            {
                // Выполняем проверку в фоновом потоке, чтобы не блокировать UI
                bool exists = await Task.Run(() => Helpers.LinkHelper.IsFileAccessible(pathToCheck), cts.Token);

                // Если в это время пользователь ещё не поменял PreviewPath — обновляем FileExists
                if (!cts.Token.IsCancellationRequested && pathToCheck == _previewPath)
                    FileExists = exists;
            }
            catch (OperationCanceledException)
            {
                // Новый CheckFileExistsAsync успел стартовать — просто выходим
            }
            catch
            {
                // На всякий случай ловим любые исключения из Task.Run,
                // но не даём им "пробить" выше — считаем, что проверка не прошла
                if (pathToCheck == _previewPath)
                    FileExists = false;
            }
            finally
            {
                // Убираем спиннер, если пользователь не успел поменять PreviewPath
                if (pathToCheck == _previewPath)
                    IsChecking = false;
            }
        }
    }
}
