/*
 * Code-behind for the palette control. On creation it applies the ModPlus window styles and
 * language providers to its resources, follows theme changes, and publishes itself as the static
 * Current instance.
 */
using ModPlusAPI.Windows.Helpers;

namespace belviRex.View.Controls
{
    /// <summary>
    /// Palette
    /// </summary>
    public partial class PaletteControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PaletteControl"/> class.
        /// </summary>
        public PaletteControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            // On a theme change the styles are reapplied, and the PaletteContext, when it is the
            // DataContext, refreshes its backgrounds.
            RenbeRia.ModPlus.ThemeChanged += ModPlusOnThemeChanged;
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");

            // Current refers to the most recently constructed palette.
            Current = this;
        }

        /// <summary>
        /// Ссылка на текущий экземпляр
        /// </summary>
        internal static PaletteControl Current { get; private set; }

        private void ModPlusOnThemeChanged(object sender, System.EventArgs e)
        {
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            (DataContext as PaletteContext)?.RefreshBackgrounds();
        }
    }
}
