using System.Windows;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusStyle.Controls;

namespace fenlaLor.View.ExcelToView
{
    /// <summary>
    /// Interaction logic for AskOpenView.xaml
    /// </summary>
    public partial class AskOpenView
    {
        /// <summary>Initializes a new instance of the <see cref="AskOpenView"/> class.</summary>
        public AskOpenView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog return
        /// this value.
        /// </summary>
        private void BtYes_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtNo_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
