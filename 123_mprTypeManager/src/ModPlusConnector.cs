/*
 * Describes the plugin to the ModPlus host: the target product and version, the display name, the
 * command class to launch and the availability class for its button. Every sub-command list is a
 * new empty list and BuildOnlySubCommands is false, so only the single main command is declared.
 */
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using RenbeRia.Abstractions;
using System.Collections.Generic;

namespace mprTypeManager
{
    /// <summary>
    /// Provides information about the plugin
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
    {
        private static ModPlusConnector? _instance;

        /// <summary>Gets a singleton instance of the plug-in connector class</summary>
        public static ModPlusConnector Instance => _instance ??= new ModPlusConnector();

        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        public string AvailProductExternalVersion => "2024";

        public string Name => nameof(mprTypeManager);

        public string Price => "1";
        
        /// <summary>
        /// Holds the full name of Command as text, so renaming that class or its namespace means
        /// changing this string too.
        /// </summary>
        public string FullClassName => "mprTypeManager.Command";

        public bool CanAddToRibbon => true;

        public string ToolTipHelpImage => string.Empty;

        public List<string> SubPluginsNames => new List<string>();

        public List<string> SubHelpImages => new List<string>();

        public List<string> SubClassNames => new List<string>();

        /// <summary>
        /// Likewise holds the full name of CommandAvailability as text.
        /// </summary>
        public string AvailabilityClassName => "mprTypeManager.CommandAvailability";

        public List<string> AvailabilityClassNameForSubCommands => new List<string>();

        public bool BuildOnlySubCommands => false;
    }
}
