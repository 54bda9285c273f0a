// Stand-in of ModPlusStyle: a window flag that keeps a maximized borderless window within the screen's work area.
namespace ModPlusStyle.Helpers
{
    using System.Windows;

    /// <summary>
    /// Вспомогательные свойства окон
    /// </summary>
    public static class ControlsHelper
    {
        public static readonly DependencyProperty FixMaximizedWindowProperty = DependencyProperty.RegisterAttached(
            "FixMaximizedWindow", typeof(bool), typeof(ControlsHelper),
            new PropertyMetadata(false, OnFixMaximizedWindowChanged));

        public static bool GetFixMaximizedWindow(DependencyObject element) =>
            (bool)element.GetValue(FixMaximizedWindowProperty);

        public static void SetFixMaximizedWindow(DependencyObject element, bool value) =>
            element.SetValue(FixMaximizedWindowProperty, value);

        private static void OnFixMaximizedWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Window window)
                return;
            if ((bool)e.NewValue)
            {
                window.MaxWidth = SystemParameters.WorkArea.Width;
                window.MaxHeight = SystemParameters.WorkArea.Height;
            }
            else
            {
                window.ClearValue(FrameworkElement.MaxWidthProperty);
                window.ClearValue(FrameworkElement.MaxHeightProperty);
            }
        }
    }
}
