using System.Windows;
using System.Windows.Controls;
#if NANOCAD
using HostMgd.EditorInput;
#else
using Autodesk.AutoCAD.EditorInput;
#endif
using ModPlusAPI;
using ModPlusAPI.Windows;
#if NANOCAD
using solnoriaSlope.Enum;
using solnoriaSlope.Model;
using solnoriaSlope.Utils;
using ColorDialog = HostMgd.Windows.ColorDialog;
#else
using mpSlope.Enum;
using mpSlope.Model;
using mpSlope.Utils;
using ColorDialog = Autodesk.AutoCAD.Windows.ColorDialog;
#endif

#if NANOCAD
namespace solnoriaSlope.Settings
#else
namespace mpSlope.Settings
#endif
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow
    {
        public SettingsWindow()
        {
            // The DataContext is set before InitializeComponent so bindings resolve against the
            // view model on first load.
            DataContext = new SettingsViewModel(ModPlusConnector.Instance, this);
            InitializeComponent();

            Title = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                // Setting DialogResult closes the window and returns the value from ShowDialog.
                DialogResult = false;
            });
        }

        private void Continue_OnClick(object sender, RoutedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                DialogResult = true;
            });
        }

        /// <summary>
        /// Picks the colour that the button's tag names (the main or the secondary lines') in the host's colour
        /// dialog, starting from the current one; a new ColorData is stored, which refreshes the button's brush.
        /// </summary>
        private void LineColor_OnClick(object sender, RoutedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                if (DataContext is not SettingsViewModel { Configuration: { } configuration })
                    return;

                var isMainLineColor = Equals(((FrameworkElement)sender).Tag, nameof(PatternSettings.MainLineColor));
                var colorData = isMainLineColor ? configuration.MainLineColor : configuration.SecondaryLineColor;
                var colorDialog = new ColorDialog { Color = colorData.GetColor(), IncludeByBlockByLayer = true };
                if (colorDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                if (isMainLineColor)
                    configuration.MainLineColor = new ColorData(colorDialog.Color);
                else
                    configuration.SecondaryLineColor = new ColorData(colorDialog.Color);
            });
        }

        private void PatternTypeComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                // SelectionChanged may fire before a configuration is selected, so a null
                // configuration leaves the preview unchanged.
                if (DataContext is SettingsViewModel vm)
                {
                    if (vm.Configuration is not null)
                    {
                        // Preview resources are keyed by the PatternType name, so renaming an enum
                        // member needs a matching resource key; a missing key gives null and
                        // clears the preview.
                        var res = TryFindResource(vm.Configuration.PatternType.ToString()) as FrameworkElement;
                        TypePreviewViewbox.Child = res;
                    }
                }
            });
        }
    }
}
