// Stand-in of ModPlusStyle: the padding of a list box's items, set on the list box and given to each item container.
namespace ModPlusStyle.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Дополнительные свойства списка
    /// </summary>
    public static class ListBoxAssist
    {
        public static readonly DependencyProperty ListBoxItemPaddingProperty = DependencyProperty.RegisterAttached(
            "ListBoxItemPadding", typeof(Thickness), typeof(ListBoxAssist),
            new PropertyMetadata(default(Thickness), OnListBoxItemPaddingChanged));

        public static Thickness GetListBoxItemPadding(DependencyObject element) =>
            (Thickness)element.GetValue(ListBoxItemPaddingProperty);

        public static void SetListBoxItemPadding(DependencyObject element, Thickness value) =>
            element.SetValue(ListBoxItemPaddingProperty, value);

        private static void OnListBoxItemPaddingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ListBox listBox)
                return;
            var style = new Style(typeof(ListBoxItem), listBox.ItemContainerStyle);
            style.Setters.Add(new Setter(Control.PaddingProperty, e.NewValue));
            listBox.ItemContainerStyle = style;
        }
    }
}
