/*
 * Settings dialog whose title is the common language item "settings". The OK button only closes
 * the window.
 */
using System.Windows;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle.Controls;

namespace mprVisibility.UI
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : ModPlusWindow
    {
        public SettingsWindow()
        {
            InitializeComponent();

            Title = ModPlusAPI.Language.GetCommonItem("settings");
        }

        private void OK_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
