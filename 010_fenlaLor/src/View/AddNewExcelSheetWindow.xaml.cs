/*
 * Code-behind for a dialog whose size-note group box the constructor flag shows or collapses, so
 * that it takes no layout space.
 */
namespace fenlaLor.View
{
    using System.Windows;
    using ModPlusStyle.Controls;

    /// <inheritdoc cref="ModPlusWindow"/>
    public partial class AddNewExcelSheetWindow
    {
        /// <inheritdoc />
        public AddNewExcelSheetWindow(bool showNoteAboutSizes)
        {
            InitializeComponent();
            GbNoteAboutSizes.Visibility = showNoteAboutSizes ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
