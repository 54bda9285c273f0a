namespace ModPlusAPI.UserInfo.Backup
{
    /// <summary>
    /// Вид данных пользователя, сохраняемых в резервной копии на сервере
    /// </summary>
    internal enum BackupItemType
    {
        /// <summary>Файл настроек пользователя</summary>
        ConfigurationFile,

        /// <summary>Файлы настроек плагинов</summary>
        PluginsSettings
    }

    /// <summary>
    /// Элемент резервной копии данных пользователя
    /// </summary>
    internal class BackupItem
    {
        public BackupItem(string name, string description, BackupItemType type, string[] arguments)
        {
            Name = name;
            Description = description;
            Type = type;
            Arguments = arguments;
        }

        /// <summary>Отображаемое имя</summary>
        public string Name { get; }

        /// <summary>Описание</summary>
        public string Description { get; }

        /// <summary>Вид данных</summary>
        public BackupItemType Type { get; }

        /// <summary>Аргументы запроса данных (email пользователя)</summary>
        public string[] Arguments { get; }
    }
}
