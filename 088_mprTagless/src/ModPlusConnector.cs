using System.Collections.Generic;
using RenbeRia.Abstractions;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;

namespace mprTagless
{
    /// <summary>
    /// Класс-соединитель для подключения к CAD-приложению (для отдельных приложений, таких как Revit или Navisworks)
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
    {
        /// <summary>
        /// Created lazily on first access to Instance and then reused; the check-and-assign has no
        /// lock, so two threads reaching it at once could each build an instance.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <summary>
        /// Доступная для плагина версия продуктов
        /// </summary>
        public string AvailProductExternalVersion => "2027";

        /// <summary>
        /// Доступна интеграция в общую панель
        /// </summary>
        public bool CanAddToRibbon => true;

        /// <summary>
        /// Полное имя класса комманды (namespace + class name)
        /// </summary>
        public string FullClassName => "mprTagless.Command";

        /// <summary>
        /// Имя плагина
        /// </summary>
        public string Name => "mprTagless";

        /// <summary>
        /// Цена плагина
        /// </summary>
        public string Price => "0";

        /// <summary>
        /// Полные имена классов подкоманд (namespace + class name)
        /// </summary>
        public List<string> SubClassNames => new List<string>();

        /// <inheritdoc />
        public List<string> SubHelpImages => new List<string>();

        /// <summary>
        /// Русские имена плагинов для кнопок панели станратного интерфейса в AutoCAD и BricsCAD
        /// </summary>
        public List<string> SubPluginsNames => new List<string>();

        /// <summary>
        /// Поддерживаемые продукты, для которых применим плагин
        /// </summary>
        /// <remarks>Не обязательное, если есть команда доступности и продукт определяется в ней</remarks>
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <summary>
        /// Имя файла кратких сведений
        /// </summary>
        /// <remarks>
        /// Sample: ModPlus_{ModPlusConnector.Name}_{ModPlusConnector.SupportedProduct}_{Language.UiLang}.html
        /// </remarks>
        public string ToolTipHelpImage => string.Empty;

        /// <summary>
        /// Команда доступности плагина - для определения доступности для запуска
        /// </summary>
        public string AvailabilityClassName => "mprTagless.CommandAvailability";

        /// <summary>Команды доступности для дочерних плагинов</summary>
        /// <remarks>Для отдельных плагинов</remarks>
        /// <returns>Sample: List string with classes names</returns>
        public List<string> AvailabilityClassNameForSubCommands => new List<string>();

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
