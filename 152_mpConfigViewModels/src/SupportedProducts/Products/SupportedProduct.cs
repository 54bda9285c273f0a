namespace SupportedProducts.Products
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Установленный продукт (одна версия), к которому подключается модуль ModPlus
    /// </summary>
    public abstract class SupportedProduct : ObservableObject
    {
        private bool? _isConnected;

        /// <summary>
        /// Продукт версии <paramref name="externalVersion"/>, установленный в папку <paramref name="installDirectory"/>
        /// </summary>
        protected SupportedProduct(string externalVersion, string installDirectory)
        {
            ExternalVersion = externalVersion;
            InstallDirectory = installDirectory;
        }

        /// <summary>Имя продукта</summary>
        public abstract string ProductName { get; }

        /// <summary>Версия продукта, под которую собраны плагины ("2024" для AutoCAD и Revit)</summary>
        public string ExternalVersion { get; }

        /// <summary>Папка установки продукта</summary>
        public string InstallDirectory { get; }

        /// <summary>Имя для показа</summary>
        public string DisplayName => $"{ProductName} {ExternalVersion}";

        /// <summary>
        /// Подключен ли ModPlus к продукту. Установка значения подключает или отключает его; если это не
        /// удалось, ошибка показывается через <see cref="SupportProductInteraction"/>, а значение
        /// остается прежним
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected ??= ReadIsConnected();
            set
            {
                if (value == IsConnected)
                    return;
                try
                {
                    if (value)
                        Connect();
                    else
                        Disconnect();
                }
                catch (UnauthorizedAccessException exception)
                {
                    SupportProductInteraction.ShowExceptionActionWithoutLog?.Invoke(exception);
                }
                catch (Exception exception)
                {
                    SupportProductInteraction.ShowExceptionAction?.Invoke(exception);
                }

                _isConnected = ReadIsConnected();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Сборка модуля ModPlus для этой версии продукта в папке расширений
        /// </summary>
        protected string LauncherFile =>
            Path.Combine(SupportProductInteraction.ExtensionsDirectory, $"LanleTro_{ProductName}_{ExternalVersion}.dll");

        /// <summary>Состояние подключения по файлам продукта</summary>
        protected abstract bool ReadIsConnected();

        /// <summary>Подключить</summary>
        protected abstract void Connect();

        /// <summary>Отключить</summary>
        protected abstract void Disconnect();

        /// <summary>
        /// Сборка модуля или <see cref="FileNotFoundException"/>, если для этой версии продукта ее нет
        /// </summary>
        protected string GetExistingLauncherFile()
        {
            var file = LauncherFile;
            if (!File.Exists(file))
                throw new FileNotFoundException($"No module of ModPlus for {DisplayName}", file);
            return file;
        }

        /// <summary>
        /// Папки "{папка программ}\{vendorFolder}\{productFolder} {год}" с исполняемым файлом
        /// продукта: год - версия продукта
        /// </summary>
        protected static IEnumerable<(string Year, string Directory)> FindYearInstallations(
            string vendorFolder, string productFolder, string executable)
        {
            var root = string.IsNullOrEmpty(SupportProductInteraction.ProgramFilesDirectory)
                ? null
                : Path.Combine(SupportProductInteraction.ProgramFilesDirectory, vendorFolder);
            if (root == null || !Directory.Exists(root))
                return Enumerable.Empty<(string, string)>();
            return Directory.GetDirectories(root, productFolder + " *")
                .Select(d => (Year: Path.GetFileName(d).Substring(productFolder.Length + 1), Directory: d))
                .Where(i => int.TryParse(i.Year, out _) && File.Exists(Path.Combine(i.Directory, executable)))
                .OrderBy(i => i.Year, StringComparer.Ordinal);
        }
    }
}
