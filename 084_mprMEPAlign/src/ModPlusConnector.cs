/*
 * Describes this Revit plugin to the ModPlus host. The plugin puts only its sub-commands on the
 * ribbon. Each sub-command is defined by the same position in four parallel lists: display names,
 * help images, command class names and availability class names. These lists must keep the same
 * length and order. Other code reaches the plugin name through the shared Instance.
 */
namespace mprMEPAlign
{
    using System.Collections.Generic;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;
    using RenbeRia.Abstractions;

    /// <summary>
    /// Реализация интерфейса работы с ModPlus
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin, IModPlusPluginGeneral, IRibbonSettings, ISubCommandsOrder
    {
        /// <summary>
        /// Created on the first read of Instance and reused by every later read.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Экземпляр класса <see cref="ModPlusConnector"/>
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        public string Name => "mprMEPAlign";

        public string Price => "1";

        public string AvailProductExternalVersion => "2026";

        public string FullClassName => string.Empty;

        public bool CanAddToRibbon => true;

        public string ToolTipHelpImage => string.Empty;

        /// <summary>
        /// Five entries. An entry at position i belongs with entry i of SubHelpImages,
        /// SubClassNames and AvailabilityClassNameForSubCommands.
        /// </summary>
        public List<string> SubPluginsNames =>
            ["mprAlignMepCurves", "mprDistanceBetweenMepCurves", "mprMultiAlignMepCurves", "mprAlignVerticalMepCurve", "mprAlignByElevation"];

        public List<string> SubHelpImages =>
            [string.Empty, string.Empty, string.Empty, string.Empty, string.Empty];

        public List<string> SubClassNames =>
            ["mprMEPAlign.Commands.AlignMepCurvesCommand", "mprMEPAlign.Commands.DistanceBetweenMepCurvesCommand", "mprMEPAlign.Commands.MultiAlignMepCurvesCommand", "mprMEPAlign.Commands.AlignVerticalMepCurveCommand", "mprMEPAlign.Commands.AlignByElevationCommand"];

        public string AvailabilityClassName => string.Empty;

        public List<string> AvailabilityClassNameForSubCommands =>
            ["mprMEPAlign.Commands.AlignMepCurvesCommandAvailability", "mprMEPAlign.Commands.DistanceBetweenMepCurvesCommandAvailability", "mprMEPAlign.Commands.MultiAlignMepCurvesCommandAvailability", "mprMEPAlign.Commands.AlignVerticalMepCurveCommandAvailability", "mprMEPAlign.Commands.AlignByElevationCommandAvailability"];

        public bool BuildOnlySubCommands => true;

        /// <summary>
        /// Holds each number from 1 to 5 once, one per sub-command.
        /// </summary>
        public List<int> SubCommandsOrder => [1, 5, 4, 3, 2];
    }
}
