/*
 * Describes the plugin to the ribbon host through IRibbonSettings. It targets Revit and gives the
 * command and availability classes as type-name strings, plus price and version text. Empty lists
 * mean no subcommands are declared. MainWindow reads Instance to get its localized title.
 */
namespace ralriTro
{
    using System.Collections.Generic;
    using ModPlusAPI.Enums;

    /// <inheritdoc />
    public class ModPlusConnector : RenbeRia.Abstractions.IRibbonSettings
    {
        /// <summary>
        /// Backing field for Instance; it stays null until the first read.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Объект модуля
        /// </summary>
        public static ModPlusConnector Instance => _instance ??= new ModPlusConnector();

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc />
        public string Name => "ralriTro";

        /// <inheritdoc />
        public string Price => "1";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2026";

        /// <inheritdoc />
        public string FullClassName => "ralriTro.Command";
    
        /// <inheritdoc />
        public bool CanAddToRibbon => true;

        /// <inheritdoc />
        public string ToolTipHelpImage => string.Empty;

        /// <inheritdoc />
        public List<string> SubPluginsNames => new List<string>();

        /// <inheritdoc />
        public List<string> SubHelpImages => new List<string>();

        /// <inheritdoc />
        public List<string> SubClassNames => new List<string>();

        /// <inheritdoc />
        public string AvailabilityClassName => "ralriTro.CommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => new List<string>();

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
