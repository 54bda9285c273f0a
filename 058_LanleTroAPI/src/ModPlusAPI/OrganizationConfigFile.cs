namespace ModPlusAPI
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Файл настроек организации: общий для всех пользователей файл (обычно на сетевом диске), путь к
    /// которому задан в <see cref="Variables.OrganizationConfigFilePath"/>. Устроен так же, как файл
    /// настроек пользователя: <c>&lt;Settings&gt;&lt;Plugin Setting="value"/&gt;</c>. Только для чтения
    /// </summary>
    public static class OrganizationConfigFile
    {
        private const string ApiSection = "ModPlusAPI";
        private static readonly object SyncRoot = new object();
        private static XElement _root;
        private static string _loadedFileName;
        private static DateTime _loadedWriteTime;

        /// <summary>
        /// Файл настроек организации задан и существует
        /// </summary>
        public static bool Exists
        {
            get
            {
                var fileName = Variables.OrganizationConfigFilePath;
                return !string.IsNullOrEmpty(fileName) && File.Exists(fileName);
            }
        }

        /// <summary>
        /// Настройки локального сервера лицензий заданы организацией
        /// </summary>
        public static bool IsLocalLicenseServerSettingsSet =>
            !string.IsNullOrEmpty(GetValue(ApiSection, "LocalLicenseServerIpAddress")) &&
            int.TryParse(GetValue(ApiSection, "LocalLicenseServerPort"), out _);

        /// <summary>
        /// Настройки веб сервера лицензий заданы организацией
        /// </summary>
        public static bool IsWebLicenseServerSettingsSet =>
            Guid.TryParse(GetValue(ApiSection, "WebLicenseServerGuid"), out _);

        /// <summary>
        /// Значение настройки организации. Если файла или настройки нет - пустая строка
        /// </summary>
        /// <param name="pluginName">Имя плагина (раздела настроек)</param>
        /// <param name="settingName">Имя настройки</param>
        public static string GetValue(string pluginName, string settingName)
        {
            var settings = GetSettings();
            return settings?.Element(XmlConvert.EncodeLocalName(pluginName))
                       ?.Attribute(XmlConvert.EncodeLocalName(settingName))?.Value ?? string.Empty;
        }

        private static XElement GetSettings()
        {
            if (!Exists)
                return null;

            lock (SyncRoot)
            {
                var fileName = Variables.OrganizationConfigFilePath;
                var writeTime = File.GetLastWriteTimeUtc(fileName);
                if (_loadedFileName != fileName || _loadedWriteTime != writeTime)
                {
                    _loadedFileName = fileName;
                    _loadedWriteTime = writeTime;
                    try
                    {
                        _root = XElement.Load(fileName);
                    }
                    catch (Exception)
                    {
                        // An unreadable shared file counts as one without settings.
                        _root = null;
                    }
                }

                return _root?.Element("Settings");
            }
        }
    }
}
