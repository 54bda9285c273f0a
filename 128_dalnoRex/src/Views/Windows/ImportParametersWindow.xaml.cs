/*
 * Code-behind for a dialog whose title is a localized text plus the family name. Accept and Cancel
 * set DialogResult to true or false, which closes the window when it is shown with ShowDialog.
 */
using System.Windows;
using ModPlusAPI;

namespace dalnoRex.Views.Windows
{
    /// <summary>
    /// Логика взаимодействия для ImportParametersWindow.xaml
    /// </summary>
    public partial class ImportParametersWindow
    {
        public ImportParametersWindow(string familyName)
        {
            InitializeComponent();
            Title = Language.GetItem("t183") + ": " + familyName;
        }

        private void Accept_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
