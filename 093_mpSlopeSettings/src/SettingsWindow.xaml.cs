/*
 * Code-behind for the settings dialog: it attaches a SettingsViewModel, closes with a true or
 * false DialogResult from the two buttons, and swaps the preview picture when the pattern type
 * changes.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows;

namespace mpSlope.Settings
{
    public partial class SettingsWindow
    {
        /// <summary>
        /// Settings
        /// </summary>
        public SettingsWindow()
        {
            // The data context is set before InitializeComponent so bindings find the view model
            // while the XAML loads.
            DataContext = new SettingsViewModel(ModPlusConnector.Instance, this);
            InitializeComponent();

            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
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
                if (!(DataContext is SettingsViewModel vm) || vm.Configuration == null)
                    return;

                // The resource key is the enum member's name; if TryFindResource finds nothing it
                // returns null, the cast still passes, and the preview box is emptied.
                var typePreview = (FrameworkElement)TryFindResource(vm.Configuration.PatternType.ToString());
                TypePreviewViewbox.Child = typePreview;
            });
        }
    }
}
