/*
 * Code-behind for a room numbering settings control that only builds its visual tree and passes
 * its resources to the ModPlus style and language helpers.
 */
namespace dorsaNix.View.Controls
{
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <inheritdoc cref="UserControl" />
    public partial class RoomNumberingSettingsControl
    {
        /// <summary>
        /// The <see cref="RoomNumberingSettingsControl"/> constructor
        /// </summary>
        public RoomNumberingSettingsControl()
        {
            InitializeComponent();
            // The helpers run after InitializeComponent, which loads the XAML resources they work
            // on.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);

            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
