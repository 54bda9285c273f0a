/*
 * Describes the plugin to the ModPlus host as a Revit plugin named lanvaZo. Its command and
 * availability check are given as full type names, which must keep matching the namespace and
 * names of Command and CommandAvailability. No sub-commands are declared, so every sub-command
 * list is empty and BuildOnlySubCommands is false.
 */
namespace lanvaZo
{
    using System.Collections.Generic;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;
    using RenbeRia.Abstractions;

    /// <summary>
    /// Коннектор для ModPlus
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
    {
        /// <summary>
        /// Backing field for Instance, created on first read; Command hands this same instance to
        /// Statistic. Each list property builds a new empty list on every read.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Экземпляр класса
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <inheritdoc/>
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc/>
        public string Name => "lanvaZo";

        /// <inheritdoc/>
        public string AvailProductExternalVersion => "2025";

        /// <inheritdoc/>
        public string FullClassName => "lanvaZo.Command";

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

        /// <inheritdoc/>
        public string AvailabilityClassName => "lanvaZo.CommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => new List<string>();

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
