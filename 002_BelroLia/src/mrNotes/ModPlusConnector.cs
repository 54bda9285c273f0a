using System.Collections.Generic;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;

namespace mrNotes
{
    /// <summary>
    /// Plugin metadata read by ModPlus; Instance is made lazily on first use.
    /// </summary>
    public class ModPlusConnector : IModPlusPluginForRengaWithVersion
    {
        private static ModPlusConnector _instance;

        public static ModPlusConnector Instance => _instance ??= new ModPlusConnector();

        public SupportedProduct SupportedProduct => SupportedProduct.Renga;

        public string Name => "mrNotes";

        public string Price => "1";

        public string AvailRengaVersion => "9.0";

        /// <summary>
        /// The command stands in the root of the plug-ins' menu; no context menu and no view types are declared.
        /// </summary>
        public RengaFunctionUILocation UiLocation => RengaFunctionUILocation.Root;

        public RengaContextMenuShowCase ContextMenuShowCase => RengaContextMenuShowCase.None;

        public List<RengaViewType> ViewTypes => [];

        public bool IsAddingToMenuBySelf => false;
    }
}
