namespace mpConfig.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using ModPlusAPI;

    /// <summary>
    /// Версии установленных компонентов ModPlus
    /// </summary>
    public static class VersionUtils
    {
        /// <summary>Версия модуля автообновления (mpAutoUpdater.exe) или null</summary>
        public static Version GetAutoUpdateModuleVersion() =>
            GetFileVersion(Path.Combine(Constants.CurrentDirectory, "mpAutoUpdater.exe"));

        /// <summary>Наибольшая версия модулей для AutoCAD или null</summary>
        public static Version GetAutoCADModuleVersion() => GetModuleVersion("AutoCAD");

        /// <summary>Наибольшая версия модулей для Revit или null</summary>
        public static Version GetRevitModuleVersion() => GetModuleVersion("Revit");

        /// <summary>Наибольшая версия модулей для Renga или null</summary>
        public static Version GetRengaModuleVersion() => GetModuleVersion("Renga");

        /// <summary>Версия базы данных (папка Data) или null</summary>
        public static Version GetDataBaseVersion() => GetVersionOfData(Path.Combine(Constants.CurrentDirectory, "Data"));

        /// <summary>Версия базы блоков DWG или null</summary>
        public static Version GetDwgBaseVersion() => GetVersionOfData(Constants.DwgBaseDirectory);

        /// <summary>
        /// Общая версия ModPlus на этой машине: наибольшая из версий конфигуратора, модулей, базы
        /// данных, установленных плагинов (папка Functions) и плагинов продуктов, к которым ModPlus не
        /// подключен (для них берется версия на сервере: отсутствие продукта не делает ModPlus
        /// устаревшим)
        /// </summary>
        /// <param name="missedPlugins">Плагины с сервера для продуктов, к которым ModPlus не подключен</param>
        public static Version GetGeneralVersion(List<RemotePluginInfo> missedPlugins)
        {
            var functions = Path.Combine(Constants.CurrentDirectory, "Functions");
            var plugins = Directory.Exists(functions)
                ? Directory.GetFiles(functions, "*.dll", SearchOption.AllDirectories).Select(GetFileVersion)
                : Enumerable.Empty<Version>();
            return new[]
                {
                    typeof(VersionUtils).Assembly.GetName().Version,
                    GetAutoUpdateModuleVersion(),
                    GetAutoCADModuleVersion(),
                    GetRevitModuleVersion(),
                    GetRengaModuleVersion(),
                    GetDataBaseVersion()
                }
                .Concat(plugins)
                .Concat(missedPlugins.Select(p => p.Version))
                .Where(v => v != null)
                .DefaultIfEmpty(new Version(0, 0))
                .Max();
        }

        private static Version GetModuleVersion(string product)
        {
            var directory = Constants.ExtensionsDirectory;
            return Directory.GetFiles(directory, $"LanleTro_{product}_*.dll").Select(GetFileVersion).Where(v => v != null).Max();
        }

        /// <summary>
        /// Data components keep their version in the file "version.txt" of their folder.
        /// </summary>
        private static Version GetVersionOfData(string directory)
        {
            var file = Path.Combine(directory, "version.txt");
            return File.Exists(file) && Version.TryParse(File.ReadAllText(file).Trim(), out var version) ? version : null;
        }

        private static Version GetFileVersion(string file)
        {
            return File.Exists(file) && Version.TryParse(FileVersionInfo.GetVersionInfo(file).FileVersion, out var version)
                ? version
                : null;
        }

        /// <summary>
        /// Плагин на сервере
        /// </summary>
        public class RemotePluginInfo
        {
            /// <summary>
            /// Плагин на сервере
            /// </summary>
            /// <param name="name">Имя плагина</param>
            /// <param name="productFor">Продукт</param>
            /// <param name="version">Последняя версия</param>
            public RemotePluginInfo(string name, string productFor, Version version)
            {
                Name = name;
                ProductFor = productFor;
                Version = version;
            }

            /// <summary>Имя плагина</summary>
            public string Name { get; }

            /// <summary>Продукт</summary>
            public string ProductFor { get; }

            /// <summary>Последняя версия</summary>
            public Version Version { get; }
        }
    }
}
