namespace ModPlusAPI
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Файл настроек пользователя. Настройки хранятся по имени плагина и имени настройки:
    /// <c>&lt;UserConfig&gt;&lt;Settings&gt;&lt;Plugin Setting="value"/&gt;</c>
    /// </summary>
    public static class UserConfigFile
    {
        private const string RootName = "UserConfig";
        private const string SettingsName = "Settings";
        private const string BackupExtension = ".backup";

        private static readonly object SyncRoot = new object();
        private static XElement _root;
        private static string _loadedFileName;
        private static DateTime _loadedWriteTime;

        /// <summary>
        /// Полный путь к файлу настроек пользователя
        /// </summary>
        public static string FullFileName => Path.Combine(Constants.UserDataDirectory, "UserConfig.xml");

        /// <summary>
        /// Получить значение настройки. Если настройки нет - пустая строка
        /// </summary>
        /// <param name="pluginName">Имя плагина (раздела настроек)</param>
        /// <param name="settingName">Имя настройки</param>
        public static string GetValue(string pluginName, string settingName)
        {
            lock (SyncRoot)
            {
                var section = GetSettings().Element(XmlConvert.EncodeLocalName(pluginName));
                return section?.Attribute(XmlConvert.EncodeLocalName(settingName))?.Value ?? string.Empty;
            }
        }

        /// <summary>
        /// Задать значение настройки
        /// </summary>
        /// <param name="pluginName">Имя плагина (раздела настроек)</param>
        /// <param name="settingName">Имя настройки</param>
        /// <param name="value">Значение. Null удаляет настройку</param>
        /// <param name="saveToFile">Сразу записать файл</param>
        public static void SetValue(string pluginName, string settingName, string value, bool saveToFile)
        {
            lock (SyncRoot)
            {
                var settings = GetSettings();
                var sectionName = XmlConvert.EncodeLocalName(pluginName);
                var section = settings.Element(sectionName);
                if (section == null)
                {
                    section = new XElement(sectionName);
                    settings.Add(section);
                }

                section.SetAttributeValue(XmlConvert.EncodeLocalName(settingName), value);
                if (saveToFile)
                    Save();
            }
        }

        /// <summary>
        /// Записать файл настроек
        /// </summary>
        public static void SaveConfigFile()
        {
            lock (SyncRoot)
            {
                GetSettings();
                Save();
            }
        }

        /// <summary>
        /// The file is read again whenever another process (another host program) has written it
        /// since the last read, or when the data folder has changed.
        /// </summary>
        private static XElement GetSettings()
        {
            var fileName = FullFileName;
            var writeTime = File.Exists(fileName) ? File.GetLastWriteTimeUtc(fileName) : DateTime.MinValue;
            if (_root == null || _loadedFileName != fileName || _loadedWriteTime != writeTime)
            {
                _root = Load(fileName);
                _loadedFileName = fileName;
                _loadedWriteTime = writeTime;
            }

            var settings = _root.Element(SettingsName);
            if (settings == null)
            {
                settings = new XElement(SettingsName);
                _root.Add(settings);
            }

            return settings;
        }

        private static XElement Load(string fileName)
        {
            // A damaged file is replaced by its backup copy; without one the settings start empty.
            foreach (var file in new[] { fileName, GetBackupFileName(fileName) })
            {
                try
                {
                    if (File.Exists(file))
                    {
                        var root = XElement.Load(file);
                        if (root.Name == RootName)
                            return root;
                    }
                }
                catch (XmlException)
                {
                    // try the backup
                }
            }

            return new XElement(RootName);
        }

        private static void Save()
        {
            // The previous file becomes the backup before the new one is written, so a write cut
            // short leaves a readable copy.
            var fileName = _loadedFileName;
            if (File.Exists(fileName))
                File.Copy(fileName, GetBackupFileName(fileName), true);
            _root.Save(fileName);
            _loadedWriteTime = File.GetLastWriteTimeUtc(fileName);
        }

        private static string GetBackupFileName(string fileName) => Path.ChangeExtension(fileName, BackupExtension);
    }
}
