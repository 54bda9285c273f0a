using System.Collections.Generic;
using RenbeRia.Abstractions;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;

namespace mprViewColorOn3D
{
    /// <summary>
    /// ModPlus connector
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin, IModPlusPluginGeneral, IRibbonSettings
    {
        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;
        
        /// <inheritdoc />
        public string AvailProductExternalVersion => "2019";
        /// <inheritdoc />
        public string Name => "mprViewColorOn3D";

        /// <inheritdoc />
        public string Price { get => "1"; }

        /// <inheritdoc />
        public string FullClassName => "mprViewColorOn3D.Command";

        /// <inheritdoc />
        public bool CanAddToRibbon => true;

        /// <inheritdoc />
        public string ToolTipHelpImage { get; } = string.Empty;

        /// <inheritdoc />
        public List<string> SubPluginsNames => new List<string>();

        /// <inheritdoc />
        public List<string> SubHelpImages => new List<string>();

        /// <inheritdoc />
        public List<string> SubClassNames => new List<string>();

        /// <inheritdoc />
        public string AvailabilityClassName => "mprViewColorOn3D.CommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => new List<string>();

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
