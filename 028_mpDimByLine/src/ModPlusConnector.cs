/*
 * Describes the dimension-by-line plugin to ModPlus for AutoCAD, through the general plugin
 * interface rather than the Revit ribbon settings. FullClassName is empty and there are no
 * availability or sub-command entries, so this connector names no command class. UsedImplicitly
 * marks the class as created by reflection, so code analysis does not report it as unused.
 */
namespace mpDimByLine
{
    using System.Collections.Generic;
    using JetBrains.Annotations;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;

    /// <summary>Подключение плагина к ModPlus</summary>
    [UsedImplicitly]
    public class ModPlusConnector : IModPlusPlugin, IModPlusPluginGeneral
    {
        /// <summary>
        /// Created on the first read of Instance; the ?? (assignment) form behaves the same as ??=.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>Возвращает единственный экземпляр модуля подключения</summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <inheritdoc/>
        public SupportedProduct SupportedProduct => SupportedProduct.AutoCAD;

        /// <inheritdoc/>
        public string Name => "mpDimByLine";

        /// <inheritdoc/>
        public string AvailProductExternalVersion => "2026";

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
