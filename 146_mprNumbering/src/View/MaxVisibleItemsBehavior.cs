using System;
using System.Windows;
using System.Windows.Controls;
using ModPlus.Xaml.Behaviors;

namespace mprNumbering.View;

/// <summary>
/// Поведение для ограничения максимально видимых элементов
/// </summary>
public class MaxVisibleItemsBehavior : Behavior<ListBox>
{
    /// <summary>
    /// Максимальное количество видимых элементов в списке.
    /// </summary>
    /// <remarks>
    /// Используется в поведении <see cref="MaxVisibleItemsBehavior"/>, чтобы регулировать высоту контрола,
    /// так чтобы отображалось не более указанного количества элементов.
    /// </remarks>
    /// <example>
    /// Пример использования:
    /// <code language="xml">
    /// <ListBox ItemsSource="{Binding Items}">
    ///     <i:Interaction.Behaviors>
    ///         <local:MaxVisibleItemsBehavior MaxVisibleItems="3" />
    ///     </i:Interaction.Behaviors>
    /// </ListBox>
    /// </code>
    /// </example>
    public static readonly DependencyProperty MaxVisibleItemsProperty =
        DependencyProperty.Register(nameof(MaxVisibleItems), typeof(int), typeof(MaxVisibleItemsBehavior),
            new PropertyMetadata(3));

    /// <summary>
    /// Максимальное количество видимых элементов в списке.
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
        // Runs on every layout pass, because item height is known only after the containers are
        // rendered.
        AssociatedObject.LayoutUpdated += OnLayoutUpdated;
    }

    /// <inheritdoc />
    protected override void OnDetaching()
    {
        // Unsubscribes so the detached ListBox does not keep calling into this behaviour.
        AssociatedObject.LayoutUpdated -= OnLayoutUpdated;
        base.OnDetaching();
    }

    private void OnLayoutUpdated(object? sender, EventArgs e)
    {
        var listBox = AssociatedObject;
        // With no items, or no rendered first container, there is nothing to measure yet, so the
        // next layout pass tries again.
        if (listBox is null || listBox.Items.Count == 0)
            return;

        var firstItemContainer = listBox.ItemContainerGenerator.ContainerFromIndex(0) as FrameworkElement;
        if (firstItemContainer is null || firstItemContainer.ActualHeight <= 0)
            return;

        // The first item sets the height for all items, so items of different heights are not
        // measured.
        var itemHeight = firstItemContainer.ActualHeight + firstItemContainer.Margin.Top + firstItemContainer.Margin.Bottom;

        // Example: items of 20 with 2+2 margin, MaxVisibleItems 3, padding 1+1, border 1+1 gives
        // 24*3+4 = 76.
        var fixedHeight =
            itemHeight * MaxVisibleItems
            + listBox.Padding.Top
            + listBox.Padding.Bottom
            + listBox.BorderThickness.Top
            + listBox.BorderThickness.Bottom;

        // MaxHeight is set only when it differs by more than half a pixel, which stops it being
        // reset on every layout pass.
        if (Math.Abs(listBox.MaxHeight - fixedHeight) > 0.5)
            listBox.MaxHeight = fixedHeight;
    }
}
