using ModPlusStyle.Controls;

namespace fenlaLor.View
{
    /// <summary>Interaction logic for AddNewExcelSheetWindow.xaml</summary>
    public partial class AddNewExcelSheetWindow
    {
        /// <summary>Initializes a new instance of the <see cref="AddNewExcelSheetWindow"/> class.</summary>
        /// <param name="showNoteAboutSizes">Show note about row and column sizes</param>
        public AddNewExcelSheetWindow(bool showNoteAboutSizes)
        {
            // The named elements exist only after InitializeComponent, so the visibility must be
            // set after it.
            InitializeComponent();

            // Collapsed also removes the group box from layout, not just hiding it.
            GbNoteAboutSizes.Visibility = showNoteAboutSizes ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
    }
}
