/*
 * Describes the plugin to ModPlusAPI: a Revit plugin named after its namespace, with Command as
 * the entry class and CommandAvailability as its availability check, and no sub-commands,
 * sub-plugins or help images. Each list property builds a new empty list on every read, so changes
 * made to a returned list are not kept.
 */
namespace norroLio
{
    using System.Collections.Generic;
    using RenbeRia.Abstractions;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;

    /// <inheritdoc />
    public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
    {
        /// <summary>
        /// Backing field for Instance, filled on the first read and reused after that.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Gets the instance
        /// </summary>
        public static ModPlusConnector Instance => _instance ??= new ModPlusConnector();

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc />
        public string Name => nameof(norroLio);

        /// <inheritdoc />
        public string Price => "1";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2022";

        /// <inheritdoc />
        public string FullClassName => $"{nameof(norroLio)}.{nameof(Command)}";

        /// <inheritdoc />
        public bool CanAddToRibbon => true;

        /// <inheritdoc />
        public string ToolTipHelpImage => string.Empty;

        /// <inheritdoc />
        public List<string> SubPluginsNames => new ();

        /// <inheritdoc />
        public List<string> SubHelpImages => new ();

        /// <inheritdoc />
        public List<string> SubClassNames => new ();

        /// <inheritdoc />
        public string AvailabilityClassName => $"{nameof(norroLio)}.{nameof(CommandAvailability)}";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => new ();

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
