/*
 * Dialog listing worksheet names. Picking one enables OK and records its text as SelectedSheet. OK
 * and Cancel set DialogResult, which closes the window when it is shown modally.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ModPlusStyle.Controls;

namespace ModPlusAPI.Windows;

internal partial class WorkSheetSelectionWindow : ModPlusWindow
{
    public WorkSheetSelectionWindow(IEnumerable<string> worksheets)
    {
        InitializeComponent();
        LbWorksheets.ItemsSource = worksheets;
    }

    public string SelectedSheet { get; private set; }

    private void LbWorksheets_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        BtOk.IsEnabled = true;
        // Holds the last picked name even after Cancel, so callers should check DialogResult
        // before using it.
        SelectedSheet = LbWorksheets.SelectedItem.ToString();
    }

    private void BtOk_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void BtCancel_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
