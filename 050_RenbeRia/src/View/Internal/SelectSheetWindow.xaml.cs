/*
 * Modal dialog that lists the given sheets for multiple selection and returns DialogResult true on
 * Accept or false on Cancel. A selection handler keeps the Accept button in step with whether any
 * sheet is selected.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RenbeRia.Models.Internal;
using ModPlusAPI;

namespace RenbeRia.View.Internal
{
    /// <summary>Interaction logic for SelectSheetWindow.xaml</summary>
    internal partial class SelectSheetWindow
    {
        /// <summary>Initializes a new instance of the <see cref="SelectSheetWindow" /> class.</summary>
        /// <param name="sheets">The sheets.</param>
        public SelectSheetWindow(IEnumerable<Sheet> sheets)
        {
            InitializeComponent();
            Title = ModPlusAPI.Language.GetItem("RevitDlls", "tcm4");
            LbSheets.ItemsSource = sheets;
        }

        private void BtAccept_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void LbSheets_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Counts all selected items, so Accept stays on while any sheet remains selected:
            // going from 2 to 1 keeps it enabled, and going from 1 to 0 disables it.
            BtAccept.IsEnabled = LbSheets.SelectedItems.Count > 0;
        }
    }
}
