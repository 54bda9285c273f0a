/*
 * Describes the plugin to the ModPlus host as a Revit product that offers five sub-commands. The
 * `RenbeRia` interfaces receive five parallel lists: sub-command names, help images, command class
 * names and availability class names. The entries at the same index in each list describe the same
 * sub-command. When adding, removing or reordering a command, a maintainer must change every list
 * and `SubCommandsOrder` together so they keep the same length and alignment. `Instance` hands out
 * one shared object that other code reads, such as the settings window reading `Name` for its
 * title.
 */
using System.Collections.Generic;
using ModPlusAPI;
using ModPlusAPI.Enums;
using syriRix.Abstractions;

namespace syriRix
{
    using System.Windows;
    using Autodesk.Revit.UI;
    using ModPlusAPI.Abstractions;

    /// <summary>
    /// Class-connector to Revit
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin, IModPlusPluginGeneral, RenbeRia.Abstractions.IRibbonSettings, RenbeRia.Abstractions.ISubCommandsOrder
    {
        /// <summary>
        /// Backing field for `Instance`. It is created on first access and then reused.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// The instance of current class for internal usage
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        #region ModPlus API

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc />
        public string Name => "syriRix";

        /// <inheritdoc />
        public string Price => "0";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2024";

        /// <inheritdoc />
        public string FullClassName => string.Empty;

        /// <inheritdoc />
        public bool CanAddToRibbon => true;

        /// <inheritdoc />
        public string ToolTipHelpImage => string.Empty;
        #endregion

        #region RenbeRia

        /// <inheritdoc/>
        public System.Collections.Generic.List<string> SubPluginsNames => new System.Collections.Generic.List<string> { "mprDiffuserToDuctConnect", "mprFittingConnect", "mprConnectStraight", "mprDisconnect", "mprDisconnectFromSystem" };
        /// <summary>
        /// There is one empty entry per sub-command, so the count matches `SubPluginsNames`.
        /// </summary>
        public System.Collections.Generic.List<string> SubHelpImages => new System.Collections.Generic.List<string> { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
        /// <summary>
        /// These are full type names at the same indexes as `SubPluginsNames`. For example, index 2
        /// `"mprConnectStraight"` pairs with `ConnectStraightCommand`. Each property returns a new
        /// list on every read.
        /// </summary>
        public System.Collections.Generic.List<string> SubClassNames => new System.Collections.Generic.List<string> { "syriRix.Commands.DiffuserToDuctConnectCommand", "syriRix.Commands.FittingConnectCommand", "syriRix.Commands.ConnectStraightCommand", "syriRix.Commands.DisconnectConnectorsCommand", "syriRix.Commands.DisconnectFromSystemCommand" };

        /// <inheritdoc/>
        public string AvailabilityClassName => string.Empty;
        /// <summary>
        /// Availability class names are listed in the same index order as `SubClassNames`. Index 3
        /// pairs `DisconnectConnectorsCommand` with `DisconnectConnectorsAvailability`.
        /// </summary>
        public System.Collections.Generic.List<string> AvailabilityClassNameForSubCommands => new System.Collections.Generic.List<string> { "syriRix.Commands.DiffuserToDuctConnectCommandAvailability" , "syriRix.Commands.FittingConnectCommandAvailability", "syriRix.Commands.ConnectStraightAvailability", "syriRix.Commands.DisconnectConnectorsAvailability", "syriRix.Commands.DisconnectFromSystemCommandAvailability" };
        public bool BuildOnlySubCommands => true;
        /// <summary>
        /// Holds one value per sub-command, 1 through 5, each used once. Changing the number of
        /// commands means changing this list too.
        /// </summary>
        public System.Collections.Generic.List<int> SubCommandsOrder => new List<int>(){2, 3, 1, 4, 5};

        #endregion
    }
}
