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
        /// No place in the UI or context menu and no view types are declared; IsAddingToMenuBySelf
        /// is false too.
        /// </summary>
        public RengaFunctionUILocation UiLocation => RengaFunctionUILocation.None;

        public RengaContextMenuShowCase ContextMenuShowCase => RengaContextMenuShowCase.None;

        public List<RengaViewType> ViewTypes => [];

        public bool IsAddingToMenuBySelf => false;
    }
}
