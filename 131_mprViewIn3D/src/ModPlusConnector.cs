using System.Collections.Generic;
using RenbeRia.Abstractions;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;

namespace mprViewIn3D
{
    /// <inheritdoc />
    public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
    {
        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc cref="IModPlusPluginGeneral" />
        public string Name => "mprViewIn3D";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2023";

        /// <inheritdoc />
        public string FullClassName => "mprViewIn3D.Command";

        /// <inheritdoc />
        public string Price => "0";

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
        public string AvailabilityClassName => "mprViewIn3D.CommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => new List<string>();

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
