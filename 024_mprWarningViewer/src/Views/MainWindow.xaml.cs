/*
 * Code-behind for the main window: it sets the localized plugin title, lets its buttons open or
 * close the settings and filter flyouts, and shows a notification when an exclusion is added.
 */
using System.Windows;
using ModPlusAPI;
using ModPlusStyle.Controls;

namespace mprWarningViewer.Views
{
    public partial class MainWindow
    {
        public MainWindow()
        {
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);

            InitializeComponent();
        }

        /// <summary>
        /// Each click inverts IsOpen, so the same button both opens and closes its flyout.
        /// </summary>
        private void Settings_OnClick(object sender, RoutedEventArgs e) => FlyoutSettings.IsOpen = !FlyoutSettings.IsOpen;

        private void Filters_OnClick(object sender, RoutedEventArgs e) => FlyoutFilters.IsOpen = !FlyoutFilters.IsOpen;

        private void AddException_OnClick(object sender, RoutedEventArgs e) => 
            ShowNotification(Language.GetItem("t30"), NotificationPosition.BottomRight, 1000); 
    }
}
