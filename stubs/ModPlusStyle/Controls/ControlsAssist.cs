// Stand-in of ModPlusStyle: the corner radius that a control's template takes, kept as an attached value.
namespace ModPlusStyle.Controls
{
    using System.Windows;

    /// <summary>
    /// Дополнительные свойства элементов управления
    /// </summary>
    public static class ControlsAssist
    {
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.RegisterAttached(
            "CornerRadius", typeof(CornerRadius), typeof(ControlsAssist),
            new FrameworkPropertyMetadata(new CornerRadius(0), FrameworkPropertyMetadataOptions.AffectsRender));

        public static CornerRadius GetCornerRadius(DependencyObject element) =>
            (CornerRadius)element.GetValue(CornerRadiusProperty);

        public static void SetCornerRadius(DependencyObject element, CornerRadius value) =>
            element.SetValue(CornerRadiusProperty, value);
    }
}
