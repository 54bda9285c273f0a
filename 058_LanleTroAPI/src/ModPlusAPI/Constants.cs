namespace ModPlusAPI
{
    using System;
    using System.IO;

    /// <summary>
    /// Папки ModPlus
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Переменная окружения с папкой ModPlus. Если она не задана, папкой ModPlus служит папка
        /// библиотеки API
        /// </summary>
        public const string DirectoryVariable = "LANLETRO_DIR";

        /// <summary>
        /// Папка ModPlus (установки): в ней лежат библиотека API, модуль автообновления и папки ниже
        /// </summary>
        public static string CurrentDirectory
        {
            get
            {
                var directory = Environment.GetEnvironmentVariable(DirectoryVariable);
                return string.IsNullOrEmpty(directory)
                    ? Path.GetDirectoryName(typeof(Constants).Assembly.Location)
                    : directory;
            }
        }

        /// <summary>
        /// Папка данных пользователя: файл настроек, файлы настроек плагинов, логи
        /// </summary>
        public static string UserDataDirectory => CreateIfMissing("UserData");

        /// <summary>
        /// Папка временных файлов
        /// </summary>
        public static string TemporaryDirectory => CreateIfMissing("Temp");

        /// <summary>
        /// Папка файлов установки (загруженные пакеты компонентов)
        /// </summary>
        public static string InstallationDirectory => CreateIfMissing("Installation");

        /// <summary>
        /// Папка расширений (вспомогательные сборки плагинов)
        /// </summary>
        public static string ExtensionsDirectory => CreateIfMissing("Extensions");

        /// <summary>
        /// Папка базы блоков DWG
        /// </summary>
        public static string DwgBaseDirectory => CreateIfMissing("DwgBase");

        /// <summary>
        /// Папка файлов локализации
        /// </summary>
        public static string LanguagesDirectory => CreateIfMissing("Languages");

        private static string CreateIfMissing(string name)
        {
            // Created on every read, so a folder removed while running comes back on next use.
            var directory = Path.Combine(CurrentDirectory, name);
            Directory.CreateDirectory(directory);
            return directory;
        }
    }
}
