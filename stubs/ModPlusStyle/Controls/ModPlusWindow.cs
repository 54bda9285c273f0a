// Stand-in of ModPlusStyle: the add-ins' window, a plain WPF window with the overlay and notice calls they use;
// its resources hold the current theme from its construction.
namespace ModPlusStyle.Controls
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// Окно ModPlus
    /// </summary>
    public class ModPlusWindow : Window
    {
        public static readonly DependencyProperty UseNativeWindowButtonsStyleProperty = DependencyProperty.Register(
            nameof(UseNativeWindowButtonsStyle), typeof(bool), typeof(ModPlusWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty CloseByEscapeProperty = DependencyProperty.Register(
            nameof(CloseByEscape), typeof(bool), typeof(ModPlusWindow), new PropertyMetadata(true));

        public static readonly DependencyProperty WindowMinWidthProperty = DependencyProperty.Register(
            nameof(WindowMinWidth), typeof(double), typeof(ModPlusWindow),
            new PropertyMetadata(0.0, (d, e) => ((Window)d).MinWidth = (double)e.NewValue));

        public static readonly DependencyProperty WindowMinHeightProperty = DependencyProperty.Register(
            nameof(WindowMinHeight), typeof(double), typeof(ModPlusWindow),
            new PropertyMetadata(0.0, (d, e) => ((Window)d).MinHeight = (double)e.NewValue));

        public ModPlusWindow()
        {
            ThemeManager.SetThemeDictionary(Resources, ThemeManager.CurrentTheme);
            KeyDown += (_, e) =>
            {
                if (e.Key == Key.Escape && CloseByEscape && !e.Handled)
                {
                    e.Handled = true;
                    Close();
                }
            };
        }

        /// <summary>
        /// Закрывать окно клавишей Escape
        /// </summary>
        public bool CloseByEscape
        {
            get => (bool)GetValue(CloseByEscapeProperty);
            set => SetValue(CloseByEscapeProperty, value);
        }

        /// <summary>
        /// Кнопки заголовка в стиле системы
        /// </summary>
        public bool UseNativeWindowButtonsStyle
        {
            get => (bool)GetValue(UseNativeWindowButtonsStyleProperty);
            set => SetValue(UseNativeWindowButtonsStyleProperty, value);
        }

        /// <summary>
        /// Минимальная ширина окна
        /// </summary>
        public double WindowMinWidth
        {
            get => (double)GetValue(WindowMinWidthProperty);
            set => SetValue(WindowMinWidthProperty, value);
        }

        /// <summary>
        /// Минимальная высота окна
        /// </summary>
        public double WindowMinHeight
        {
            get => (double)GetValue(WindowMinHeightProperty);
            set => SetValue(WindowMinHeightProperty, value);
        }

        /// <summary>
        /// Is the overlay shown (the window takes no input while a dialog over it is open)
        /// </summary>
        public bool IsOverlayVisible { get; private set; }

        /// <summary>
        /// Shows the overlay: the window takes no input until <see cref="HideOverlay"/>
        /// </summary>
        public void ShowOverlay()
        {
            IsOverlayVisible = true;
            IsEnabled = false;
        }

        /// <summary>
        /// Hides the overlay
        /// </summary>
        public void HideOverlay()
        {
            IsOverlayVisible = false;
            IsEnabled = true;
        }

        /// <summary>
        /// Shows the overlay: the window takes no input until <see cref="HideOverlayAsync"/>
        /// </summary>
        public Task ShowOverlayAsync()
        {
            ShowOverlay();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Hides the overlay
        /// </summary>
        public Task HideOverlayAsync()
        {
            HideOverlay();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Restores the window if it is minimized and brings it to the front
        /// </summary>
        public void ActivateAndExpandContent()
        {
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Activate();
        }

        /// <summary>
        /// Показывает уведомление поверх окна
        /// </summary>
        /// <param name="message">Текст уведомления</param>
        /// <param name="position">Положение в окне</param>
        /// <param name="showTime">Время показа, мс</param>
        public void ShowNotification(
            string message, NotificationPosition position = NotificationPosition.BottomRight, int showTime = 1000)
        {
            ShowNotification(message, showTime, position);
        }

        /// <summary>
        /// Показывает уведомление поверх окна
        /// </summary>
        /// <param name="message">Текст уведомления</param>
        /// <param name="showTime">Время показа, мс</param>
        /// <param name="position">Положение в окне</param>
        /// <param name="fadeTime">Время, за которое уведомление гаснет после показа, мс</param>
        public void ShowNotification(string message, int showTime, NotificationPosition position, int fadeTime = 0)
        {
            var text = new TextBlock
            {
                Text = message,
                Padding = new Thickness(8),
                TextWrapping = TextWrapping.Wrap,
                Background = SystemColors.InfoBrush,
                Foreground = SystemColors.InfoTextBrush
            };
            var popup = new Popup
            {
                Child = text,
                PlacementTarget = this,
                Placement = PlacementMode.Relative,
                AllowsTransparency = true,
                StaysOpen = true
            };
            text.Loaded += (_, _) =>
            {
                var (x, y) = GetNotificationOffset(position, text.ActualWidth, text.ActualHeight);
                popup.HorizontalOffset = x;
                popup.VerticalOffset = y;
            };
            if (position is NotificationPosition.Top or NotificationPosition.Bottom)
                text.Width = ActualWidth;
            popup.IsOpen = true;

            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(Math.Max(0, showTime + fadeTime)) };
            timer.Tick += (_, _) =>
            {
                timer.Stop();
                popup.IsOpen = false;
            };
            timer.Start();
        }

        private (double X, double Y) GetNotificationOffset(NotificationPosition position, double width, double height)
        {
            var right = ActualWidth - width;
            var bottom = ActualHeight - height;
            return position switch
            {
                NotificationPosition.Top => (0, 0),
                NotificationPosition.TopLeft => (0, 0),
                NotificationPosition.TopCenter => (right / 2, 0),
                NotificationPosition.Center => (right / 2, bottom / 2),
                NotificationPosition.Bottom => (0, bottom),
                NotificationPosition.BottomCenter => (right / 2, bottom),
                _ => (right, bottom)
            };
        }
    }
}
