/*
 * Code-behind for the dockable panel content. It applies theme and language resources and installs
 * them as Interop.Resources, so brush lookups use the panel's themed dictionary. Each time the
 * panel becomes visible it refreshes its PanelContext. On a theme change it restyles and asks the
 * context to rebuild its filter brushes.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using RenbeRia;
using mprFilterSelection.Contexts;

namespace mprFilterSelection.UI;

/// <summary>
/// Interaction logic for PanelControl.xaml
/// </summary>
public partial class PanelControl
{
    public PanelControl()
    {
        InitializeComponent();
        Resources.ChangeStyleForResourceDictionary();
        // Set after restyling so Interop.GetBrush resolves theme-specific brushes from this
        // dictionary.
        Interop.Resources = Resources;
        Resources.SetLanguageProviderForResourceDictionary();
        Resources.SetLanguageProviderForResourceDictionary("LangCommon");
        RenbeRia.ModPlus.ThemeChanged += ModPlusOnThemeChanged;
        IsVisibleChanged += OnIsVisibleChanged;
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is true && DataContext is PanelContext context)
            context.Refresh();
    }

    private void ModPlusOnThemeChanged(object sender, System.EventArgs e)
    {
        Resources.ChangeStyleForResourceDictionary();
        // Reassigned after restyling, then RefreshFilterBrushes lets items pick up brushes from
        // the new theme.
        Interop.Resources = Resources;
        if (DataContext is BaseContext context)
        {
            context.RefreshFilterBrushes();
        }
    }
}
