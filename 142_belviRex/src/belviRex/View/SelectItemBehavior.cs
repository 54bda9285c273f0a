/*
 * Marks the enclosing tree node, list item or grid row as selected whenever the attached element
 * gets focus, so clicking or tabbing into a control inside an item also selects that item. Both
 * focus handlers call the same lookup.
 */
extern alias Behaviors;
namespace belviRex.View
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ModPlusAPI.Windows.Helpers;
    using Behaviors::ModPlus.Xaml.Behaviors;

    public class SelectItemBehavior : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.GotFocus += AssociatedObjectOnGotFocus;
            AssociatedObject.GotKeyboardFocus += AssociatedObjectOnGotKeyboardFocus;
        }

        private void AssociatedObjectOnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SearchAndFocusListBoxItem();
        }

        private void AssociatedObjectOnGotFocus(object sender, RoutedEventArgs e)
        {
            SearchAndFocusListBoxItem();
        }

        private void SearchAndFocusListBoxItem()
        {
            // The order sets priority: a TreeViewItem ancestor wins even if a ListBoxItem or
            // DataGridRow sits closer, then ListBoxItem, then DataGridRow. Only the first
            // container type found is selected, and nothing happens when none is found.
            if (VisualTreeHelpers.TryFindParent<TreeViewItem>(AssociatedObject) is { } treeViewItem)
            {
                treeViewItem.IsSelected = true;
            }
            else if (VisualTreeHelpers.TryFindParent<ListBoxItem>(AssociatedObject) is { } listBoxItem)
            {
                listBoxItem.IsSelected = true;
            }
            else if (VisualTreeHelpers.TryFindParent<DataGridRow>(AssociatedObject) is { } dataGridRow)
            {
                dataGridRow.IsSelected = true;
            }
        }
    }
}
