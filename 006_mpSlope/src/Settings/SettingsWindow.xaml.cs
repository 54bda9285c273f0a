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
using solnoriaSlope.Utils;
#else
using mpSlope.Enum;
using mpSlope.Utils;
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
