namespace ModPlusAPI
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using Abstractions;

    /// <summary>
    /// Чтение и запись настроек плагина в файле настроек пользователя. Имя настройки по умолчанию -
    /// имя вызывающего свойства
    /// </summary>
    public class UserConfigFileUtils
    {
        private readonly string _pluginName;

        /// <summary>
        /// Создает экземпляр для плагина
        /// </summary>
        /// <param name="plugin">Плагин, в разделе которого хранятся настройки</param>
        public UserConfigFileUtils(IModPlusPluginGeneral plugin)
        {
            _pluginName = plugin.Name;
        }

        /// <summary>
        /// Значение настройки в виде строки. Если настройки нет - пустая строка
        /// </summary>
        /// <param name="propertyName">Имя настройки</param>
        public string GetValue([CallerMemberName] string propertyName = null)
        {
            return UserConfigFile.GetValue(_pluginName, propertyName);
        }

        /// <summary>
        /// Значение настройки, приведенное к типу значения по умолчанию
        /// </summary>
        /// <param name="defaultValue">Значение, если настройки нет или она не читается как <typeparamref name="T"/></param>
        /// <param name="propertyName">Имя настройки</param>
        public T GetValue<T>(T defaultValue, [CallerMemberName] string propertyName = null)
        {
            var value = UserConfigFile.GetValue(_pluginName, propertyName);
            if (string.IsNullOrEmpty(value))
                return defaultValue;

            try
            {
                // Stored with the invariant culture, so "1.5" reads the same on every machine.
                var converter = TypeDescriptor.GetConverter(typeof(T));
                return (T)converter.ConvertFromString(null, CultureInfo.InvariantCulture, value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Записать значение настройки (файл сразу сохраняется)
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="propertyName">Имя настройки</param>
        public void SetValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            var text = value == null
                ? string.Empty
                : TypeDescriptor.GetConverter(typeof(T)).ConvertToString(null, CultureInfo.InvariantCulture, value);
            UserConfigFile.SetValue(_pluginName, propertyName, text, true);
        }
    }
}
