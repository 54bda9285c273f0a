/*
 * Describes the mprVisibility plugin to the ModPlus framework: a Revit plugin whose single
 * command, mprVisibility.Command, may go on the ribbon and is enabled by
 * mprVisibility.CommandAvailability. The sub-command lists are empty, so there are no extra
 * commands, and each list getter returns a fresh list on every read.
 */
namespace mprVisibility
{
    using System.Collections.Generic;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;
    using RenbeRia.Abstractions;

    /// <inheritdoc cref="IModPlusPlugin" />
    public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
    {
        /// <summary>
        /// Instance creates this object on its first read. PanelRegistration reads Instance to get
        /// the localized panel title.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Instance
        /// </summary>
        public static ModPlusConnector Instance => _instance ??= new ModPlusConnector();

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc />
        public string Name => "mprVisibility";

        /// <inheritdoc />
        public string Price => "1";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2024";

        /// <inheritdoc />
        public string FullClassName => "mprVisibility.Command";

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
        public string AvailabilityClassName => "mprVisibility.CommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => new List<string>();

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
