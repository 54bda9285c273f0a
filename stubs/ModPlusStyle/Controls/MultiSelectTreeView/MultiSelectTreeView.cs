// Stand-in of ModPlusStyle: a tree view whose items and selected items the add-ins bind; a plain WPF tree view here,
// whose selected items are its one selected item.
namespace ModPlusStyle.Controls.MultiSelectTreeView
{
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Дерево с множественным выбором
    /// </summary>
    public class MultiSelectTreeView : TreeView
    {
        /// <summary>
        /// Выбранные элементы (здесь, как у простого дерева, один выбранный элемент)
        /// </summary>
        public IList SelectedItems { get; } = new ObservableCollection<object>();

        /// <inheritdoc />
        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            SelectedItems.Clear();
            if (e.NewValue != null)
                SelectedItems.Add(e.NewValue);
        }
    }
}
