/*
 * Describes the plugin to the ModPlus host: it targets Revit, names the command and availability
 * classes, and allows a ribbon button with no sub-commands.
 */
using System.Collections.Generic;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using RenbeRia.Abstractions;

namespace mprSheetCopy
{
    // ReSharper disable once UnusedType.Global
    public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
    {
        private static ModPlusConnector? _instance;
        /// <summary>
        /// ??= creates the connector on first access and then returns that same instance.
        /// </summary>
        public static ModPlusConnector Instance => _instance ??= new ModPlusConnector();

        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        public string Name => "mprSheetCopy";

        public string AvailProductExternalVersion => "2025";

        public string FullClassName => "mprSheetCopy.Command";

        public string Price => "1";

        public bool CanAddToRibbon => true;

        public string ToolTipHelpImage => string.Empty;

        /// <summary>
        /// Each get returns a new empty list, so callers cannot change shared state through it.
        /// </summary>
        public List<string> SubPluginsNames => new List<string>();

        public List<string> SubHelpImages => new List<string>();

        public List<string> SubClassNames => new List<string>();

        public string AvailabilityClassName => "mprSheetCopy.CommandAvailability";

        public List<string> AvailabilityClassNameForSubCommands => new List<string>();

        public bool BuildOnlySubCommands => false;
    }
}
