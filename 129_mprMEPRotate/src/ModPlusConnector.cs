/*
 * Registers the rotation plugin with the ModPlus host for Revit and describes its three
 * sub-commands. The list properties are parallel: position i in SubPluginsNames, SubHelpImages,
 * SubClassNames and AvailabilityClassNameForSubCommands all describe the same sub-command. Adding,
 * removing or reordering one entry therefore means changing every list in the same way. The index
 * that the commands pass to statistics calls follows this same order. Every list property builds a
 * new list on each read, so a caller that changes a returned list does not change what the next
 * caller gets.
 */
namespace mprMEPRotate
{
    using System.Collections.Generic;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;
    using RenbeRia.Abstractions;

    /// <inheritdoc cref="IModPlusPlugin" />
    public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
    {
        /// <summary>
        /// Filled by Instance on first read through ??= and reused afterwards, so every command
        /// that reports statistics passes the same connector object.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Instance
        /// </summary>
        public static ModPlusConnector Instance => _instance ??= new ModPlusConnector();

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc />
        public string Name => "mprMEPRotate";

        /// <inheritdoc />
        public string Price => "0";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2024";

        /// <inheritdoc />
        public string FullClassName => "mprMEPRotate.Commands.MepRotateCommand";

        /// <inheritdoc />
        public bool CanAddToRibbon => true;

        /// <inheritdoc />
        public string ToolTipHelpImage => string.Empty;

        /// <summary>
        /// Sub-commands, numbered from 1 in the statistics: rotation about a connection, rotation to a direction,
        /// turning cable trays to an edge.
        /// </summary>
        public List<string> SubPluginsNames => new List<string> { "mprMEPRotate", "mprMEPRotateToDirection", "mprMEPEdgeTray" };

        /// <inheritdoc />
        public List<string> SubHelpImages => new List<string> { string.Empty, string.Empty, string.Empty };

        /// <inheritdoc />
        public List<string> SubClassNames => new List<string>
        {
            "mprMEPRotate.Commands.MepRotateCommand",
            "mprMEPRotate.Commands.RotateToDirectionCommand",
            "mprMEPRotate.Commands.EdgeTrayCommand"
        };

        /// <inheritdoc />
        public string AvailabilityClassName => "mprMEPRotate.Commands.EdgeTrayCommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => new List<string>
        {
            "mprMEPRotate.Commands.EdgeTrayCommandAvailability",
            "mprMEPRotate.Commands.EdgeTrayCommandAvailability",
            "mprMEPRotate.Commands.EdgeTrayCommandAvailability"
        };

        /// <inheritdoc />
        public bool BuildOnlySubCommands => true;
    }
}
