/*
 * Registers the zenneTec plugin with ModPlus as a Revit tool, giving its name, price and the
 * product version it targets. The ribbon settings make the plugin build only its sub-commands, so
 * the empty `FullClassName` is never used as a command. Each sub-command list (names, help images,
 * class names, availability classes) holds two entries in the same order, and `SubCommandsOrder`
 * places them as first and second.
 */
using System.Collections.Generic;
using zenneTec.Commands;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using RenbeRia.Abstractions;

namespace zenneTec
{
    /// <inheritdoc />
    public class ModPlusConnector : IModPlusPlugin, IModPlusPluginGeneral, IRibbonSettings, ISubCommandsOrder
    {
        /// <summary>
        /// Backing field for `Instance`. It is created by `??=` on the first read and the same
        /// object is returned on every later read.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Gets instance of the connector
        /// </summary>
        public static ModPlusConnector Instance => _instance ??= new ModPlusConnector();

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc />
        public string Name => "zenneTec";

        /// <inheritdoc />
        public string Price => "1";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2023";

        /// <inheritdoc />
        public string FullClassName => string.Empty;

        /// <inheritdoc cref="IRibbonSettings" />
        public bool CanAddToRibbon => true;

        /// <inheritdoc cref="IRibbonSettings" />
        public string ToolTipHelpImage => string.Empty;

        /// <inheritdoc cref="IRibbonSettings" />
        public List<string> SubPluginsNames => ["mprReplaceJunction", "mprTapSizeCheck"];

        /// <inheritdoc cref="IRibbonSettings" />
        public List<string> SubHelpImages => [string.Empty, string.Empty];

        /// <inheritdoc cref="IRibbonSettings" />
        public List<string> SubClassNames => [typeof(ReplaceJunctionCommand).FullName, typeof(TapSizeCheckCommand).FullName];

        /// <inheritdoc cref="IRibbonSettings" />
        public string AvailabilityClassName => string.Empty;

        /// <inheritdoc cref="IRibbonSettings" />
        public List<string> AvailabilityClassNameForSubCommands => [typeof(ReplaceJunctionCommandAvailability).FullName, typeof(ReplaceJunctionCommandAvailability).FullName];

        /// <inheritdoc cref="IRibbonSettings" />
        public bool BuildOnlySubCommands => true;

        /// <inheritdoc cref="ISubCommandsOrder" />
        public List<int> SubCommandsOrder => [1, 2];
    }
}
