/*
 * Describes the plugin to the ModPlus host: its name, price, the Renga version it needs, and a
 * root-level menu placement with no context-menu or view-type bindings. It also tells the host
 * that the host, not the plugin, adds the command to the menu. Other code reaches it through the
 * shared Instance.
 */
namespace mrFindAndReplace
{
    using System.Collections.Generic;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;

    /// <inheritdoc />
    public class ModPlusConnector : IModPlusPluginForRengaWithVersion
    {
        /// <summary>
        /// Backs Instance; created on first access, then reused by every later call.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Instance (singleton)
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.RengaAny;

        /// <inheritdoc />
        public string Name => "mrFindAndReplace";

        /// <inheritdoc />
        public string Price => "1";

        /// <inheritdoc />
        public string AvailRengaVersion => "7.4";

        /// <inheritdoc />
        public RengaFunctionUILocation UiLocation => RengaFunctionUILocation.Root;

        /// <inheritdoc />
        public RengaContextMenuShowCase ContextMenuShowCase => default;

        /// <inheritdoc />
        public List<RengaViewType> ViewTypes => new List<RengaViewType>();

        /// <inheritdoc />
        public bool IsAddingToMenuBySelf => false;
    }
}
