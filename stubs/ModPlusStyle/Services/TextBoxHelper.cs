// Stand-in of ModPlusStyle: attached options of a text box (a watermark, a clear button, select-all on focus).
namespace ModPlusStyle.Services
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Дополнительные свойства текстового поля
    /// </summary>
    public static class TextBoxHelper
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached(
            "Watermark", typeof(string), typeof(TextBoxHelper), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ClearTextButtonProperty = DependencyProperty.RegisterAttached(
            "ClearTextButton", typeof(bool), typeof(TextBoxHelper), new PropertyMetadata(false));

        public static readonly DependencyProperty SelectAllOnFocusProperty = DependencyProperty.RegisterAttached(
            "SelectAllOnFocus", typeof(bool), typeof(TextBoxHelper), new PropertyMetadata(false, OnSelectAllOnFocusChanged));

        public static string GetWatermark(DependencyObject element) => (string)element.GetValue(WatermarkProperty);

        public static void SetWatermark(DependencyObject element, string value) => element.SetValue(WatermarkProperty, value);

        public static bool GetClearTextButton(DependencyObject element) => (bool)element.GetValue(ClearTextButtonProperty);

        public static void SetClearTextButton(DependencyObject element, bool value) =>
            element.SetValue(ClearTextButtonProperty, value);

        public static bool GetSelectAllOnFocus(DependencyObject element) => (bool)element.GetValue(SelectAllOnFocusProperty);

        public static void SetSelectAllOnFocus(DependencyObject element, bool value) =>
            element.SetValue(SelectAllOnFocusProperty, value);

        private static void OnSelectAllOnFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBox textBox)
                return;
            textBox.GotKeyboardFocus -= SelectAll;
            if ((bool)e.NewValue)
                textBox.GotKeyboardFocus += SelectAll;
        }

        private static void SelectAll(object sender, KeyboardFocusChangedEventArgs e) => ((TextBox)sender).SelectAll();
    }
}
