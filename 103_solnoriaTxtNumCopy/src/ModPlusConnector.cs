/*
 * Describes the nanoCAD plugin to the ModPlus host through one lazily created instance. It reports
 * the product, the name, the supported version and the full name of the command class the host
 * starts, which has to match the actual Command class. There are no subcommands, so each read of a
 * sub list returns a new empty list.
 */
namespace solnoriaTxtNumCopy
{
    using System.Collections.Generic;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;

    /// <summary>
    /// Класс, содержащий информацию о самом плагине
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin
    {
        /// <summary>
        /// Set by the ??= assignment on the first read of Instance, then reused.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Экземпляр коннектора
        /// </summary>
        public static ModPlusConnector Instance => _instance ??= new ModPlusConnector();

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.nanoCAD;

        /// <inheritdoc />
        public string Name => "solnoriaTxtNumCopy";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "26.0";

        /// <inheritdoc />
        public string FullClassName => "solnoriaTxtNumCopy.Command";

        /// <inheritdoc />
        public string Price => "1";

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
    }
}
