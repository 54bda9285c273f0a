namespace mprCopyParameterValues
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;
    using RenbeRia;
    using RenbeRia.Abstractions;

    /// <summary>
    /// Класс информации о модуле
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
    {
        /// <summary>
        /// Поддерживаемый продукт ModPlus
        /// </summary>
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <summary>
        /// Основное имя - должно соответствовать имени в sql
        /// </summary>
        public string Name => "mprCopyParameterValues";

        /// <summary>
        /// Поддерживаемая версия приложения - в формате только год
        /// </summary>
        public string AvailProductExternalVersion => "2023";

        /// <summary>
        /// Имя класса плагина, включая namespace. Например: mpPlugin.Plugin
        /// </summary>
        public string FullClassName => "mprCopyParameterValues.Command";

        /// <summary>
        /// Название приложения - для плагинов API необходимо оставить пустым
        /// </summary>
        public string AppFullClassName => string.Empty;

        /// <summary>
        /// GUID приложения - для плагинов API необходимо оставить Guid.Empty
        /// </summary>
        public Guid AddInId => Guid.Empty;

        /// <summary>
        /// Цена плагина в бонусах (нефункциональный параметр)
        /// </summary>
        public string Price => "1";

        /// <summary>
        /// Возможность добавления на ленту
        /// </summary>
        public bool CanAddToRibbon => true;

        /// <summary>
        /// Изображение для оперативной справки
        /// </summary>
        public string ToolTipHelpImage => string.Empty;

        /// <summary>
        /// Имена доступных подключаемых файлов в модуле (в сборке)
        /// </summary>
        public List<string> SubPluginsNames => new List<string>();

        /// <summary>
        /// Список имен изображений для оперативной справки
        /// </summary>
        public List<string> SubHelpImages => new List<string>();

        /// <summary>
        /// Список имен классов для выполнения подключаемых файлов
        /// </summary>
        public List<string> SubClassNames => new List<string>();

        /// <summary>
        /// Class name for check revit plugin availability
        /// </summary>
        public string AvailabilityClassName => "mprCopyParameterValues.CommandAvailability";

        /// <summary>
        /// Class names for check sub commands availability
        /// </summary>
        public List<string> AvailabilityClassNameForSubCommands => new List<string>();

        /// <summary>
        /// Строить только подключаемые команды (без основной)
        /// </summary>
        public bool BuildOnlySubCommands => false;
    }
}
