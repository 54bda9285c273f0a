namespace ModPlusAPI.Windows
{
    using System.Windows;
    using System.Windows.Controls;
    using Helpers;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Окно рекламы: напоминание, что плагин работает без лицензии
    /// </summary>
    internal class Reclame : ModPlusWindow
    {
        public Reclame()
        {
            Title = "LanleTro";
            SizeToContent = SizeToContent.WidthAndHeight;
            MaxWidth = 500;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock
            {
                Text = ModPlusAPI.Language.GetItem(ModPlusAPI.Language.ApiNodeName, "reclame"),
                TextWrapping = TextWrapping.Wrap
            });
            var closeButton = new Button
            {
                Content = "OK",
                MinWidth = 80,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 12, 0, 0),
                IsDefault = true,
                IsCancel = true
            };
            closeButton.Click += (_, _) => Close();
            panel.Children.Add(closeButton);
            Content = panel;
        }
    }
}
