namespace ModPlusAPI
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using Microsoft.Win32;

    /// <summary>
    /// Настройки ModPlus в реестре: раздел HKCU\Software\ModPlus. Где реестра нет, значения не
    /// читаются (пустая строка) и не записываются
    /// </summary>
    public static class RegistryUtils
    {
        private const string RootKey = @"Software\ModPlus";

        /// <summary>
        /// Значение параметра в разделе ModPlus или пустая строка
        /// </summary>
        /// <param name="name">Имя параметра</param>
        public static string GetValue(string name) => GetValue(string.Empty, name);

        /// <summary>
        /// Значение параметра в подразделе раздела ModPlus или пустая строка
        /// </summary>
        /// <param name="subKey">Подраздел</param>
        /// <param name="name">Имя параметра</param>
        public static string GetValue(string subKey, string name)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(GetKeyName(subKey)))
                {
                    return key?.GetValue(name)?.ToString() ?? string.Empty;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Значение параметра, приведенное к типу; если параметра нет или он не читается - значение по
        /// умолчанию типа
        /// </summary>
        /// <param name="name">Имя параметра</param>
        public static T GetValue<T>(string name)
        {
            try
            {
                var value = GetValue(name);
                return string.IsNullOrEmpty(value)
                    ? default
                    : (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, value);
            }
            catch (Exception)
            {
                return default;
            }
        }

        /// <summary>
        /// Записать параметр в раздел ModPlus
        /// </summary>
        /// <param name="name">Имя параметра</param>
        /// <param name="value">Значение</param>
        public static void SetValue(string name, string value) => SetValue(string.Empty, name, value);

        /// <summary>
        /// Записать параметр в подраздел раздела ModPlus
        /// </summary>
        /// <param name="subKey">Подраздел</param>
        /// <param name="name">Имя параметра</param>
        /// <param name="value">Значение</param>
        public static void SetValue(string subKey, string name, string value)
        {
            try
            {
                using (var key = Registry.CurrentUser?.CreateSubKey(GetKeyName(subKey)))
                {
                    key?.SetValue(name, value ?? string.Empty);
                }
            }
            catch (PlatformNotSupportedException)
            {
                // no registry here
            }
        }

        /// <summary>
        /// Есть ли параметр в разделе ModPlus
        /// </summary>
        /// <param name="name">Имя параметра</param>
        public static bool HasParameter(string name)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RootKey))
                {
                    return key?.GetValue(name) != null;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Удалить параметр из раздела ModPlus
        /// </summary>
        /// <param name="name">Имя параметра</param>
        public static void DeleteValue(string name)
        {
            try
            {
                using (var key = Registry.CurrentUser?.OpenSubKey(RootKey, true))
                {
                    key?.DeleteValue(name, false);
                }
            }
            catch (PlatformNotSupportedException)
            {
                // no registry here
            }
        }

        private static string GetKeyName(string subKey) => string.IsNullOrEmpty(subKey) ? RootKey : RootKey + "\\" + subKey;
    }
}
