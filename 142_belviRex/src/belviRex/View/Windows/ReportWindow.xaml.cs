/*
 * Report window bound to a Report DataContext and tied to the Revit document that was active when
 * it opened. While a view of another document, or none, is active, the content grid is disabled.
 * The ViewActivated subscription is removed when the window closes. The tree views inside the grid
 * share one selection: choosing an item in one clears the others and stores the item in
 * Report.SelectedTreeItem.
 */
using belviRex.Models.Report;
using RenbeRia;
using ModPlusAPI;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace belviRex.View.Windows;

/// <summary>
/// Interaction logic for ReportWindow.xaml
/// </summary>
public partial class ReportWindow
{
    /// <summary>
    /// Only the hash code is kept; it is compared with each activated view's document to decide
    /// whether the content stays enabled.
    /// </summary>
    private readonly int _docHash;

    /// <summary>
    /// Create the <see cref="ReportWindow"/>
    /// </summary>
    public ReportWindow(bool checkState)
    {
        InitializeComponent();
        Title = checkState ? Language.GetItem("t128") : Language.GetItem("t79");
        _docHash = ModPlus.UiApplication.ActiveUIDocument.Document.GetHashCode();
        ModPlus.UiApplication.ViewActivated += UiApplicationOnViewActivated;
        Closed += (sender, args) => ModPlus.UiApplication.ViewActivated -= UiApplicationOnViewActivated;
    }

    private void UiApplicationOnViewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs e)
    {
        if (e.Document is null || _docHash != e.Document.GetHashCode())
        {
            GridContent.IsEnabled = false;
        }
        else
        {
            GridContent.IsEnabled = true;
        }
    }

    private void TreeView_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        foreach (var treeView in FindVisualChildren<TreeView>(GridContent))
        {
            if (treeView == sender)
            {
                ((Report)DataContext).SelectedTreeItem = treeView.SelectedItem;
            }
            else
            {
                // The handler is detached while another tree is cleared, because the clear raises
                // SelectedItemChanged and would otherwise run this method again for that tree.
                treeView.SelectedItemChanged -= TreeView_OnSelectedItemChanged;
                UnselectTreeViewItem(treeView);
                treeView.SelectedItemChanged += TreeView_OnSelectedItemChanged;
            }
        }
    }

    /// <summary>
    /// Depth-first walk of the visual tree that yields every descendant of type T, including
    /// matches nested inside other matches; the root itself is not tested.
    /// </summary>
    public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
    {
        if (depObj == null) yield break;
        if (depObj != null)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject ithChild = VisualTreeHelper.GetChild(depObj, i);
                var t = ithChild as T;
                if (t != null) yield return t;
                foreach (T childOfChild in FindVisualChildren<T>(ithChild)) yield return childOfChild;
            }
        }
    }


    private void UnselectTreeViewItem(TreeView pTreeView)
    {
        if (pTreeView.SelectedItem == null) return;

        // SelectedItem is a container only when the items themselves are TreeViewItem objects; for
        // bound data it is the data object.
        var treeViewItem = pTreeView.SelectedItem as TreeViewItem;
        if (treeViewItem != null)
        {
            treeViewItem.IsSelected = false;
        }
        else
        {
            // If the item is already selected and we try to unselect it
            if (pTreeView.ItemContainerGenerator.ContainerFromIndex(0) is TreeViewItem tvi)
            {
                tvi.IsSelected = true;
                tvi.IsSelected = false;
            }
        }
    }
}
