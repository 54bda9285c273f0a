namespace ModPlusAPI.Models
{
    /// <summary>
    /// Источник настроек плагина: файл пользователя или файл организации
    /// </summary>
    public class OrgConfigFile
    {
        /// <summary>
        /// Создает источник настроек
        /// </summary>
        /// <param name="name">Отображаемое имя</param>
        /// <param name="fileName">Полный путь к файлу</param>
        /// <param name="userConfigurationFile">Файл настроек пользователя</param>
        public OrgConfigFile(string name, string fileName, bool userConfigurationFile)
        {
            Name = name;
            FileName = fileName;
            UserConfigurationFile = userConfigurationFile;
        }

        /// <summary>Отображаемое имя</summary>
        public string Name { get; }

        /// <summary>Полный путь к файлу</summary>
        public string FileName { get; }

        /// <summary>Это файл настроек пользователя</summary>
        public bool UserConfigurationFile { get; }

        /// <inheritdoc />
        public override string ToString() => Name;
    }
}
