namespace dalnoRex.Views.Windows
{
    using System.Windows;
    using ModPlusAPI;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Interaction logic for ImportParametersWindow.xaml
    /// </summary>
    public partial class ImportParametersWindow 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportParametersWindow"/> class.
        /// </summary>
        /// <param name="familyName">Family name</param>
        public ImportParametersWindow(string familyName)
        {
            InitializeComponent();
            // The title reads "<localised label>: <family name>".
            Title = Language.GetItem("t183") + ": " + familyName;
        }

        private void Accept_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            // This closes the window with false, so the caller knows nothing should be imported.
            DialogResult = false;
        }
    }
}
