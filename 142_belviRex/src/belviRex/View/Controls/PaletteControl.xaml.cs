/*
 * Sets up the palette's resources by applying the platform window style and the language
 * providers, including LangCommon. Each ModPlus theme change re-applies the style and refreshes
 * the backgrounds of a PaletteContext data context.
 */
using System;
using Platform = ModPlusAPI.Windows.Helpers.WindowHelpers;

namespace belviRex.View.Controls
{
    /// <summary>
    /// Interaction logic for PaletteControl.xaml
    /// </summary>
    public partial class PaletteControl
    {
        public PaletteControl()
        {
            InitializeComponent();
            Platform.ChangeStyleForResourceDictionary(Resources);
            RenbeRia.ModPlus.ThemeChanged += ModPlusOnThemeChanged;
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
            // Every new instance replaces Current, so it points to the palette constructed most
            // recently.
            Current = this;
        }

        internal static PaletteControl? Current { get; private set; }

        private void ModPlusOnThemeChanged(object? sender, EventArgs e)
        {
            Platform.ChangeStyleForResourceDictionary(Resources);
            if (DataContext is PaletteContext paletteContext)
                paletteContext.RefreshBackgrounds();
        }
    }
}
