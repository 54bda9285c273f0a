/*
 * Settings dialog whose buttons only set DialogResult. Setting it closes the modal window, and
 * ShowSettings treats true from Continue as acceptance and false or closing as cancellation.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusStyle.Controls;

namespace pelteTra
{
	/// <summary>
	/// Interaction logic for SettingsWindow.xaml
	/// </summary>
	public partial class SettingsWindow : ModPlusWindow
    {
		public SettingsWindow()
		{
			InitializeComponent();

			Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

		private void Cancel_OnClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void Continue_OnClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
