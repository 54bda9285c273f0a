namespace mprCommands
{
    using System.Collections.Generic;
    using Autodesk.Revit.UI;
    using RenbeRia.Abstractions;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Windows;

    /// <summary>
    /// Класс ModPlus
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin, IModPlusPluginGeneral, IRibbonSettings
    {
        /// <summary>
        /// Lazily created on first access to Instance; the creation has no locking.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Свойство экземпляра класса
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

		/// <summary>
		/// Marks the plugin as built for Revit only.
		/// </summary>
		public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <summary>
        /// Системное имя плагина
        /// </summary>
        public string Name => "mprCommands";

        /// <summary>
        /// Версия Revit
        /// </summary>
        public string AvailProductExternalVersion => "2027";

        /// <summary>
        /// Свойство полного имени класса (со всеми исходными данными)
        /// </summary>
        public string FullClassName => string.Empty;

        /// <summary>
        /// Стоимость плагина
        /// </summary>
        public string Price => "1";

        /// <summary>
        /// Можно ли добавить плагин в ribbon? True - можно
        /// </summary>
        public bool CanAddToRibbon => false;

        /// <summary>
        /// Изображение шлейки внизу окна кнопки
        /// </summary>
        public string ToolTipHelpImage => string.Empty;

        /// <summary>
        /// Список с именами подкоманд
        /// </summary>
        public List<string> SubPluginsNames => new List<string>();

        /// <summary>
        /// Список с описаниями подкоманд
        /// </summary>
        public List<string> SubHelpImages => new List<string>();

        /// <summary>
        /// Список с полными именами (с пространством имен) сабклассов для обработки доступности
        /// </summary>
        public List<string> SubClassNames => new List<string>();

        /// <summary>
        /// Имя класса проверки доступности
        /// </summary>
        public string AvailabilityClassName => "mprCommands.CommandAvailability";

        /// <summary>
        /// Имена классов проверки доступности для подкоманд
        /// </summary>
        public List<string> AvailabilityClassNameForSubCommands => new List<string>();

        /// <summary>
        /// Указывает на то, что строить следует только подкоманды
        /// </summary>
        public bool BuildOnlySubCommands => false;
    }
}
