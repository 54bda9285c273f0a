namespace ModPlusAPI
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Общие настройки ModPlus: пользователь, сервер лицензий, интерфейс. Хранятся в файле настроек
    /// пользователя, в разделе "ModPlusAPI". Настройки сервера лицензий, заданные в файле настроек
    /// организации, заменяют настройки пользователя
    /// </summary>
    public static class Variables
    {
        private const string Section = "ModPlusAPI";

        /// <summary>Идентификатор пользователя на сайте</summary>
        public static int UserId
        {
            get => int.TryParse(Get(nameof(UserId)), out var id) ? id : 0;
            set => Set(nameof(UserId), value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Email пользователя</summary>
        public static string UserEmail
        {
            get => Get(nameof(UserEmail));
            set => Set(nameof(UserEmail), value);
        }

        /// <summary>Токен авторизации пользователя</summary>
        public static string UserAuthToken
        {
            get => Get(nameof(UserAuthToken));
            set => Set(nameof(UserAuthToken), value);
        }

        /// <summary>Зашифрованные сведения о пользователе, полученные с сервера</summary>
        public static string UserInfoHash
        {
            get => Get(nameof(UserInfoHash));
            set => Set(nameof(UserInfoHash), value);
        }

        /// <summary>Зашифрованные сведения о пользователе для работы без подключения</summary>
        public static string UserInfoHashNoConnection
        {
            get => Get(nameof(UserInfoHashNoConnection));
            set => Set(nameof(UserInfoHashNoConnection), value);
        }

        /// <summary>
        /// Типы новостей, о которых уведомлять пользователя. -1 - все. По умолчанию - все
        /// </summary>
        public static List<int> NewsItemNotificationStateIds
        {
            get
            {
                var ids = Get(nameof(NewsItemNotificationStateIds))
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => int.TryParse(s, out var id) ? (int?)id : null)
                    .Where(id => id.HasValue)
                    .Select(id => id.Value)
                    .ToList();
                return ids.Any() ? ids : new List<int> { -1 };
            }
            set => Set(nameof(NewsItemNotificationStateIds), string.Join(",", value ?? new List<int>()));
        }

        /// <summary>Тема оформления окон плагинов</summary>
        public static string PluginStyle
        {
            get => Get(nameof(PluginStyle));
            set => Set(nameof(PluginStyle), value);
        }

        /// <summary>Тема оформления окна конфигуратора</summary>
        public static string ConfiguratorStyle
        {
            get => Get(nameof(ConfiguratorStyle));
            set => Set(nameof(ConfiguratorStyle), value);
        }

        /// <summary>Показывать ленту ModPlus</summary>
        public static bool Ribbon
        {
            get => GetBool(nameof(Ribbon), true);
            set => Set(nameof(Ribbon), value.ToString());
        }

        /// <summary>Показывать палитру ModPlus</summary>
        public static bool Palette
        {
            get => GetBool(nameof(Palette), false);
            set => Set(nameof(Palette), value.ToString());
        }

        /// <summary>Показывать плавающее меню</summary>
        public static bool FloatMenu
        {
            get => GetBool(nameof(FloatMenu), false);
            set => Set(nameof(FloatMenu), value.ToString());
        }

        /// <summary>Показывать открытые чертежи в плавающем меню</summary>
        public static bool DrawingsInFloatMenu
        {
            get => GetBool(nameof(DrawingsInFloatMenu), false);
            set => Set(nameof(DrawingsInFloatMenu), value.ToString());
        }

        /// <summary>Менять текущий язык при смене продукта</summary>
        public static bool ChangeCurrentLanguageBySupportedProduct
        {
            get => GetBool(nameof(ChangeCurrentLanguageBySupportedProduct), false);
            set => Set(nameof(ChangeCurrentLanguageBySupportedProduct), value.ToString());
        }

        /// <summary>Используется локальный сервер лицензий (ЛВС)</summary>
        public static bool IsLocalLicenseServerEnable
        {
            get => OrganizationConfigFile.IsLocalLicenseServerSettingsSet || GetBool(nameof(IsLocalLicenseServerEnable), false);
            set => Set(nameof(IsLocalLicenseServerEnable), value.ToString());
        }

        /// <summary>IP адрес локального сервера лицензий</summary>
        public static string LocalLicenseServerIpAddress
        {
            get => OrganizationConfigFile.IsLocalLicenseServerSettingsSet
                ? OrganizationConfigFile.GetValue(Section, nameof(LocalLicenseServerIpAddress))
                : Get(nameof(LocalLicenseServerIpAddress));
            set => Set(nameof(LocalLicenseServerIpAddress), value);
        }

        /// <summary>Порт локального сервера лицензий</summary>
        public static int? LocalLicenseServerPort
        {
            get
            {
                var value = OrganizationConfigFile.IsLocalLicenseServerSettingsSet
                    ? OrganizationConfigFile.GetValue(Section, nameof(LocalLicenseServerPort))
                    : Get(nameof(LocalLicenseServerPort));
                return int.TryParse(value, out var port) ? port : (int?)null;
            }
            set => Set(nameof(LocalLicenseServerPort), value?.ToString(CultureInfo.InvariantCulture) ?? string.Empty);
        }

        /// <summary>Используется веб сервер лицензий</summary>
        public static bool IsWebLicenseServerEnable
        {
            get => !OrganizationConfigFile.IsLocalLicenseServerSettingsSet &&
                   (OrganizationConfigFile.IsWebLicenseServerSettingsSet || GetBool(nameof(IsWebLicenseServerEnable), false));
            set => Set(nameof(IsWebLicenseServerEnable), value.ToString());
        }

        /// <summary>Идентификатор веб сервера лицензий</summary>
        public static Guid WebLicenseServerGuid
        {
            get
            {
                var value = OrganizationConfigFile.IsWebLicenseServerSettingsSet
                    ? OrganizationConfigFile.GetValue(Section, nameof(WebLicenseServerGuid))
                    : Get(nameof(WebLicenseServerGuid));
                return Guid.TryParse(value, out var guid) ? guid : Guid.Empty;
            }
            set => Set(nameof(WebLicenseServerGuid), value.ToString());
        }

        /// <summary>Email пользователя для веб сервера лицензий</summary>
        public static string WebLicenseServerUserEmail
        {
            get => OrganizationConfigFile.IsWebLicenseServerSettingsSet
                ? OrganizationConfigFile.GetValue(Section, nameof(WebLicenseServerUserEmail))
                : Get(nameof(WebLicenseServerUserEmail));
            set => Set(nameof(WebLicenseServerUserEmail), value);
        }

        /// <summary>Путь к файлу настроек организации</summary>
        public static string OrganizationConfigFilePath
        {
            get => Get(nameof(OrganizationConfigFilePath));
            set => Set(nameof(OrganizationConfigFilePath), value);
        }

        private static string Get(string name) => UserConfigFile.GetValue(Section, name);

        private static bool GetBool(string name, bool defaultValue) => bool.TryParse(Get(name), out var b) ? b : defaultValue;

        private static void Set(string name, string value) => UserConfigFile.SetValue(Section, name, value, true);
    }
}
