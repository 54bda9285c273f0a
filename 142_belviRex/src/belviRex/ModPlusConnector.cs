/*
 * Describes the belviRex plugin to the ModPlus framework through IModPlusPlugin: a Revit plugin
 * whose main command is belviRex.Command, enabled by belviRex.CommandAvailability and allowed on
 * the ribbon, plus one extra instruction command. Every value is fixed, and each list property
 * builds a new list on every read, so a caller that changes a returned list does not affect later
 * reads.
 */
namespace belviRex
{
    using System.Collections.Generic;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;
    using RenbeRia.Abstractions;

    /// <inheritdoc cref="IModPlusPlugin" />
    public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
    {
        /// <summary>
        /// Backing field for Instance: it is filled on the first read of Instance and returned by
        /// every later read.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Экземпляр для внутреннего использования
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc cref="IModPlusPluginGeneral" />
        public string Name => "belviRex";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2023";

        /// <inheritdoc />
        public string FullClassName => "belviRex.Command";

        /// <inheritdoc />
        public string Price => "0";

        /// <inheritdoc />
        public bool CanAddToRibbon => true;

        /// <inheritdoc />
        public string ToolTipHelpImage => string.Empty;

        /// <inheritdoc />
        public List<string> SubPluginsNames => new List<string> { "belviRexInstruction" };

        /// <inheritdoc />
        public List<string> SubHelpImages => new List<string> { string.Empty };

        /// <inheritdoc />
        public List<string> SubClassNames => new List<string> { "belviRex.InstructionCommand" };

        /// <inheritdoc />
        public string AvailabilityClassName => "belviRex.CommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => new List<string> { string.Empty };

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
