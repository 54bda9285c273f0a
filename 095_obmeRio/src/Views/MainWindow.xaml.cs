/*
 * Code-behind of the main window. It hides the type and instance workset columns when the bound
 * context is not workshared, and it makes a checkbox click in the links grid apply to every
 * selected row. It also starts editing a cell when the cell is selected and toggles the header
 * checkbox by hand. Typed or pasted characters in the workset name prefix are checked with
 * WorksetHelper.
 */
using obmeRio.ViewModels;
using obmeRio.Models;
using ModPlusAPI;
using obmeRio.Helpers;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ModPlusAPI.Abstractions;
using ModPlusStyle.Controls;

namespace obmeRio.Views;

public partial class MainWindow : ModPlusWindow
{
    public MainWindow()
    {
        InitializeComponent();
        Title = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);
        // Column visibility is set only when a MainWindowContext is assigned, which Command does
        // after this constructor.
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is MainWindowContext mainWindowContext)
        {
            var worksetColumnsVisibility = mainWindowContext.IsWorkshared ? Visibility.Visible : Visibility.Collapsed;
#pragma warning disable CS8524
            TypeWorksetColumn.Visibility = worksetColumnsVisibility;
            InstanceWorksetColumn.Visibility = worksetColumnsVisibility;
#pragma warning restore CS8524
        }
    }

    private void CheckBox_Click(object sender, RoutedEventArgs e)
    {
        // Acts only when the clicked row is part of the selection, and then copies that row's new
        // value to every selected row.
        if (sender is not CheckBox checkBox ||
            checkBox.DataContext is not LinkItem targetLink ||
            LinksDataGrid.SelectedItems.OfType<LinkItem>().ToList() is not { } selectedLinks ||
            !selectedLinks.Contains(targetLink))
        {
            return;
        }

        var newValue = targetLink.IsSelected;
        foreach (var selectedLink in selectedLinks)
        {
            selectedLink.IsSelected = newValue;
        }
    }

    private void CheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not CheckBox checkBox ||
            checkBox.DataContext is not LinkItem targetLink ||
            LinksDataGrid.SelectedItems.OfType<LinkItem>().ToList() is not { } selectedLinks)
        {
            return;
        }

        // A click on the checkbox of an unselected row first makes that row the only selection, so
        // the toggle changes just that row.
        if (!selectedLinks.Contains(targetLink))
        {
            LinksDataGrid.SelectedItem = targetLink;
            selectedLinks.Clear();
            selectedLinks.Add(targetLink);
        }

        var newValue = !targetLink.IsSelected;
        foreach (var selectedLink in selectedLinks)
            selectedLink.IsSelected = newValue;
        // Marked handled so the checkbox's own mouse handling does not toggle it a second time
        // after this manual flip.
        e.Handled = true;
    }

    private void HeaderCheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not CheckBox ch)
            return;

        // Null counts as checked, so checked or indeterminate both become unchecked, and unchecked
        // becomes checked.
        var curValue = ch.IsChecked != false;
        ch.IsChecked = !curValue;
        e.Handled = true;
    }

    private void DataGridCell_Selected(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is DataGridCell cell &&
            cell.IsEditing is false &&
            cell.IsReadOnly is false)
        {
            // Cells in the first column are skipped, so selecting one of them does not start an
            // edit.
            if (LinksDataGrid.Columns.IndexOf(cell.Column) == 0)
                return;

            LinksDataGrid.BeginEdit(e);
        }
    }

    private void WorksetNamePrefix_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        e.Handled = e.Text.Any(character => !WorksetHelper.IsCharacterAllowed(character));
    }

    private void WorksetNamePrefix_OnPasting(object? sender, DataObjectPastingEventArgs e)
    {
        if (e.DataObject.GetDataPresent(typeof(string)))
        {
            var text = (string?)e.DataObject.GetData(typeof(string));
            // Pasted text that has any disallowed character is rejected whole instead of being
            // filtered.
            if (text is not null && text.Any(character => !WorksetHelper.IsCharacterAllowed(character)))
            {
                e.CancelCommand();
            }
        }
        else
        {
            // If it’s not text/string, cancel
            e.CancelCommand();
        }
    }
}
