/*
 * Describes the plugin to the ModPlus host: its name, supported product and version, price and
 * ribbon options, and the command and availability classes to load. Those classes are named by
 * full-name strings, so renaming Command or CommandAvailability means updating them. There are no
 * sub-commands, so every sub-command list is empty.
 */
namespace mprNumbering
{
    using System.Collections.Generic;
    using RenbeRia.Abstractions;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;

    /// <inheritdoc />
    public class ModPlusConnector : IModPlusPlugin, IModPlusPluginGeneral, IRibbonSettings
    {
        private static ModPlusConnector? _instance;

        /// <summary>
        /// Created on first access and reused afterwards; the command and the window read the
        /// plugin name through it.
        /// </summary>
        public static ModPlusConnector Instance => _instance ??= new ModPlusConnector();

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc />
        public string Name => "mprNumbering";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2022";

        /// <inheritdoc />
        public string FullClassName => "mprNumbering.Command";

        /// <inheritdoc />
        public string Price => "0";

        /// <inheritdoc />
        public bool CanAddToRibbon => true;

        /// <inheritdoc />
        public string? ToolTipHelpImage => string.Empty;

        /// <inheritdoc />
        public List<string> SubPluginsNames => [];

        /// <inheritdoc />
        public List<string> SubHelpImages => [];

        /// <inheritdoc />
        public List<string> SubClassNames => [];

        /// <inheritdoc />
        public string AvailabilityClassName => "mprNumbering.CommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => [];

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
