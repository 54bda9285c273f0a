// Stand-in of GongSolutions DragDrop: works out the target item, collection, insert index and position
// of a drag over an items control.
#if GONG_ORIGINAL
namespace GongSolutions.Wpf.DragDrop
#else
namespace ModPlus.GongSolutions.Wpf.DragDrop
#endif
{
    using System;
    using System.Collections;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <inheritdoc cref="IDropInfo"/>
    internal sealed class DropInfo : IDropInfo
    {
        public DropInfo(UIElement visualTarget, DragEventArgs e, DragInfo dragInfo)
        {
            VisualTarget = visualTarget;
            DragInfo = dragInfo;
            Data = dragInfo != null ? dragInfo.Data : e.Data;

            if (visualTarget is not ItemsControl itemsControl)
                return;

            var hit = visualTarget.InputHitTest(e.GetPosition(visualTarget)) as DependencyObject;
            var container = hit == null ? null : FindContainer(itemsControl, hit);
            if (container == null)
            {
                TargetCollection = itemsControl.ItemsSource ?? itemsControl.Items;
                InsertIndex = itemsControl.Items.Count;
                return;
            }

            var owner = ItemsControl.ItemsControlFromItemContainer(container) ?? itemsControl;
            TargetContainer = container;
            TargetItem = owner.ItemContainerGenerator.ItemFromContainer(container);
            TargetCollection = owner.ItemsSource ?? owner.Items;
            var index = owner.ItemContainerGenerator.IndexFromContainer(container);

            var y = e.GetPosition(container).Y;
            var height = container.RenderSize.Height;
            var after = y > height / 2;
            InsertPosition = after ? RelativeInsertPosition.AfterTargetItem : RelativeInsertPosition.BeforeTargetItem;
            if (y > height / 4 && y < height * 3 / 4)
                InsertPosition |= RelativeInsertPosition.TargetItemCenter;
            InsertIndex = after ? index + 1 : index;
        }

        public object Data { get; }

        public IDragInfo DragInfo { get; }

        public UIElement VisualTarget { get; }

        public object TargetItem { get; }

        /// <summary>
        /// The item container under the pointer, or null
        /// </summary>
        public FrameworkElement TargetContainer { get; }

        public IEnumerable TargetCollection { get; }

        public int InsertIndex { get; }

        public RelativeInsertPosition InsertPosition { get; }

        public Type DropTargetAdorner { get; set; }

        public DragDropEffects Effects { get; set; } = DragDropEffects.None;

        /// <summary>
        /// The innermost item container of <paramref name="itemsControl"/> (or of its nested items
        /// controls, as in a tree) that holds <paramref name="element"/>
        /// </summary>
        private static FrameworkElement FindContainer(ItemsControl itemsControl, DependencyObject element)
        {
            for (var current = element; current != null && current != itemsControl; current = GetParent(current))
            {
                if (current is FrameworkElement fe && ItemsControl.ItemsControlFromItemContainer(fe) is { } owner
                    && owner.ItemContainerGenerator.ItemFromContainer(fe) != DependencyProperty.UnsetValue)
                    return fe;
            }

            return null;
        }

        private static DependencyObject GetParent(DependencyObject element) =>
            element is Visual or System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);
    }
}
