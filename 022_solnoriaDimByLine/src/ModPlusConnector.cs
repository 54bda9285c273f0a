/*
 * Describes the plugin to the ModPlus host through fixed metadata: target product, name, product
 * version, price and ribbon availability. One shared instance is created lazily and is the one
 * Commands passes when reporting a command start. Each read of the three sub-plugin list
 * properties builds a new empty list.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;

namespace solnoriaDimByLine
{
    /// <summary>Инициализация плагина через внешнее соединение with plugin</summary>
    [UsedImplicitly]
    public class ModPlusConnector : IModPlusPlugin, IModPlusPluginGeneral
    {
        /// <summary>
        /// Set on the first read of Instance and returned unchanged on later reads.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>Возвращает единственный экземпляр модуля подключения</summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <inheritdoc/>
        public SupportedProduct SupportedProduct => SupportedProduct.nanoCAD;

        /// <inheritdoc/>
        public string Name => "solnoriaDimByLine";

        /// <inheritdoc/>
        public string AvailProductExternalVersion => "25.0";

        /// <inheritdoc/>
        public string FullClassName => string.Empty;

        /// <inheritdoc/>
        public string Price => "1";

        /// <inheritdoc/>
        public bool CanAddToRibbon => true;

        /// <inheritdoc/>
        public string ToolTipHelpImage => string.Empty;

        /// <inheritdoc/>
        public List<string> SubPluginsNames => new List<string>();

        /// <inheritdoc/>
        public List<string> SubHelpImages => new List<string>();

        /// <inheritdoc/>
        public List<string> SubClassNames => new List<string>();
    }
}
