/*
 * Code-behind for the distance dialog. It sets the title to this plugin's localized name number 2.
 * Accept sets DialogResult to true and Cancel sets it to false, which closes a window shown with
 * ShowDialog.
 */
namespace mprMEPAlign.Views
{
    using System.Windows;
    using ModPlusAPI;
    using ModPlusStyle.Controls;

    /// <summary>
    /// DistanceBetweenCurvesWindow.xaml
    /// </summary>
    public partial class DistanceBetweenMepCurvesWindow : ModPlusWindow
    {
        public DistanceBetweenMepCurvesWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance.Name, 2);
        }

        private void ButtonAccept_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
