namespace solnoriaDimBreak
{
    using System.Collections.Generic;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;

    /* Файл подключения ModPlus */
    /* Версия 2.0 от 02.02.2021 */
    public class ModPlusConnector : IModPlusPlugin, IModPlusPluginGeneral
    {
        /// <summary>
        /// Поддерживаемые продукты
        /// </summary>
        public SupportedProduct SupportedProduct => SupportedProduct.nanoCAD;
        
        /// <summary>
        /// Имя плагина
        /// </summary>
        public string Name => nameof(solnoriaDimBreak);
        
        /// <summary>
        /// Последняя поддерживаемая версия продукта
        /// </summary>
        public string AvailProductExternalVersion => "25.0";
        
        /// <summary>
        /// Полное имя класса продукта
        /// </summary>
        public string FullClassName => string.Empty;
        
        /// <summary>
        /// Цена плагина
        /// </summary>
        public string Price => "1";
        
        /// <summary>
        /// Можно ли добавлять плагин на ленту
        /// </summary>
        public bool CanAddToRibbon => true;
        
        /// <summary>
        /// Ссылка на картинку подсказки. Можно определить в файле подключения
        /// </summary>
        public string ToolTipHelpImage => string.Empty;
        
        /// <summary>
        /// Имена под-плагинов для вывода на ленте
        /// </summary>
        public List<string> SubPluginsNames => new List<string>();

        /// <summary>
        /// Картинки для под-плагинов. Можно определить в файле подключения
        /// </summary>
        public List<string> SubHelpImages => new List<string>();
        
        /// <summary>
        /// Имена классов под-плагинов
        /// </summary>
        public List<string> SubClassNames => new List<string>();
    }
}
