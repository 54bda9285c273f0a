/*
 * Describes the plugin to the ModPlus host: its name, target product and version, the command
 * class to run, the class that decides its availability, and a zero price. It declares no
 * sub-commands. The class names are plain strings, so they must keep matching the full names of
 * Command and CommandAvailability, or the host will not find them.
 */
using System.Collections.Generic;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using RenbeRia.Abstractions;

namespace mprNumbering
{
    /// <summary>
    /// Плагин
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin, IModPlusPluginGeneral, IRibbonSettings
    {
        /// <summary>
        /// Backing field for Instance, filled on first access and returned on every later one.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Экземпляр <see cref="ModPlusConnector"/>
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc />
        public string Name => "mprNumbering";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2026";

        /// <inheritdoc />
        public string FullClassName => "mprNumbering.Command";

        /// <inheritdoc />
        public string Price => "0";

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
        public string AvailabilityClassName => "mprNumbering.CommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => new List<string>();

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
