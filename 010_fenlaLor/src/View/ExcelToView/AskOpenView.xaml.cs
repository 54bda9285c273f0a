/*
 * Code-behind for a yes/no dialog. Each button sets DialogResult, which closes a window opened
 * with ShowDialog and returns true or false to the caller.
 */
namespace fenlaLor.View.ExcelToView
{
    using System.Windows;
    using ModPlusStyle.Controls;

    /// <inheritdoc cref="ModPlusWindow"/>
    public partial class AskOpenView
    {
        /// <inheritdoc />
        public AskOpenView()
        {
            InitializeComponent();
        }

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
