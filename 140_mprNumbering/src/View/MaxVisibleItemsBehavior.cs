/*
 * Attached behavior that caps a ListBox's MaxHeight, so at most MaxVisibleItems rows show before
 * scrolling; the default is three. While attached, it recomputes the cap on every LayoutUpdated
 * from the first item's measured height, so all rows are taken to be as tall as the first.
 */
namespace mprNumbering.View
{
    using System;
    using ModPlus.Xaml.Behaviors;
    using System.Windows.Controls;
    using System.Windows;

    /// <summary>
    /// Limit the maximum list height by a specified number of visible elements
    /// </summary>
    public class MaxVisibleItemsBehavior : Behavior<ListBox>
    {
        /// <summary>
        /// Maximum number of visible items
        /// </summary>
        public static readonly DependencyProperty MaxVisibleItemsProperty =
            DependencyProperty.Register(
                nameof(MaxVisibleItems),
                typeof(int),
                typeof(MaxVisibleItemsBehavior),
                new PropertyMetadata(3));

        /// <summary>
        /// Maximum number of visible items
        /// </summary>
        public int MaxVisibleItems
        {
            get => (int)GetValue(MaxVisibleItemsProperty);
            set => SetValue(MaxVisibleItemsProperty, value);
        }

        /// <inheritdoc />
        protected override void OnAttached()
        {
            base.OnAttached();
            // LayoutUpdated fires after each layout pass, so the cap follows changes to items or
            // templates; OnDetaching removes the handler.
            AssociatedObject.LayoutUpdated += OnLayoutUpdated;
        }

        /// <inheritdoc />
        protected override void OnDetaching()
        {
            AssociatedObject.LayoutUpdated -= OnLayoutUpdated;
            base.OnDetaching();
        }

        private void OnLayoutUpdated(object? sender, EventArgs e)
        {
            var listBox = AssociatedObject;
            if (listBox is null || listBox.Items.Count == 0)
                return;

            // Until the first container exists and has been measured there is nothing to size
            // from, so the cap is left unchanged.
            if (listBox.ItemContainerGenerator.ContainerFromIndex(0) is not FrameworkElement firstItem ||
                firstItem.ActualHeight <= 0)
                return;

            var itemHeight = firstItem.ActualHeight + firstItem.Margin.Top + firstItem.Margin.Bottom;
            // Example: a 20 px item with 2 px top and bottom margins is 24 px, and three of them
            // with 1 px padding and border on each side give 72+2+2 = 76.
            double newMaxHeight = itemHeight * MaxVisibleItems +
                                  listBox.Padding.Top + listBox.Padding.Bottom +
                                  listBox.BorderThickness.Top + listBox.BorderThickness.Bottom;

            // Setting MaxHeight causes another layout pass; the 0.5 tolerance avoids rewriting a
            // near-equal value over and over on rounding.
            if (Math.Abs(listBox.MaxHeight - newMaxHeight) > 0.5)
                listBox.MaxHeight = newMaxHeight;
        }
    }
}
