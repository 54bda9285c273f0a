/*
 * Code-behind for a XAML user control that only builds its visual tree and then passes its
 * resources to the ModPlus style and language helpers.
 */
namespace dorsaNix.View.Controls
{
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <inheritdoc cref="UserControl" />
    public partial class InitialCheckPartControl
    {
        /// <summary>
        /// The <see cref="InitialCheckPartControl"/> constructor
        /// </summary>
        public InitialCheckPartControl()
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
