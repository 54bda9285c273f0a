/*
 * Describes the plugin to ModPlus. It is a free Revit plugin named mibeBex, for the 2022 version,
 * whose command class is mibeBex.Command and whose availability check is
 * mibeBex.CommandAvailability. It can be added to the ribbon and has no sub-commands or help
 * images.
 */
using System.Collections.Generic;
using ModPlusAPI.Enums;
using RenbeRia.Abstractions;

#pragma warning disable 1591
namespace mibeBex
{
    public class ModPlusConnector : ModPlusAPI.Abstractions.IModPlusPlugin, IRibbonSettings
    {
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;
        public string Name => "mibeBex";
        public string Price => "0";
        public string AvailProductExternalVersion => "2022";
        public string FullClassName => "mibeBex.Command";
        public bool CanAddToRibbon => true;
        public string ToolTipHelpImage => string.Empty;
        /// <summary>
        /// Each read of these list properties builds a new empty list.
        /// </summary>
        public List<string> SubPluginsNames => new List<string>();
        public List<string> SubHelpImages => new List<string>();

        public List<string> SubClassNames => new List<string>();
        public string AvailabilityClassName => "mibeBex.CommandAvailability";
        public List<string> AvailabilityClassNameForSubCommands => new List<string>();
        public bool BuildOnlySubCommands => false;
    }
}
