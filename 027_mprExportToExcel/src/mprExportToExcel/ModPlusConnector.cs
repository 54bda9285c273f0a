/*
 * Describes the plugin to its host: target product, name, command and availability class names,
 * and empty sub-command lists.
 */
using System;
using System.Collections.Generic;
using RenbeRia.Abstractions;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;

namespace mprExportToExcel
{
    public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
    {
        private static ModPlusConnector _instance;
        /// <summary>
        /// Created on first access and reused afterwards; Command passes it when reporting its
        /// start.
        /// </summary>
        public static ModPlusConnector Instance => _instance ??= new ModPlusConnector();

        public SupportedProduct SupportedProduct => SupportedProduct.Revit;
        public string Name => "mprExportToExcel";
        public string AvailProductExternalVersion => "2026";
        /// <summary>
        /// Class names here are plain strings, so renaming or moving Command or CommandAvailability
        /// must be matched by hand, as must AvailabilityClassName.
        /// </summary>
        public string FullClassName => "mprExportToExcel.Command";
        public string AppFullClassName => string.Empty;
        public Guid AddInId => Guid.Empty;
        public string Price => "0";
        public bool CanAddToRibbon => true;
        public string ToolTipHelpImage => string.Empty;

        /// <summary>
        /// Each get returns a new empty list.
        /// </summary>
        public List<string> SubPluginsNames => new List<string>();
        public List<string> SubHelpImages => new List<string>();
        public List<string> SubClassNames => new List<string>();
        public string AvailabilityClassName => "mprExportToExcel.CommandAvailability";
        public List<string> AvailabilityClassNameForSubCommands => new List<string>();
        public bool BuildOnlySubCommands => false;
    }
}
