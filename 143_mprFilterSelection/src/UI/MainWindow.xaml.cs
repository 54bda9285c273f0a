/*
 * Code-behind for the modeless main window. It applies theme styles and language resources, titles
 * the window with the localised plugin name, and reapplies styles on theme changes until the
 * window closes. On close it detaches its handlers and disposes the DataContext. The palette-mode
 * button closes the window and hands work to the dockable panel instead.
 */
using ModPlusStyle.Controls;
using System;
using System.Windows;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Windows;
using ModPlusAPI.Windows.Helpers;

namespace mprFilterSelection.UI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the XAML resources exist to restyle.
            Resources.ChangeStyleForResourceDictionary();
            Resources.SetLanguageProviderForResourceDictionary();
            Title = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);
            // ThemeChanged is static and would keep this window referenced; OnClosed removes the
            // handler.
            RenbeRia.ModPlus.ThemeChanged += ModPlusOnThemeChanged;
            Closed += OnClosed;
        }

        private void ModPlusOnThemeChanged(object sender, EventArgs e)
        {
            Resources.ChangeStyleForResourceDictionary();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                RenbeRia.ModPlus.ThemeChanged -= ModPlusOnThemeChanged;
                Closed -= OnClosed;
                // Disposes the PanelContext that Command attached, if it is disposable.
                if (DataContext is IDisposable disposable)
                    disposable.Dispose();
            });
        }

        private void PaletteModeButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The pane exists only after App's first Idling registration, so the button warns
                // and stops until then.
                if (!PanelRegistration.IsRegistered)
                {
                    ModPlusAPI.Windows.MessageBox.Show(ModPlusAPI.Language.GetCommonItem("panelNotRegistered"), MessageBoxIcon.Warning);
                    return;
                }
                
                ModPlusAPI.Windows.MessageBox.Show(ModPlusAPI.Language.GetItem("t21"), MessageBoxIcon.Information);
                Close();

                // PanelRegistration.Show is passed to RenbeRiaEvent.Run after the window has
                // closed, with its own handler so panel errors are still reported.
                RenbeRia.RenbeRiaEvent.Run(() =>
                {
                    try
                    {
                        PanelRegistration.Show();
                    }
                    catch (Exception exception)
                    {
                        ExceptionBox.ShowInExceptionBox(exception);
                    }
                });
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }
    }
}
