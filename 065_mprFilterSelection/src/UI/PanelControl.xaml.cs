/*
 * Code-behind for the dock-pane content. It styles and localizes its resources and publishes them
 * as Interop.Resources, so brush lookups use the pane's theme. It refreshes its PanelContext
 * whenever the pane becomes visible. On theme change it restyles, republishes the resources and
 * has the context recompute filter brushes.
 */
using System;
using System.Windows;
using RenbeRia;
using ModPlusAPI.Windows.Helpers;
using mprFilterSelection.Contexts;

namespace mprFilterSelection.UI
{
    /// <summary>
    /// Interaction logic for PanelControl.xaml
    /// </summary>
    public partial class PanelControl
    {
        /// <inheritdoc />
        public PanelControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            // Replacing Interop.Resources means GetBrush reads this control's styled dictionary
            // instead of building its own.
            Interop.Resources = Resources;
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
            RenbeRia.ModPlus.ThemeChanged += ModPlusOnThemeChanged;
            IsVisibleChanged += OnIsVisibleChanged;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is true && DataContext is PanelContext context)
                context.Refresh();
        }

        private void ModPlusOnThemeChanged(object sender, EventArgs e)
        {
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Interop.Resources = Resources;
            if (DataContext is BaseContext baseContext)
                baseContext.RefreshFilterBrushes();
        }
    }
}
