/*
 * Describes the plugin to the ModPlus host. It declares a Revit command, its display name, price
 * and product version, and the class names of the command and its availability check. It also
 * declares that the command goes on the ribbon with no sub-commands. Every value is a constant,
 * and each list property returns a new empty list on every read. The two class names are plain
 * strings matching Command and CommandAvailability, so a rename of either class is not caught by
 * the compiler.
 */
namespace norroLio
{
    using System.Collections.Generic;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;
    using RenbeRia;
    using RenbeRia.Abstractions;

    /// <summary>
    /// Connection with main ModPlus Module
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
    {
        /// <summary>
        /// Filled lazily by Instance on first read; Command and MainWindow each construct their own
        /// connector rather than going through it.
        /// </summary>
        private static ModPlusConnector _instance;
        
        /// <summary>
        /// Gets the one instance of <see cref="ModPlusConnector"/>.
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc />
        public string Name => "norroLio";

        /// <inheritdoc />
        public string Price => "1";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2026";

        /// <inheritdoc />
        public string FullClassName => "norroLio.Command";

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
        public string AvailabilityClassName => "norroLio.CommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => new List<string>();

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
