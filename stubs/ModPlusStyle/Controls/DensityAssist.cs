// Stand-in of ModPlusStyle: the density of a control (how tight its margins are), kept as an attached value.
namespace ModPlusStyle.Controls
{
    using System.Windows;

    /// <summary>
    /// Плотность расположения элементов
    /// </summary>
    public static class DensityAssist
    {
        public static readonly DependencyProperty MarginProperty = DependencyProperty.RegisterAttached(
            "Margin", typeof(int), typeof(DensityAssist), new PropertyMetadata(0));

        public static int GetMargin(DependencyObject element) => (int)element.GetValue(MarginProperty);

        public static void SetMargin(DependencyObject element, int value) => element.SetValue(MarginProperty, value);
    }
}
