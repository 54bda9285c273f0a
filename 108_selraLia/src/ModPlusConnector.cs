/*
 * Describes the plugin to ModPlus as a Revit plugin with a single entry command and availability
 * check. Both are named by fully qualified class-name strings, which must match the Command and
 * CommandAvailability classes in this namespace. It declares no sub-commands. Each read of a list
 * property returns a new empty list, so adding to a returned list changes nothing. The shared
 * Instance is also what Command and MainContext pass to ModPlusAPI for statistics, registration
 * and the window title.
 */
namespace selraLia
{
    using System.Collections.Generic;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;
    using RenbeRia.Abstractions;

    /// <summary>
    /// Connector
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
    {
        /// <summary>
        /// Backing field for Instance, created on first access and returned on every later access.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Instance
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc />
        public string Name => "selraLia";

        /// <inheritdoc />
        public string Price => "1";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2023";

        /// <inheritdoc />
        public string FullClassName => "selraLia.Command";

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
        public string AvailabilityClassName => "selraLia.CommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => new List<string>();

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
