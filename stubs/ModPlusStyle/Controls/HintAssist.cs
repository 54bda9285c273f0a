// Stand-in of ModPlusStyle: the hint that an empty input box shows, kept as an attached value.
namespace ModPlusStyle.Controls
{
    using System.Windows;

    /// <summary>
    /// Подсказка в поле ввода
    /// </summary>
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null));

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);
    }
}
