/*
 * Code-behind for a window shown as a dialog with a localized title; accept sets DialogResult to
 * true and cancel to false, which closes a window opened with ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusStyle.Controls;

namespace belviRex.View.Windows
{
    public partial class SelectLinkTypesWindow : ModPlusWindow
    {
        public SelectLinkTypesWindow()
        {
            InitializeComponent();

            Title = ModPlusAPI.Language.GetItem("t130");
        }

        private void BtAccept_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
