/*
 * Code-behind for the modeless main window. It applies the ModPlus style and language to its
 * resources and reapplies the style on theme change. On close it unsubscribes and disposes a
 * disposable data context. The palette-mode button checks that the pane is registered, closes the
 * window, and passes PanelRegistration.Show to RenbeRiaEvent.Run to show the dock pane instead.
 */
using System;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Windows;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle.Controls;

namespace mprFilterSelection.UI;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow
{
    /// <inheritdoc />
    public MainWindow()
    {
        InitializeComponent();
        WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        Language.SetLanguageProviderForResourceDictionary(Resources);
        Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        // ThemeChanged is a static event, so the handler is removed on close; otherwise the closed
        // window would stay referenced and keep being restyled.
        RenbeRia.ModPlus.ThemeChanged += ModPlusOnThemeChanged;
        Closed += OnClosed;
    }

    private void ModPlusOnThemeChanged(object sender, EventArgs e)
    {
        WindowHelpers.ChangeStyleForResourceDictionary(Resources);
    }

    /// <summary>
    /// Wrapped in SafeExecute so cleanup errors do not escape the Closed event; it also
    /// unsubscribes itself.
    /// </summary>
    private void OnClosed(object sender, EventArgs e) => SafeExecute.Execute(() =>
    {
        RenbeRia.ModPlus.ThemeChanged -= ModPlusOnThemeChanged;
        Closed -= OnClosed;
        if (DataContext is IDisposable disposable)
            disposable.Dispose();
    });

    private void PaletteModeButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            if (!PanelRegistration.IsRegistered)
            {
                MessageBox.Show(Language.GetCommonItem("panelNotRegistered"), MessageBoxIcon.Warning);
                return;
            }

            MessageBox.Show(Language.GetItem("t21"), MessageBoxIcon.Alert);
            Close();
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
