namespace ModPlusAPI.RegistryData
{
    /// <summary>
    /// Плагины, записанные конфигуратором в реестр для загрузки модулями продуктов: подраздел
    /// Plugins\{плагин}_{версия продукта} (для Renga, у плагинов которой нет версии продукта, -
    /// Plugins\{плагин}) раздела ModPlus
    /// </summary>
    public static class Plugins
    {
        /// <summary>
        /// Включен ли плагин. Плагин, о котором в реестре ничего нет, включен
        /// </summary>
        /// <param name="name">Имя плагина</param>
        /// <param name="productVersion">Версия продукта (пустая строка для Renga)</param>
        public static bool GetPluginOnOff(string name, string productVersion)
        {
            return !bool.TryParse(RegistryUtils.GetValue(GetSubKey(name, productVersion), "OnOff"), out var onOff) || onOff;
        }

        /// <summary>
        /// Записать плагин для загрузки модулем продукта
        /// </summary>
        /// <param name="name">Имя плагина</param>
        /// <param name="productVersion">Версия продукта (пустая строка для Renga)</param>
        /// <param name="product">Продукт</param>
        /// <param name="path">Файл плагина</param>
        /// <param name="onOff">Включен ли плагин</param>
        public static void SavePlugin(string name, string productVersion, string product, string path, bool onOff)
        {
            var subKey = GetSubKey(name, productVersion);
            RegistryUtils.SetValue(subKey, "Product", product);
            RegistryUtils.SetValue(subKey, "Path", path);
            RegistryUtils.SetValue(subKey, "OnOff", onOff.ToString());
        }

        private static string GetSubKey(string name, string productVersion) =>
            string.IsNullOrEmpty(productVersion) ? $@"Plugins\{name}" : $@"Plugins\{name}_{productVersion}";
    }
}
